namespace XProjectDom
{
    public class CSFileAnalyser : FileAnalyser
    {
        /// <summary>
        /// Passes only for exactly "CS"; a lower-case "cs" or ".CS" does not match.
        /// </summary>
        public override bool CheckFileExtension(string strExtension)
        {
            return (strExtension == "CS");
        }

        protected override void InnerAnalyse()
        {           
            int iFileStatus = 0;
            //status
            //0 Normal
            //1 In "" string
            //2 In @""
            //3 In '' char
            bool isInComment = false;
            foreach (LineInfo info in myLines)
            {
                // Only CodeFlag is reset for each line; BlankLine is only ever cleared and
                // CommentFlag only ever set here, so their starting values come from the LineInfo
                // as it arrives.
                info.CodeFlag = false;
                // An empty line inside a multi-line verbatim string is part of the string, so it
                // is not counted as blank.
                if (info.LineText.Length == 0 && iFileStatus == 2)
                    info.BlankLine = false;

                for (int i = 0; i < info.LineText.Length; i++)
                {
                    char c = info.LineText[i];
                    char next = '\0';
                    if (i < (info.LineText.Length - 1)) next = info.LineText[i + 1];
                    if (!char.IsWhiteSpace(c)) info.BlankLine = false;
                    if (isInComment)
                    {
                        info.BlankLine = false;
                        info.CommentFlag = true;
                        if (c == '*' && next == '/')
                        {
                            isInComment = false;
                            i++;
                        }
                        continue;
                    }
                    if (iFileStatus == 0)
                    {
                        // At the end of a line next is '\0', so a trailing lone '/' falls through
                        // and is counted as code.
                        if (c == '/' && next != 0)
                        {
                            if (next == '/')
                            {
                                // A // comment ends the scan of the line; characters before it
                                // have already set CodeFlag, so "x = 1; // note" counts as both
                                // code and comment.
                                info.CommentFlag = true;
                                isInComment = false;
                                break;
                            }
                            else if (next == '*')
                            {
                                if (i>0)info.CodeFlag = true;
                                info.CommentFlag = true;
                                isInComment = true;
                                i++;
                                continue;
                            }
                        }
                        if (c == '"')
                        {
                            // A quote directly after '@' opens a verbatim string; any other quote
                            // opens a regular string.
                            if( i>0 && info.LineText[i-1]=='@')
                                iFileStatus = 2;
                            else
                                iFileStatus = 1;
                        }
                        else if (c == '\'')
                            iFileStatus = 3;
                    }
                    else
                    {
                        // Any position inside a string or character literal makes the line
                        // non-blank; for example, in "a\"b" the backslash skips the escaped quote,
                        // so the string closes only at the last quote.
                        info.BlankLine = false;
                        // A backslash escapes the next character except in @"", where "" stands
                        // for one quote.
                        if (c == '\\' && iFileStatus != 2)
                            i++;
                        else if (c == '"' && iFileStatus == 2 && next == '"')
                            i++;
                        else if (c == (iFileStatus == 3 ? '\'' : '"'))
                            iFileStatus = 0;
                    }
                    // Any non-whitespace character reaching this point marks the line as code,
                    // including quotes and string contents.
                    if (!char.IsWhiteSpace(c)) info.CodeFlag = true;
                }
            }
        }
    }
}
