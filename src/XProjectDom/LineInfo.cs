namespace XProjectDom
{
	/// <summary>
	/// One source line with the code, comment and blank flags analysers set.
	/// </summary>
	public class LineInfo
	{
		public string LineText = null;
		public bool CommentFlag = false;
		public bool BlankLine = true;
        public bool CodeFlag = false;
	}
}
