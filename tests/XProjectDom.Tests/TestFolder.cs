namespace XProjectDom.Tests
{
    using System;
    using System.IO;

    /// <summary>
    /// A new temporary folder that the tests write small projects into.
    /// </summary>
    internal class TestFolder
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "XProjectDomTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Writes each text under its relative name, given as name and text pairs.
        /// </summary>
        public TestFolder Write(params string[] nameAndText)
        {
            for (int i = 0; i < nameAndText.Length; i += 2)
            {
                string strFileName = File(nameAndText[i]);
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(strFileName));
                System.IO.File.WriteAllText(strFileName, nameAndText[i + 1]);
            }
            return this;
        }

        public string File(string strName)
        {
            return System.IO.Path.Combine(Path, strName.Replace('\\', System.IO.Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Loads the project file as the program does, then counts its files.
        /// </summary>
        public ProjectDocument Count(string strProjectFile)
        {
            ProjectDocument document = ProjectDocument.Create(File(strProjectFile));
            document.AnalyseAllFile();
            return document;
        }
    }
}
