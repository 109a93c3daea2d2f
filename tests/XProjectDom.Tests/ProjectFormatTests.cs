/*
 * Each test builds one small project in a new temporary folder and loads it with TestFolder.Count,
 * which runs ProjectDocument.Create and then AnalyseAllFile. It then checks the document type,
 * style and name, the ordered file list and the line counts of chosen files. Names turns each file
 * into "name:style", so one array comparison checks names, styles and order together. AssertCounts
 * compares lines, code, comment and blank as a single array. The C# cases share CSSource, so they
 * all expect the same counts, and the last test checks the files that Create refuses.
 */
namespace XProjectDom.Tests
{
    using System.Collections.Generic;
    using Xunit;

    /// <summary>
    /// One test a project format: ProjectDocument.Create lists the files and AnalyseAllFile counts them.
    /// </summary>
    public class ProjectFormatTests
    {
        /// <summary>
        /// The trailing CRLF adds no line, so this reads as six lines. Code lines are class A, both
        /// braces and the int line (4). Comment lines are the header and the int line with its
        /// block comment (2). The empty fourth line is the only blank, which gives counts of 6, 4,
        /// 2 and 1.
        /// </summary>
        private const string CSSource = "// header\r\nclass A\r\n{\r\n\r\n    int x = 1; /* note */\r\n}\r\n";
        /// <summary>
        /// The closing Project tag is included, so each caller supplies only the opening part.
        /// Compile, EmbeddedResource and None are expected to list as SourceCode, Resource and
        /// None.
        /// </summary>
        private const string MSBuildItems = "<ItemGroup><Compile Include=\"Sub\\A.cs\" /><EmbeddedResource Include=\"A.resx\" /><None Include=\"App.config\" /></ItemGroup></Project>";

        private static string[] Names(ProjectDocument document)
        {
            List<string> names = new List<string>();
            foreach (ProjectFile file in document.Files)
            {
                // Joining name and style lets one assertion cover both, plus the order in which
                // the document lists its files.
                names.Add(file.FileName + ":" + file.Style);
            }
            return names.ToArray();
        }

        private static void AssertCounts(ProjectFile file, int intLines, int intCode, int intComment, int intBlank)
        {
            // Comparing whole arrays shows all four counts in the failure message at once.
            Assert.Equal(new int[] { intLines, intCode, intComment, intBlank }, new int[] { file.LineCount, file.CodeCount, file.CommentCount, file.BlankCount });
        }

        [Fact]
        public void CSharp2003Project()
        {
            // RelPath is expected to be URL-decoded, so %20 becomes a space, and Content is
            // expected to give style None. The icon is never written, so only its listed name is
            // checked.
            ProjectDocument document = new TestFolder().Write(
                "App.csproj", "<VisualStudioProject><CSHARP><Build><Settings AssemblyName=\"App\" /></Build><Files><Include>"
                    + "<File RelPath=\"Sub\\A.cs\" BuildAction=\"Compile\" /><File RelPath=\"My%20Icon.ico\" BuildAction=\"Content\" />"
                    + "</Include></Files></CSHARP></VisualStudioProject>",
                "Sub\\A.cs", CSSource).Count("App.csproj");
            Assert.IsType<CSProjectDocument>(document);
            Assert.Equal(ProjectStyle.CS2003, document.Style);
            Assert.Equal("App", document.Name);
            // The project file comes first with style None, and the entries follow in project
            // order.
            Assert.Equal(new string[] { "App.csproj:None", "Sub\\A.cs:SourceCode", "My Icon.ico:None" }, Names(document));
            AssertCounts(document.Files[1], 6, 4, 2, 1);
            // CSSource is all ASCII, so its character length is also its byte length on disk.
            Assert.Equal(CSSource.Length, document.Files[1].FileSize);
        }

        [Fact]
        public void CSharpMSBuildProject()
        {
            ProjectDocument document = new TestFolder().Write(
                "App.csproj", "<Project ToolsVersion=\"3.5\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup><AssemblyName>App</AssemblyName></PropertyGroup>" + MSBuildItems,
                "Sub\\A.cs", CSSource).Count("App.csproj");
            // ToolsVersion 3.5 is expected to map to CS2008, and the VB test below expects 4.0 to
            // give VBNET2010.
            Assert.Equal(ProjectStyle.CS2008, document.Style);
            Assert.Equal("App", document.Name);
            Assert.Equal(new string[] { "App.csproj:None", "Sub\\A.cs:SourceCode", "A.resx:Resource", "App.config:None" }, Names(document));
            // Only the Compile item counts as source code; the resource and the config entry do
            // not.
            Assert.Equal(1, document.SourceCodeFileCount);
            AssertCounts(document.Files[1], 6, 4, 2, 1);
        }

        [Fact]
        public void VBNetProject()
        {
            // M.vb has five lines. Code lines are Module M, the Dim line and End Module (3).
            // Comment lines are the header and the Dim line with its trailing note (2). There is
            // one blank.
            ProjectDocument document = new TestFolder().Write(
                "App.vbproj", "<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup><Compile Include=\"M.vb\" /></ItemGroup></Project>",
                "M.vb", "' header\r\nModule M\r\n\r\n    Dim x = 1 ' note\r\nEnd Module\r\n").Count("App.vbproj");
            Assert.IsType<VBProjectDocument>(document);
            Assert.Equal(ProjectStyle.VBNET2010, document.Style);
            Assert.Equal(new string[] { "App.vbproj:None", "M.vb:SourceCode" }, Names(document));
            AssertCounts(document.Files[1], 5, 3, 2, 1);
        }

        [Fact]
        public void VB6Project()
        {
            // Type and Reference lines add nothing. For Module and Class, the text after the
            // semicolon is the path, so Code\Module1.bas keeps its subfolder, and Name loses its
            // quotes. Class1.cls and Ctl.ctl are listed but never written.
            ProjectDocument document = new TestFolder().Write(
                "App.vbp", "Type=Exe\r\nReference=*\\G{00020430-0000-0000-C000-000000000046}#2.0#0#stdole2.tlb#OLE Automation\r\n"
                    + "Form=Form1.frm\r\nModule=Module1; Code\\Module1.bas\r\nClass=Class1; Class1.cls\r\nUserControl=Ctl.ctl\r\nName=\"Demo\"\r\n",
                "Form1.frm", "VERSION 5.00\r\n' comment\r\n",
                "Code\\Module1.bas", "Attribute VB_Name = \"Module1\"\r\n\r\nSub Main() ' start\r\nEnd Sub\r\n").Count("App.vbp");
            Assert.Equal(ProjectStyle.VB60, document.Style);
            Assert.Equal("Demo", document.Name);
            Assert.Equal(new string[] { "App.vbp:None", "Form1.frm:SourceCode", "Code\\Module1.bas:SourceCode", "Class1.cls:SourceCode", "Ctl.ctl:SourceCode" }, Names(document));
            // In Form1.frm the VERSION line is code and the quote line is a comment, with no
            // blank. In Module1.bas, Attribute, Sub Main and End Sub are code (3), the note after
            // Sub Main is the one comment, and there is one blank line.
            AssertCounts(document.Files[1], 2, 1, 1, 0);
            AssertCounts(document.Files[2], 4, 3, 1, 1);
        }

        [Fact]
        public void SharpDevelopProject()
        {
            // The leading .\ of each name is expected to be dropped, and EmbedAsResource is
            // expected to give Resource.
            ProjectDocument document = new TestFolder().Write(
                "App.prjx", "<Project name=\"App\" projecttype=\"C#\"><Contents>"
                    + "<File name=\".\\Sub\\A.cs\" buildaction=\"Compile\" /><File name=\".\\A.resx\" buildaction=\"EmbedAsResource\" />"
                    + "</Contents></Project>",
                "Sub\\A.cs", CSSource).Count("App.prjx");
            Assert.Equal(ProjectStyle.CSSharpDevelop11, document.Style);
            Assert.Equal("App", document.Name);
            Assert.Equal(new string[] { "App.prjx:None", "Sub\\A.cs:SourceCode", "A.resx:Resource" }, Names(document));
            AssertCounts(document.Files[1], 6, 4, 2, 1);
        }

        [Fact]
        public void DelphiProject()
        {
            // The name is expected to come from {$DESCRIPTION}. The list is expected to hold
            // Pkg.res, from {$R *.res} with * taken as the package name, plus Unit1.pas from
            // contains and Unit1.dfm from the {Form1} after it. Pkg.dpk itself is not expected in
            // the list.
            ProjectDocument document = new TestFolder().Write(
                "Pkg.bdsproj", "<BorlandProject><Delphi.Personality><Source><Source Name=\"MainSource\">Pkg.dpk</Source></Source></Delphi.Personality></BorlandProject>",
                "Pkg.dpk", "package Pkg;\r\n\r\n{$R *.res}\r\n{$DESCRIPTION 'Demo package'}\r\n\r\nrequires\r\n  rtl;\r\n\r\ncontains\r\n  Unit1 in 'Unit1.pas' {Form1};\r\n\r\nend.\r\n",
                "Unit1.pas", "unit Unit1;\r\n{ block\r\n  comment }\r\n\r\ninterface // note\r\nend.\r\n",
                "Unit1.dfm", "object Form1: TForm1\r\nend\r\n").Count("Pkg.bdsproj");
            Assert.IsType<DelphiProjectDocument>(document);
            Assert.Equal(ProjectStyle.Delphi, document.Style);
            Assert.Equal("Demo package", document.Name);
            Assert.Equal(new string[] { "Pkg.bdsproj:None", "Pkg.res:None", "Unit1.pas:SourceCode", "Unit1.dfm:Resource" }, Names(document));
            // Of the six lines of Unit1.pas, unit, interface and end. are code (3). The two
            // brace-block lines and the interface line with its // note are comment (3). There is
            // one blank line.
            AssertCounts(document.Files[2], 6, 3, 3, 1);
        }

        [Fact]
        public void CreateGivesNoDocumentForOtherFiles()
        {
            // A .prjx whose projecttype is VBNET is expected to be refused just like a .txt file.
            TestFolder folder = new TestFolder().Write("Notes.txt", "text", "Other.prjx", "<Project name=\"Other\" projecttype=\"VBNET\" />");
            Assert.Null(ProjectDocument.Create(folder.File("Notes.txt")));
            Assert.Null(ProjectDocument.Create(folder.File("Other.prjx")));
            // A missing file with a project extension throws, rather than giving null.
            Assert.Throws<System.IO.FileNotFoundException>(() => ProjectDocument.Create(folder.File("Missing.csproj")));
        }
    }
}
