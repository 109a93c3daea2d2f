/*
 * Base of the per-language line analysers. Analyse reads a file through the project's reader into
 * myLines, one fresh LineInfo per line, lets the subclass mark each line in InnerAnalyse, then
 * writes the line, code, comment, blank and character counts and the time taken into the
 * ProjectFile.
 */
namespace XProjectDom
{
    using System;
    using System.Collections;
    using System.IO;

    public abstract class FileAnalyser
    {
        /// <summary>
        /// LineInfo items of the file being analysed, in file order.
        /// </summary>
        protected ArrayList myLines = new ArrayList();

        private ProjectDocument myProject = null;
        /// <summary>
        /// The project whose GetReader opens the files.
        /// </summary>
        public ProjectDocument Project
        {
            get { return myProject; }
            set { myProject = value; }
        }

        /// <summary>
        /// Checks the extension of a file name, upper-case and without the dot.
        /// </summary>
        public virtual bool CheckFileName(string strFileName)
        {
            return CheckFileExtension(FileHelper.GetExtension(strFileName));
        }

        public abstract bool CheckFileExtension(string strExtension);

        /// <summary>
        /// Sets the code, comment and blank flags of every item in myLines.
        /// </summary>
        protected abstract void InnerAnalyse();

        public void Analyse(ProjectFile theFile)
        {
            int intNow = Environment.TickCount;
            int intCharCount = 0;
            myLines.Clear();
            using (StreamReader reader = myProject.GetReader(theFile.FullFileName))
            {
                string strLine = reader.ReadLine();
                while (strLine != null)
                {
                    LineInfo info = new LineInfo();
                    info.LineText = strLine;
                    myLines.Add(info);
                    intCharCount = intCharCount + strLine.Length;
                    strLine = reader.ReadLine();
                }
            }
            InnerAnalyse();
            int intCodeCount = 0;
            int intCommentCount = 0;
            int intBlankCount = 0;
            foreach (LineInfo info in myLines)
            {
                if (info.CodeFlag) intCodeCount++;
                // A line inside a comment is counted as comment, not as blank.
                if (info.CommentFlag) intCommentCount++;
                else if (info.BlankLine) intBlankCount++;
            }
            theFile.LineCount = myLines.Count;
            theFile.CodeCount = intCodeCount;
            theFile.CommentCount = intCommentCount;
            theFile.BlankCount = intBlankCount;
            theFile.CharCount = intCharCount;
            theFile.Time = Environment.TickCount - intNow;
        }
    }
}
