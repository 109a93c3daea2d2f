using System;
using System.IO;

namespace XProjectDom
{
	/// <summary>
	/// Handles VB projects, from the VB6 VBP format and the VB.NET VBPROJ format.
	/// </summary>
	public class VBProjectDocument : ProjectDocument
	{
		public VBProjectDocument()
		{
			myAnalysers.Add(new VBFileAnalyser());
		}
		public override bool CheckFileName(string strFileName)
		{
			string strExt = FileHelper.GetExtension(strFileName);
			return strExt == "VBP" || strExt == "VBPROJ";
		}
		public override void LoadProjectFile(string strFileName)
		{
			this.strProjectFileName = strFileName;
			this.strRootPath = Path.GetDirectoryName(strFileName);
			this.myFiles.Clear();
			if(FileHelper.GetExtension(strFileName) == "VBP")
			{
				LoadFromVbp(strFileName);
			}
			else
			{
				// 2003, 2005, 2008 and 2010 map to the matching VB.NET styles, and any other value
				// leaves Style unchanged.
				int intType = VSNETHelper.LoadProject(this,strFileName,"VisualBasic");
				if (intType == 2003)
				{
					this.Style = ProjectStyle.VBNET2003;
				}
				else if (intType == 2005)
				{
					this.Style = ProjectStyle.VBNET2005;
				}
				else if (intType == 2008)
				{
					this.Style = ProjectStyle.VBNET2008;
				}
				else if (intType == 2010)
				{
					this.Style = ProjectStyle.VBNET2010;
				}
			}
		}
		public override bool RemoveSourceControlInfo()
		{
			return VSNETHelper.RemoveSourceControlInfo(this, true);
		}
		/// <summary>
		/// Reads a VB6 project: one Key=Value per line, where Module and Class values are
		/// "Name; path" and Form and UserControl values are a path.
		/// </summary>
		private void LoadFromVbp(string strFileName)
		{
			this.Style = ProjectStyle.VB60;
			// The project file itself is listed first with style None, as LoadFromPrjx does.
			ProjectFile theFile = new ProjectFile();
			theFile.FileName = Path.GetFileName(strFileName);
			theFile.FullFileName = strFileName;
			theFile.Style = FileStyle.None;
			myFiles.Add(theFile);
			string strFileContent = FileHelper.LoadAnsiFile(strFileName);
			foreach(string strLine in strFileContent.Split('\n'))
			{
				int index = strLine.IndexOf('=');
				if(index <= 0)
				{
					continue;
				}
				string strKey = strLine.Substring(0, index).Trim();
				string strValue = strLine.Substring(index + 1).Trim();
				if(strKey == "Name")
				{
					this.strName = strValue.Trim('"');
				}
				else if(strKey == "Form" || strKey == "UserControl" || strKey == "Module" || strKey == "Class")
				{
					index = strValue.IndexOf(';');
					if(index >= 0)
					{
						strValue = strValue.Substring(index + 1).Trim();
					}
					ProjectFile theFile2 = new ProjectFile();
					theFile2.FileName = strValue;
					theFile2.FullFileName = Path.Combine(strRootPath, strValue);
					theFile2.Style = FileStyle.SourceCode;
					myFiles.Add(theFile2);
				}
			}
		}
	}
}
