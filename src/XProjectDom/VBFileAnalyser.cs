/*
 * Classifies each line of a Visual Basic source file as code, comment or blank. Unlike the C#
 * analyser, all three flags are reset at the start of every line and the string state is local to
 * the line, so nothing carries across line breaks. An apostrophe outside a string starts a comment
 * that runs to the end of the line.
 */
namespace XProjectDom
{
    using System;

    public class VBFileAnalyser : FileAnalyser
    {
        /// <summary>
        /// Accepts only these upper-case extensions without the dot.
        /// </summary>
        public override bool CheckFileExtension(string strExtension)
        {
            return ((strExtension == "VB") || (strExtension == "CLS")
                || (strExtension == "BAS") || (strExtension == "CTL")
                || (strExtension == "FRM"));
        }

        protected override void InnerAnalyse()
        {
            foreach (LineInfo info in myLines)
            {
                info.CodeFlag = false;
                info.CommentFlag = false;
                info.BlankLine = true;
                // An empty line keeps its blank flag and is not scanned.
                if (info.LineText.Length == 0)
                {
                    info.BlankLine = true;
                    continue;
                }
                bool isInString = false;
                for (int i = 0; i < info.LineText.Length; i++)
                {
                    char c = info.LineText[i];
                    char next = '\0';
                    if (i < (info.LineText.Length - 1)) next = info.LineText[i + 1];
                    if (!char.IsWhiteSpace(c)) info.BlankLine = false;
                    if (isInString)
                    {
                        if (c == '"')
                        {
                            // A quote not followed by another quote closes the string; in "a""b"
                            // the first quote opens, the pair is skipped, and the last quote
                            // closes.
                            if (next != '"')
                            {
                                isInString = false;
                            }
                            else
                            {
                                // A doubled quote stands for one quote inside the string.
                                i++;
                            }
                        }
                    }
                    else
                    {
                        // An apostrophe counts as a comment only outside a string. Because the
                        // break comes before the code test, "' note" is comment only, while "x = 1
                        // ' note" is both code and comment.
                        if (c == '\'')
                        {
                            info.CommentFlag = true;
                            break;
                        }
                        else if (c == '"')
                        {
                            isInString = true;
                        }
                    }
                    // Every non-whitespace character other than the comment apostrophe marks the
                    // line as code, including string contents.
                    if (!char.IsWhiteSpace(c)) info.CodeFlag = true;
                }
            }
        }
    }

}
