/*
 * Builds a project's file list for Delphi projects by reading a BDSPROJ XML file and then each
 * package source it names. LoadProjectFile resets the list, adds the project file itself, sets the
 * root directory, and passes each existing Source entry to LoadDelphiPackage. LoadDelphiPackage
 * scans the package text line by line. Outside a contains…end. block it reads compiler directives
 * for the description, resource files and include files. Inside the block it takes each unit path
 * after " in ", and adds a matching .dfm found beside it.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;

namespace XProjectDom
{
    /// <summary>
    /// Kind of file: SourceCode is set for .pas units and Resource for form files found beside
    /// them, while every other entry keeps None.
    /// </summary>
    public enum FileStyle
    {
        None = 0, SourceCode = 1, Resource = 2
    }

    /// <summary>
    /// One entry in a project's file list, holding its names, kind, owning project and per-file
    /// counts as plain settable properties that start at null, None or zero.
    /// </summary>
    public class ProjectFile
    {
        public ProjectFile()
        { }

        private string strFileName = null;
        public string FileName
        {
            set { strFileName = value; }
            get { return strFileName; }
        }

        private string strFullFileName = null;
        /// <summary>
        /// For Delphi entries this is the project root combined with FileName, while FileName keeps
        /// the relative text as written in the package.
        /// </summary>
        public string FullFileName
        {
            get { return strFullFileName; }
            set { strFullFileName = value; }
        }

        private string strDisplayName = null;
        public string DisplayName
        {
            get { return strDisplayName; }
            set { strDisplayName = value; }
        }

        private FileStyle intStyle = FileStyle.None;
        public FileStyle Style
        {
            get { return intStyle; }
            set { intStyle = value; }
        }

        private ProjectDocument myProject = null;
        /// <summary>
        /// Hidden from property grids and excluded from XML serialization, so the back-reference to
        /// the owning document is not written out with the file.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.Xml.Serialization.XmlIgnore()]
        public ProjectDocument Project
        {
            get { return myProject; }
            set { myProject = value; }
        }


        private int intFileSize = 0;
        public int FileSize
        {
            set { intFileSize = value; }
            get { return intFileSize; }
        }

        private int intCharCount = 0;
        public int CharCount
        {
            get { return intCharCount; }
            set { intCharCount = value; }
        }

        private int intLineCount = 0;
        public int LineCount
        {
            get { return intLineCount; }
            set { intLineCount = value; }
        }

        private int intCommentCount = 0;
        public int CommentCount
        {
            get { return intCommentCount; }
            set { intCommentCount = value; }
        }

        private int intBlankCount = 0;
        public int BlankCount
        {
            get { return intBlankCount; }
            set { intBlankCount = value; }
        }

        private int intCodeCount = 0;
        public int CodeCount
        {
            get { return intCodeCount; }
            set { intCodeCount = value; }
        }



        private int intTime = 0;
        public int Time
        {
            get { return intTime; }
            set { intTime = value; }
        }

        
        
    }

    public enum ProjectStyle
    {
        None = 0, VB60 = 1, VBNET2003 = 2,
        VBNET2005 = 3, VBNET2008 = 4, VBNET2010 = 5, VBNETSharpDevelop11 = 6,
        CS2003 = 7, CS2005 = 8, CS2008 = 9, CS2010 = 10,
        CSSharpDevelop11 = 11, Delphi = 12
    }

    public delegate void ProgressHandler(int Max, int Value, string Message);


   

    public class DelphiProjectDocument : ProjectDocument
    {
        public DelphiProjectDocument()
        {
            myAnalysers.Add(new PascalFileAnalyser());
            this.Style = ProjectStyle.Delphi;
        }



        /// <summary>
        /// Accepts a file only when FileHelper.GetExtension yields exactly "BDSPROJ", and the
        /// string comparison is case-sensitive.
        /// </summary>
        public override bool CheckFileName(string strFileName)
        {
            return (FileHelper.GetExtension(strFileName) == "BDSPROJ");
        }



        public override void LoadProjectFile(string strFileName)
        {
            // Clearing first makes a reload replace the list rather than append to it, and the
            // project file itself becomes the first entry with Style None.
            myFiles.Clear();
            ProjectFile pf = new ProjectFile();
            pf.FileName = Path.GetFileName(strFileName);
            pf.FullFileName = strFileName;
            myFiles.Add(pf);
            strProjectFileName = strFileName;
            // Every relative path in the project and in its packages is resolved against this
            // directory.
            strRootPath = Path.GetDirectoryName(strFileName);
            XmlDocument doc = new XmlDocument();
            doc.Load(strFileName);
            // Each nested Source element holds a package path relative to the project, and entries
            // whose file does not exist are skipped without error.
            foreach (XmlElement n in doc.SelectNodes("BorlandProject/Delphi.Personality/Source/Source"))
            {
                string strTxt = n.InnerText;
                strTxt = Path.Combine(strRootPath, strTxt);
                if (File.Exists(strTxt))
                {
                    LoadDelphiPackage(strTxt);
                }
            }
        }

        public void LoadDelphiPackage(string strFileName)
        {
            // Package text is decoded with code page 936 (GBK).
            StreamReader sr = new StreamReader(strFileName, Encoding.GetEncoding(936));
            string txt = sr.ReadLine();
            // True between a "contains" line and "end."; the "contains" line itself then falls
            // into the unit branch but adds nothing, since it has no " in ".
            bool booInContains = false;
            while (txt != null)
            {
                int p = 0;
                txt = txt.Trim();
                if (txt.Length == 0)
                {
                    // The next line must be read before continue, or the loop would never advance
                    // past a blank line.
                    txt = sr.ReadLine();
                    continue;
                }
                if (txt == "contains")
                {
                    booInContains = true;
                }
                else if (txt == "end.")
                {
                    booInContains = false;
                }
                if (!booInContains)
                {
                    // Only whole-line directives are handled: "{$DESCRIPTION 'My Pkg'}" becomes
                    // "DESCRIPTION 'My Pkg'", giving key DESCRIPTION and value My Pkg, while a
                    // directive with no space such as "{$ENDIF}" is ignored.
                    if (txt.StartsWith("{$") && txt.EndsWith("}"))
                    {
                        //编译宏定义
                        txt = txt.Substring(2, txt.Length - 3);
                        p = txt.IndexOf(' ');
                        if (p > 0)
                        {
                            string k = txt.Substring(0, p).Trim();
                            txt = txt.Substring(p + 1).Trim();
                            if (k == "DESCRIPTION")
                            {//项目名称
                                // Only the first description is kept, and only when no name is
                                // already set.
                                if (strName == null || strName.Trim().Length == 0)
                                {
                                    strName = RemoveFlag(txt);
                                }
                            }
                            else if (k == "R")
                            {
                                //资源文件
                                ProjectFile file = new ProjectFile();
                                // A star stands for the package's own base name, so "{$R *.res}"
                                // in Pkg.dpk yields Pkg.res; resource and include entries keep
                                // Style None.
                                file.FileName = RemoveFlag(txt).Replace("*", Path.GetFileNameWithoutExtension(strFileName));
                                file.FullFileName = Path.Combine(strRootPath, file.FileName);
                                myFiles.Add(file);
                            }
                            else if (k == "I")
                            {
                                //包含文件
                                ProjectFile file = new ProjectFile();
                                file.FileName = RemoveFlag(txt);
                                file.FullFileName = Path.Combine(strRootPath, file.FileName);

                                myFiles.Add(file);
                            }
                        }
                    }
                }
                else
                {
                    // For "Unit1 in 'Unit1.pas' {Form1}," the text after " in " loses its trailing
                    // comma, is cut at the brace and unquoted to Unit1.pas, and lines without " in
                    // " are ignored.
                    p = txt.IndexOf(" in ");
                    if (p > 0)
                    {
                        txt = txt.Substring(p + 4).Trim();
                        if (txt.EndsWith(",") || txt.EndsWith(";"))
                        {
                            txt = txt.Substring(0, txt.Length - 1);
                        }
                        // A brace comment after the file name names the unit's form
                        p = txt.IndexOf('{');
                        if (p > 0) txt = txt.Substring(0, p);
                        txt = RemoveFlag(txt);
                        ProjectFile file = new ProjectFile();
                        file.FileName = txt;
                        file.FullFileName = Path.Combine(strRootPath, txt);
                        // The extension test is case-insensitive, and any non-.pas unit keeps
                        // Style None.
                        if (txt.ToLower().EndsWith(".pas"))
                        {
                            file.Style = FileStyle.SourceCode;
                        }
                        myFiles.Add(file);

                        // The form file is derived by swapping the extension, e.g. Unit1.pas to
                        // Unit1.dfm, and is listed only if it exists on disk.
                        string FormFileName = Path.ChangeExtension(txt, "dfm");
                        string FormFullFileName = Path.Combine(strRootPath, FormFileName);
                        if (File.Exists(FormFullFileName))
                        {
                            file = new ProjectFile();
                            file.FileName = FormFileName;
                            file.FullFileName = FormFullFileName;
                            file.Style = FileStyle.Resource;
                            myFiles.Add(file);
                        }
                    }
                }



                txt = sr.ReadLine();
            } //while(txt!=null)
            sr.Close();
        } //LoadDelphiPackage


        /// <summary>
        /// Trims the text, strips one pair of single quotes only when both ends have one, then
        /// trims again, so "'a.pas'" gives a.pas and "'a.pas" stays as it is.
        /// </summary>
        private string RemoveFlag(string txt)
        {
            txt = txt.Trim();
            if (txt.StartsWith("'") && txt.EndsWith("'"))
            {
                txt = txt.Substring(1, txt.Length - 2);
            }
            return txt.Trim();
        }
    } //DelphiProjectDocument




}
