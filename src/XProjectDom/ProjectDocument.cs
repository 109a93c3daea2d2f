/*
 * Loads a project file into a list of ProjectFile entries, then analyses, copies or archives those
 * files. Create picks a subclass by file extension and calls its LoadProjectFile, which fills
 * myFiles and sets RootPath, Style and Name. AnalyseAllFile hands each source-code file to the
 * first analyser in myAnalysers that accepts its name. CopyFiles mirrors the list's relative paths
 * under a target folder, and MakeRar builds on it by copying into a staging folder and then
 * running an external archiver on that folder. OnProgress, when set, is called by all three long
 * operations.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Diagnostics;
using System.Collections;

namespace XProjectDom
{
	public abstract class ProjectDocument
	{
		/// <summary>
		/// Milliseconds spent by the last AnalyseAllFile run, measured with Environment.TickCount.
		/// </summary>
		protected int intTickCount = 0;
		protected string strProjectFileName = null;
		internal string strOldProjectFileName = null;
		protected string strName = null;
		protected ProjectStyle intStyle = ProjectStyle.None;
		protected ProjectFileList myFiles = new ProjectFileList();
		/// <summary>
		/// FileAnalyser instances tried in order for each source file; subclasses add theirs in
		/// their constructors.
		/// </summary>
		protected ArrayList myAnalysers = new ArrayList();
		protected string strRootPath = null;

		/// <summary>
		/// Called with the total file count, the number handled so far and a status message; left
		/// null, no progress is reported.
		/// </summary>
		public ProgressHandler OnProgress = null;
		#region constructor
		protected ProjectDocument()
		{
			// Gives the file list its back-reference to the owning project; the Files setter does
			// the same for a replacement list.
			myFiles.Project = this;
		}
		public static ProjectDocument Create(string strProjectFileName)
		{
			if(strProjectFileName == null) 
			{
				throw new ArgumentNullException("ProjectFileName");
			}
			if(!File.Exists(strProjectFileName))
			{
				throw new FileNotFoundException(strProjectFileName);
			}
			// The extension is compared against upper-case names with no dot, so matching does not
			// depend on the case used on disk.
			string strFileExt = FileHelper.GetExtension(strProjectFileName);
            ProjectDocument theDocument = null;
			switch(strFileExt)
			{
                case "CSPROJ":
                    theDocument = new CSProjectDocument();
                    break;
                case "VBP":
                    theDocument = new VBProjectDocument();
                    break;
                case "VBPROJ":
                    theDocument = new VBProjectDocument();
                    break;
                case "PRJX":
                    // A PRJX file is parsed here only to choose the class: only a "C#" projecttype
                    // gives a document, so any other PRJX, like an unknown extension, makes Create
                    // return null.
                    string strFileContent = FileHelper.LoadAnsiFile(strProjectFileName);
                    XmlDocument theDom = new XmlDocument();
                    theDom.LoadXml(strFileContent);
                    if (theDom.DocumentElement.GetAttribute("projecttype") == "C#")
                    {
                        theDocument = new CSProjectDocument();
                    }
                    break;
                case "BDSPROJ":
                    theDocument = new DelphiProjectDocument();
                    break;
			}
			if(theDocument!=null)
                theDocument.LoadProjectFile(strProjectFileName);
			return theDocument;
		}
		#endregion
		#region properties
		public int TickCount
		{
			get
			{
				return intTickCount;
			}
		}
		public string ProjectFileName
		{
			get
			{
				return strProjectFileName;
			}
			set
			{
				strProjectFileName = value;
			}
		}
		public string Name
		{
			get
			{
				return strName;
			}
			set
			{
				strName = value;
			}
		}
		public ProjectStyle Style
		{
			get
			{
				return intStyle;
			}
			set
			{
				intStyle = value;
			}
		}
		public ProjectFileList Files
		{
			get
			{
				return myFiles;
			}
			set
			{
				myFiles = value;
				myFiles.Project = this;
			}
		}
		public string RootPath
		{
			get
			{
				return strRootPath;
			}
			set
			{
				strRootPath = value;
			}
		}
		/// <summary>
		/// Recounted on every read by walking the whole file list.
		/// </summary>
		public int SourceCodeFileCount
		{
			get 
			{
				int intCount = 0;
				foreach(ProjectFile theFile in myFiles)
				{
					if(theFile.Style == FileStyle.SourceCode)
					{
						intCount = intCount + 1;
					}
				}
				return intCount;
			}
		}
		#endregion
		#region methods
		public virtual bool CheckFileName(string strFileName) 
		{
			return false;
		}
		public virtual void LoadProjectFile(string strFileName) 
		{
		}
        public virtual bool RemoveSourceControlInfo()
        {
            return false;
        }
		/// <summary>
		/// Opens files with the fixed code page 936 rather than by detection; subclasses may
		/// override this to pick another encoding.
		/// </summary>
		public virtual System.IO.StreamReader GetReader(string strURI)
		{
			return new StreamReader(strURI,Encoding.GetEncoding(936));
		}
		public virtual void AnalyseAllFile()
		{
			// The start time is taken here so TickCount covers size reading and every analyser
			// call.
			int intNow = Environment.TickCount;

            int intCount = 0;
            foreach (ProjectFile theFile in myFiles)
            {
                if (OnProgress != null)
                {
                    // Progress is reported before intCount is incremented, so the second argument
                    // is zero-based: with 10 files the calls pass 0 through 9.
                    OnProgress(this.myFiles.Count, intCount, theFile.FileName);
                }
                intCount++;
                if (File.Exists(theFile.FullFileName))
                {
                    FileInfo theFileInfo = new FileInfo(theFile.FullFileName);
                    // Size is recorded for every existing file, including resources and the
                    // project file, before the source-code filter below.
                    theFile.FileSize = (int)theFileInfo.Length;
                }
                if (theFile.Style != FileStyle.SourceCode)
                {
                    continue;
                }
                foreach (FileAnalyser theAnalyser in myAnalysers)
                {
                    theAnalyser.Project = this;
                    // Only the first analyser that accepts the name is used; the break runs even
                    // when the file is missing, so later analysers never see it.
                    if (theAnalyser.CheckFileName(theFile.FullFileName))
                    {
                        if (File.Exists(theFile.FullFileName))
                        {
                            theAnalyser.Analyse(theFile);
                        }
                        break;
                    }
                }
            }
			intTickCount = Environment.TickCount - intNow;
		}
		public virtual int CopyFiles(string strPath,bool resetFileAttribute)
		{
			if(strPath == null) throw new ArgumentNullException("strPath");
			if(!Directory.Exists(strPath))
			{
				throw new DirectoryNotFoundException(strPath);
			}
			// Copying a project onto its own root is refused; the comparison ignores case but is
			// textual, so "C:\a" and "C:\a\" are not treated as equal.
			if(string.Compare(strPath,strRootPath,true) == 0)
			{
				throw new ArgumentException("bad directory");
			}
            int intCount = 0;
			foreach(ProjectFile theFile in this.myFiles)
			{
				string fileName = theFile.FullFileName;
                string destFileName = Path.Combine(strPath, theFile.FileName);
                if (OnProgress != null)
                {
                    OnProgress(this.myFiles.Count, intCount, "Copying " + theFile.FileName);
                }
                // intCount counts every entry reached, including those skipped or missing below,
                // and that total is what the method returns.
                intCount++;
                // FileName is relative and may contain "..", so the combined path is checked after
                // normalisation and anything that would land outside strPath is skipped.
                if (!IsInsideDirectory(strPath, destFileName))
                {
                    Debug.WriteLine("Skip file outside target directory " + fileName);
                    continue;
                }
                string directoryName = Path.GetDirectoryName(destFileName);
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
                if (File.Exists(fileName))
                {
                    // Existing destination files are overwritten.
                    File.Copy(fileName, destFileName, true);
                    if (resetFileAttribute)
                    {
                        // Clearing attributes removes read-only flags carried over from the
                        // source, so the copies can later be edited or deleted.
                        File.SetAttributes(destFileName, FileAttributes.Normal);
                    }
                }
                else
                {
                    Debug.WriteLine("Can not find file " + fileName);
                }
			}
			Debug.WriteLine("Handle " + this.ProjectFileName + " Copy " + intCount + " files");
			return intCount;
		}
		public void MakeRar(string strRarFile,string RarExe,string strPassword)
		{
			if(strRarFile == null)throw new ArgumentNullException("strRarFile");
			if(RarExe == null)throw new ArgumentNullException("RarExe");
			if(!File.Exists(RarExe))
			{
				throw new FileNotFoundException(RarExe);
			}
			string strDir = Path.GetDirectoryName(strRarFile);
			if(!Directory.Exists(strDir))
			{
				throw new DirectoryNotFoundException(strDir);
			}
			// The staging folder sits beside the archive and is named after it: "D:\out\proj.rar"
			// gives "D:\out\proj". Any existing folder of that name is deleted with everything in
			// it.
			string strBasePath = Path.Combine(strDir,Path.GetFileNameWithoutExtension(strRarFile));
			if(Directory.Exists(strBasePath))
			{
				Directory.Delete(strBasePath,true);
			}
			Directory.CreateDirectory(strBasePath);
			this.CopyFiles(strBasePath,false);
			if(this.OnProgress != null)
			{
				this.OnProgress(1,1,"Create compress file...");
			}
            ProcessStartInfo theInfo = new ProcessStartInfo();
            theInfo.FileName = RarExe;
            // The password is trimmed, so an all-whitespace password produces an archive without
            // one.
            if (strPassword != null) strPassword = strPassword.Trim();
            if (strPassword != null && strPassword.Length > 0)
            {
                // The password is joined to the -hp switch and quoted as a single argument, so
                // spaces or quotes in it do not split the command line.
                theInfo.Arguments = "a -r " + QuoteArgument("-hp" + strPassword) + " -df -ep1 " + QuoteArgument(strRarFile) + " " + QuoteArgument(strBasePath);
            }
            else
            {
                theInfo.Arguments = "a -r -df -ep1 " + QuoteArgument(strRarFile) + " " + QuoteArgument(strBasePath);
            }
            theInfo.UseShellExecute = false;
			Process theProcess = Process.Start(theInfo);
			// Blocks until the archiver exits; its exit code is not checked.
			theProcess.WaitForExit();
			theProcess.Close();
		}
		/// <summary>
		/// A separator is appended to the base first so that "C:\out" does not accept
		/// "C:\output\x.cs"; both paths are normalised and compared ignoring case.
		/// </summary>
		private static bool IsInsideDirectory(string strBasePath, string strFileName)
		{
			string strBase = Path.GetFullPath(strBasePath);
			if (!strBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				strBase = strBase + Path.DirectorySeparatorChar;
			}
			string strFull = Path.GetFullPath(strFileName);
			return strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
		}
		private static string QuoteArgument(string strText)
		{
			// Follows the Windows argument-parsing rules: backslashes before a quote are doubled
			// and the quote is escaped, so a\"b becomes a\\\"b.
			string strResult = Regex.Replace(strText, @"(\\*)""", @"$1$1\""");
			// Trailing backslashes are doubled so they do not escape the closing quote added
			// below: C:\dir\ becomes "C:\dir\\".
			strResult = Regex.Replace(strResult, @"(\\+)$", @"$1$1");
			return "\"" + strResult + "\"";
		}
		#endregion

		protected int LoadFromPrjx(string strFileName)
		{
			myFiles.Clear();
			string strFileContent = FileHelper.LoadAnsiFile(strFileName);
			XmlDocument theDom = new XmlDocument();
			theDom.LoadXml(strFileContent);
			this.strProjectFileName = strFileName;
			this.strRootPath = Path.GetDirectoryName(strFileName);
			this.strName = theDom.DocumentElement.GetAttribute("name");
			if(theDom.DocumentElement.GetAttribute("projecttype") == "C#")
			{
				this.Style = ProjectStyle.CSSharpDevelop11;
			}
			// The project file itself is listed first with style None, so it is copied and
			// archived but never analysed.
			ProjectFile theFile = new ProjectFile();
			theFile.FileName = Path.GetFileName(strFileName);
			theFile.FullFileName = strFileName;
			theFile.Style = FileStyle.None;
			myFiles.Add(theFile);
			XmlNodeList nodes = theDom.SelectNodes("Project/Contents/File");
			foreach(XmlElement theElement in nodes)
			{
                ProjectFile theFile2 = new ProjectFile();
                string strName2 = theElement.GetAttribute("name");
                // Leading ".\" is stripped so FileName stays a plain relative path for
                // Path.Combine and for CopyFiles destinations.
                if (strName2.StartsWith(".\\"))
                {
                    strName2 = strName2.Substring(2);
                }
                theFile2.FileName = strName2;
                theFile2.FullFileName = Path.Combine(strRootPath, strName2);
				if(theElement.GetAttribute("buildaction") == "EmbedAsResource")
				{
					theFile2.Style = FileStyle.Resource;
				}
				else if(theElement.GetAttribute("buildaction") == "Compile")
				{
					theFile2.Style = FileStyle.SourceCode;
				}
				else
				{
					theFile2.Style = FileStyle.None;
				}
				myFiles.Add(theFile2);
			}
			// The count includes the project file entry added above.
			return myFiles.Count;
		}
        /// <summary>
        /// 修正文件名,从html转回原来名称
        /// </summary>
        public string FixFileName(string strFileName)
        {
            // URL-decoding runs only when a '%' is present, so "My%20File.cs" becomes "My File.cs"
            // while names without '%' keep any '+' unchanged.
            if (strFileName == null) return strFileName;
            if (strFileName.IndexOf("%") >= 0)
            {
                strFileName = HttpUtility.UrlDecode(strFileName);
            }
            return strFileName;
        }
	}

    /// <summary>
    /// Handles C# projects, from both the CSPROJ format and the PRJX format that Create routes
    /// here.
    /// </summary>
    public class CSProjectDocument : ProjectDocument
	{
		public CSProjectDocument()
		{
			myAnalysers.Add(new CSFileAnalyser());
		}
		public override bool CheckFileName(string strFileName)
		{
			return FileHelper.GetExtension(strFileName) == "CSPROJ";
		}
		public override void LoadProjectFile(string strFileName)
		{
			this.strProjectFileName = strFileName;
			this.strRootPath = Path.GetDirectoryName(strFileName);
			this.myFiles.Clear();
			string strExt = FileHelper.GetExtension(strFileName);
			if(strExt == "PRJX")
			{
				LoadFromPrjx(strFileName);
			}
			else
			{
				// The returned value selects the style: 2003, 2005, 2008 and 2010 map to the
				// matching CS styles, and any other value leaves Style unchanged.
				int intType = VSNETHelper.LoadProject(this,strFileName,"CSHARP");
                if (intType == 2003)
                {
                    this.Style = ProjectStyle.CS2003;
                }
                else if (intType == 2005)
                {
                    this.Style = ProjectStyle.CS2005;
                }
                else if (intType == 2008)
                {
                    this.Style = ProjectStyle.CS2008;
                }
                else if (intType == 2010)
                {
                    this.Style = ProjectStyle.CS2010;
                }
			}
		}
        public override bool RemoveSourceControlInfo()
        {
            return VSNETHelper.RemoveSourceControlInfo(this, true);
        }

	}
}
