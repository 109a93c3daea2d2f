namespace XProjectDom
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// File name and file reading helpers.
    /// </summary>
    sealed public class FileHelper
    {
        /// <summary>
        /// The extension upper-case and without the dot: "a.csproj" gives "CSPROJ".
        /// </summary>
        public static string GetExtension(string strFileName)
        {
            string strExt = Path.GetExtension(strFileName);
            if (strExt.StartsWith("."))
            {
                strExt = strExt.Substring(1);
            }
            return strExt.ToUpper();
        }

        /// <summary>
        /// Reads the whole file with code page 936, or with the encoding its byte-order mark names.
        /// </summary>
        public static string LoadAnsiFile(string strFileName)
        {
            using (StreamReader sr = new StreamReader(strFileName, Encoding.GetEncoding(936), true))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
