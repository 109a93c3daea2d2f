/*
 * Reads and rewrites Visual Studio project files in two layouts: the older VisualStudioProject XML
 * layout and the MSBuild layout. LoadProject fills a ProjectDocument's file list from either
 * layout and returns 2003, 2005, 2008 or 2010 to identify the format, or 0 when it does not
 * recognise the file. RemoveSourceControlInfo works on a project whose Style and ProjectFileName
 * are already set. It strips source-control settings and can turn project-to-project references
 * into plain DLL references. It writes the file back, in the encoding it was read with, only when
 * something changed.
 */
namespace XProjectDom
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.XPath;


    /// <summary>
    /// VS处理类
    /// </summary>
    sealed internal class VSNETHelper
    {
        /// <summary>
        /// 移除文件中的代码管理信息
        /// </summary>
        /// <param name="project">工程</param>
        /// <param name="fixProjectReference">是否修正工程引用</param>
        public static bool RemoveSourceControlInfo(ProjectDocument project, bool fixProjectReference)
        {
            System.Text.Encoding enc = System.Text.Encoding.UTF8;
            string prefix = "";
            if (project.Style == ProjectStyle.CS2003 || project.Style == ProjectStyle.VBNET2003)
            {
                // The same encoding is used for reading and for writing back, so 2003-format files
                // stay in code page 936 and later files stay UTF-8.
                enc = System.Text.Encoding.GetEncoding(936);//GB2312编码
            }
            else if (project.Style == ProjectStyle.CS2005 || project.Style == ProjectStyle.VBNET2005
                   || project.Style == ProjectStyle.CS2008 || project.Style == ProjectStyle.VBNET2008
                   || project.Style == ProjectStyle.CS2010 || project.Style == ProjectStyle.VBNET2010)
            {
                enc = System.Text.Encoding.UTF8;
            }
            else
            {
                return false;
            }
            XmlDocument doc = new XmlDocument();
            using (StreamReader sr = new StreamReader(project.ProjectFileName, enc))
            {
                doc.Load(sr);
            }
            bool bModify = false;

            if (project.Style == ProjectStyle.CS2005 || project.Style == ProjectStyle.VBNET2005
               || project.Style == ProjectStyle.CS2008 || project.Style == ProjectStyle.VBNET2008
               || project.Style == ProjectStyle.CS2010 || project.Style == ProjectStyle.VBNET2010)
            {
                XmlNamespaceManager mng = new XmlNamespaceManager(doc.NameTable);
                mng.AddNamespace("a", "http://schemas.microsoft.com/developer/msbuild/2003");
                // Matches the Scc elements under any PropertyGroup; RemoveAll clears their text
                // and attributes but leaves the empty element in place.
                foreach (XmlNode node in doc.SelectNodes("/a:Project/a:PropertyGroup/*[name()='SccProjectName' or name()='SccLocalPath' or name()='SccProvider']", mng))
                {
                    node.RemoveAll();
                    bModify = true;
                }
                if (fixProjectReference)
                {
                    // New references are appended to the ItemGroup that holds the first Reference.
                    // If the project has no Reference at all, this step is skipped and the
                    // ProjectReference items stay.
                    XmlNode nodeRefGroup = doc.SelectSingleNode("/a:Project/a:ItemGroup/a:Reference", mng);
                    if (nodeRefGroup != null)
                    {
                        nodeRefGroup = nodeRefGroup.ParentNode;
                        string rootPath = Path.GetDirectoryName(project.ProjectFileName);
                        string prefixPath = null;
                        // Takes the first of these folders that exists under the project folder.
                        // The empty entry resolves to the project folder itself, so the prefix
                        // becomes "" when none of the named folders exist; with a Lib folder,
                        // project MyLib becomes Include="Lib\MyLib.dll".
                        foreach (string libPrefix in new string[] { "Lib\\", "Assembly\\", "Assemblies\\", "Bin\\", "" })
                        {
                            if (Directory.Exists(Path.Combine(rootPath, libPrefix)))
                            {
                                prefixPath = libPrefix;
                                break;
                            }
                        }
                        // The references are listed first, as removing them while the node list is walked skips some
                        System.Collections.ArrayList projectReferences = new System.Collections.ArrayList();
                        foreach (XmlNode node in doc.SelectNodes("/a:Project/a:ItemGroup/a:ProjectReference", mng)) projectReferences.Add(node);
                        foreach (XmlNode node in projectReferences)
                        {
                            string strRoot = rootPath;
                            // A relative Include is resolved against the folder of
                            // strOldProjectFileName when it is set and not blank, and otherwise
                            // against the current project folder.
                            if ((project.strOldProjectFileName != null) && (project.strOldProjectFileName.Trim().Length > 0))
                            {
                                strRoot = Path.GetDirectoryName(project.strOldProjectFileName);
                            }
                            string realRefFileName = Path.Combine(strRoot, node.Attributes["Include"].Value);
                            if (File.Exists(realRefFileName))
                            {
                                // Falls back to the referenced file's base name when no
                                // AssemblyName element is found.
                                string refAssemblyName = Path.GetFileNameWithoutExtension(realRefFileName);
                                using (StreamReader sr = new StreamReader(realRefFileName, System.Text.Encoding.UTF8, true))
                                {
                                    string ConfigureText = sr.ReadToEnd();
                                    // The offset 14 is the length of "<AssemblyName>", and the
                                    // name runs to the next "</"; for example,
                                    // "<AssemblyName>Core.Net</AssemblyName>" gives "Core.Net".
                                    int idx = ConfigureText.IndexOf("<AssemblyName>");
                                    if (idx > 0)
                                    {
                                        int idxEnd = ConfigureText.IndexOf("</", idx);
                                        refAssemblyName = ConfigureText.Substring(idx + 14, idxEnd - idx - 14);
                                    }
                                }
                                // Created in the MSBuild namespace with no prefix so it matches
                                // its sibling Reference elements.
                                XmlElement element = doc.CreateElement("", "Reference", "http://schemas.microsoft.com/developer/msbuild/2003");
                                element.SetAttribute("Include", prefixPath + refAssemblyName + ".dll");
                                XmlElement elementname = doc.CreateElement("", "Name", "http://schemas.microsoft.com/developer/msbuild/2003");
                                elementname.InnerText = refAssemblyName;
                                element.AppendChild(elementname);

                                nodeRefGroup.AppendChild(element);
                                bModify = true;
                            }
                            // The ProjectReference is removed whether or not the referenced file
                            // was found; when it was not found, no Reference replaces it.
                            node.ParentNode.RemoveChild(node);
                        }
                    }
                }
            }
            else if (project.Style == ProjectStyle.CS2003 || project.Style == ProjectStyle.VBNET2003)
            {
                // The 2003 layout keeps the Scc settings as attributes on the language element,
                // CSHARP or VisualBasic. Their values are blanked, but the attributes are kept.
                if (project.Style == ProjectStyle.CS2003)
                {
                    prefix = "CSHARP";
                }
                else if (project.Style == ProjectStyle.VBNET2003)
                {
                    prefix = "VisualBasic";
                }

                foreach (XmlNode node in doc.SelectNodes("/VisualStudioProject/" + prefix + "/@*[name()='SccProjectName' or name()='SccLocalPath' or name()='SccAuxPath' or name()='SccProvider']"))
                {
                    node.Value = "";
                    bModify = true;
                }
            }
            if (bModify)
            {
                // Serialises with three-space indentation into a string; the text up to and
                // including "?>" is then cut off, so the file is written without an XML
                // declaration.
                StringWriter out1 = new StringWriter();
                XmlTextWriter xout = new XmlTextWriter(out1);
                xout.Indentation = 3;
                xout.IndentChar = ' ';
                xout.Formatting = Formatting.Indented;

                doc.Save(xout);
                xout.Close();
                string xml = out1.ToString();
                int idx = xml.IndexOf("?>");
                if (idx > 0) xml = xml.Substring(idx + 2).Trim();
                // Passing false overwrites the project file instead of appending to it.
                using (StreamWriter sout = new StreamWriter(project.ProjectFileName, false, enc))
                {
                    sout.Write(xml);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 读取工程文件
        /// </summary>
        /// <param name="project">工程对象</param>
        /// <param name="strFileName">工程文件名</param>
        /// <param name="strProjectType">工程类型</param>
        /// <returns></returns>
        public static int LoadProject(ProjectDocument project, string strFileName, string strProjectType)
        {
            // The list is cleared before any check, so a 0 result can leave it empty. An MSBuild
            // file with an unlisted ToolsVersion leaves it filled yet still returns 0.
            project.Files.Clear();
            string strSource = FileHelper.LoadAnsiFile(strFileName);
            if (strSource == null || strSource.Trim().Length == 0) return 0;
            strSource = strSource.Trim();
            // The layout is chosen by a plain text search of the file before any XML parsing.
            if (strSource.IndexOf("<VisualStudioProject>") >= 0)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(strSource);
                project.ProjectFileName = strFileName;
                project.RootPath = Path.GetDirectoryName(strFileName);

                /**
                 Load Assembly Name
                 */

                XmlNode AssemblyNameNode = doc.SelectSingleNode("VisualStudioProject/" + strProjectType + "/Build/Settings/@AssemblyName");
                // Name is left unchanged when the Settings element has no AssemblyName attribute.
                if (AssemblyNameNode != null)
                {
                    project.Name = AssemblyNameNode.Value;
                }
                //Add project file to file list
                ProjectFile projFile = new ProjectFile();
                // The project file itself is added first, with style None, so it appears in the
                // list alongside the project's items.
                projFile.FileName = Path.GetFileName(strFileName);
                projFile.FullFileName = strFileName;
                projFile.Style = FileStyle.None;
                project.Files.Add(projFile);

                //Add Code files to file list
                foreach (XmlElement element in doc.SelectNodes("VisualStudioProject/" + strProjectType + "/Files/Include/File"))
                {
                    ProjectFile file = new ProjectFile();
                    file.FileName = project.FixFileName(element.GetAttribute("RelPath"));
                    // BuildAction maps Compile to SourceCode and EmbeddedResource to Resource;
                    // anything else, including a missing attribute, becomes None.
                    string strStyle = element.GetAttribute("BuildAction");
                    if (strStyle == "Compile")
                    {
                        file.Style = FileStyle.SourceCode;
                    }
                    else if (strStyle == "EmbeddedResource")
                    {
                        file.Style = FileStyle.Resource;
                    }
                    else
                    {
                        file.Style = FileStyle.None;
                    }
                    //Analyse full file name
                    if (Path.IsPathRooted(file.FileName))
                    {
                        file.FullFileName = file.FileName;
                    }
                    else
                    {
                        file.FullFileName = Path.Combine(project.RootPath, file.FileName);
                    }
                    project.Files.Add(file);
                }
                return 2003;
            }
            else if (strSource.IndexOf("<Project") >= 0)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(strSource);

                // The root must be Project in the MSBuild namespace; any other root falls through
                // to 0 after the list has been cleared.
                if (doc.DocumentElement.Name == "Project" && doc.DocumentElement.GetAttribute("xmlns") == "http://schemas.microsoft.com/developer/msbuild/2003")
                {
                    project.ProjectFileName = strFileName;
                    project.RootPath = Path.GetDirectoryName(strFileName);
                    //Add project file to file list
                    ProjectFile projFile = new ProjectFile();
                    projFile.FileName = Path.GetFileName(strFileName);
                    projFile.FullFileName = strFileName;
                    projFile.Style = FileStyle.None;
                    project.Files.Add(projFile);


                    XmlNamespaceManager mng = new XmlNamespaceManager(doc.NameTable);
                    mng.AddNamespace("a", "http://schemas.microsoft.com/developer/msbuild/2003");
                    /*
                     Load Assembly Name
                     */
                    XmlNode AssemblyNameNode = doc.SelectSingleNode("a:Project/a:PropertyGroup/a:AssemblyName", mng);
                    if (AssemblyNameNode != null)
                    {
                        project.Name = AssemblyNameNode.InnerText;
                    }

                    //Add Code files to file list
                    foreach (XmlElement element in doc.SelectNodes("a:Project/a:ItemGroup/*[name()='Compile' or name()='None' or name()='EmbeddedResource' or name()='Content']", mng))
                    {
                        string strInclude = element.GetAttribute("Include");
                        ProjectFile file = new ProjectFile();
                        file.FileName = project.FixFileName(strInclude);
                        //Analyse full file name
                        if (Path.IsPathRooted(strInclude))
                        {
                            file.FullFileName = strInclude;
                        }
                        else
                        {
                            file.FullFileName = Path.Combine(project.RootPath, strInclude);
                        }
                        if (element.Name == "Compile")
                        {
                            file.Style = FileStyle.SourceCode;
                        }
                        else if (element.Name == "EmbeddedResource")
                        {
                            file.Style = FileStyle.Resource;
                        }
                        else
                        {
                            file.Style = FileStyle.None;
                        }
                        project.Files.Add(file);
                    }

                    // A missing ToolsVersion means 2005, "3.5" means 2008 and "4.0" means 2010;
                    // any other value, such as "12.0", falls through to the final 0.
                    if (string.IsNullOrEmpty(doc.DocumentElement.GetAttribute("ToolsVersion")))
                    {
                        return 2005;
                    }
                    else if (doc.DocumentElement.GetAttribute("ToolsVersion") == "3.5")
                    {
                        return 2008;
                    }
                    else if (doc.DocumentElement.GetAttribute("ToolsVersion") == "4.0")
                    {
                        return 2010;
                    }
                }
            }
            return 0;
        }
    }

}
