/*
 * Splits already-loaded lines into code, comment and blank for Pascal and C-family sources. Each
 * InnerAnalyse walks myLines character by character and keeps comment and string state in locals
 * across lines, so a block comment opened on one line marks the following lines until it closes. A
 * line can be both code and comment when code precedes a comment opener, and characters inside
 * strings never open comments.
 */
using System;

namespace XProjectDom
{
	public class PascalFileAnalyser : FileAnalyser
	{
		public PascalFileAnalyser()
		{
		}
		public override bool CheckFileExtension(string strExtension) 
		{
			return strExtension == "PAS";
		}
		protected override void InnerAnalyse()
		{
			// blnStringFlag is set while inside a quoted string; blnCommentFlag is set while inside
			// a brace comment and carries over to later lines.
			bool blnStringFlag = false;
			bool blnCommentFlag = false;
			foreach (LineInfo theLine in myLines)
			{
                theLine.CodeFlag = false;
                // A line starting inside an open comment counts as comment even if the comment
                // closes partway through it.
                theLine.CommentFlag = blnCommentFlag;
                // An empty line counts as blank only when no brace comment is open around it.
                if (theLine.LineText.Length == 0 && blnCommentFlag == false) theLine.BlankLine = true;
				for (int i=0 ; i < theLine.LineText.Length ; i ++) 
				{
					char c = theLine.LineText[i];
					char c2 = '\0';
					if (i < theLine.LineText.Length - 1) c2 = theLine.LineText[i + 1];
                    if (!Char.IsWhiteSpace(c)) theLine.BlankLine = false;
					if (blnCommentFlag) 
					{
                        theLine.BlankLine = false;
                        theLine.CommentFlag = true;
						if (c == '}') 
						{
							blnCommentFlag = false;
						}
					}
					else
					{
						if (!blnStringFlag) 
						{
							// A line comment ends the scan of this line; any code flagged before
							// it stays set.
							if (c == '/' && c2 == '/')
							{
								theLine.CommentFlag = true;
								blnCommentFlag = false;
								break;
							}
							else if (c == '{') 
							{
								// Text before the brace makes the line count as code as well as
								// comment.
								if (i > 0) theLine.CodeFlag = true;
								theLine.CommentFlag = true;
								blnCommentFlag = true;
								continue;
							}
							else if(c == '\'') 
							{
								blnStringFlag = true;
							}
                        }
						else 
						{
                            theLine.BlankLine = false;
							if (c == '\'') 
							{
								// Pascal has no backslash escape; a doubled quote ends the string and
								// opens it again.
								blnStringFlag = false;
							}
						}
                        if (!Char.IsWhiteSpace(c))
                        {
                            theLine.CodeFlag = true;
                        }
					}
				}
			}
		}
	}

	public class CFileAnalyser : FileAnalyser
	{
		public override bool CheckFileExtension(string strExtension) 
		{
			return strExtension == "C" || strExtension == "CPP" || strExtension == "H" || strExtension == "HPP";
		}
		protected override void InnerAnalyse()
		{
			// 0 means outside a string or character literal and 1 inside; chrQuote is the quote
			// that closes it. String state carries across lines like the comment state.
			int intStringFlag = 0;
			char chrQuote = '"';
			bool blnCommentFlag = false;
			foreach (LineInfo theLine in myLines)
			{
                theLine.CodeFlag = false;
                if(theLine.LineText.Length == 0 && intStringFlag == 2) theLine.BlankLine = false;
				for (int i=0 ; i < theLine.LineText.Length ; i ++) 
				{
					char c = theLine.LineText[i];
					char c2 = '\0';
					if (i < theLine.LineText.Length - 1) c2 = theLine.LineText[i + 1];
                    if(!Char.IsWhiteSpace(c)) theLine.BlankLine = false;
					if (blnCommentFlag) 
					{
                        theLine.BlankLine = false;
                        theLine.CommentFlag = true;
						if (c == '*' && c2 == '/') 
						{
							blnCommentFlag = false;
							i=i+1;
						}
					}
					else
					{
						if (intStringFlag == 0) 
						{
							if (c == '/' && c2 != '\0')
							{
								if (c2 == '/')
								{
									theLine.CommentFlag = true;
									blnCommentFlag = false;
									break;
								}
								else if (c2 == '*')
								{
									if (i > 0) theLine.CodeFlag = true;
									theLine.CommentFlag = true;
									blnCommentFlag = true;
									i=i+1;
									continue;
								}
                            }
							if (c == '"' || c == '\'')
							{
                                intStringFlag = 1;
                                chrQuote = c;
							}
						}
						else 
                        {
                            theLine.BlankLine = false;
                            if (c == '\\')
							{
								// The escaped character, a backslash or a quote, is skipped.
								i=i+1;
							}
                            else if (c == chrQuote)
							{
                                intStringFlag = 0;
							}
						}
						if(!Char.IsWhiteSpace(c))
						{
                            theLine.CodeFlag = true;
						}
					}
				}
			}
		}
	}
}
