/*
 * These tests check the rules the program rests on. Each language analyser gets lines whose
 * strings hold comment markers, and CopyFiles gets entries inside and outside the project folder.
 * RemoveSourceControlInfo is run on both project formats. MakeRar runs with the stub archiver, and
 * its archives are then listed with 7z. Count runs one analyser directly on a single file, and the
 * archive test needs 7z on the path and stubs/WinRAR/WinRAR.exe in a parent folder.
 */
namespace XProjectDom.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Xunit;

    /// <summary>
    /// The rules that counting, copying and source-control cleaning rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Analyses the text as a file of the given name and returns lines, code, comment and blank.
        /// </summary>
        private static int[] Count(FileAnalyser analyser, string strFileName, params string[] lines)
        {
            // The lines are joined with CRLF and get no break after the last one, so LineCount
            // equals the number of strings passed.
            TestFolder folder = new TestFolder().Write(strFileName, string.Join("\r\n", lines));
            ProjectFile file = new ProjectFile();
            file.FullFileName = folder.File(strFileName);
            // Analyse reads through Project.GetReader, so any project will do here; a
            // CSProjectDocument is used for every language.
            analyser.Project = new CSProjectDocument();
            // This fails early if the analyser would not claim the test file's extension.
            Assert.True(analyser.CheckFileName(file.FullFileName));
            analyser.Analyse(file);
            return new int[] { file.LineCount, file.CodeCount, file.CommentCount, file.BlankCount };
        }

        [Fact]
        public void CSharpAnalyser()
        {
            Assert.Equal(new int[] { 10, 7, 7, 1 }, Count(new CSFileAnalyser(), "a.cs",
                "/* one", "   two */", "int x = 1; // note", "", "string s = \"/* not // a comment\";", "string t = @\"c:\\dir\"; /* c */",
                "string u = \"c:\\\\\"; char q = '\"'; // c", "string v = @\"c:\\\"; // c", "string w = @\"a", "\"; // c"));
        }

        [Fact]
        public void CAnalyser()
        {
            Assert.Equal(new int[] { 6, 4, 5, 0 }, Count(new CFileAnalyser(), "a.cpp",
                "/* one", "   two */", "int x = 1; // note", "char *s = \"/* not // a \\\" comment\";",
                "char *t = \"c:\\\\\"; // c", "char q = '\"'; // c"));
        }

        [Fact]
        public void PascalAnalyser()
        {
            Assert.Equal(new int[] { 7, 5, 5, 0 }, Count(new PascalFileAnalyser(), "a.pas",
                "{ one", "  two }", "x := 1; { note }", "s := '{ not // a comment';", "y := 2; {}", "z := 3;", "p := 'c:\\'; // c"));
        }

        [Fact]
        public void VBAnalyser()
        {
            Assert.Equal(new int[] { 4, 2, 2, 1 }, Count(new VBFileAnalyser(), "a.bas",
                "Dim s = \"it's\" ' note", "Dim t = \"a\"\"'b\"", "", "' comment"));
        }

        [Fact]
        public void CopyFilesKeepsRelativePathsAndSkipsEntriesOutsideTarget()
        {
            // ..\..\Outside.cs climbs out of the Proj folder, and Missing.cs is never written.
            TestFolder folder = new TestFolder().Write(
                "Proj\\App.csproj", "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup>"
                    + "<Compile Include=\"A.cs\" /><Compile Include=\"Sub\\B.cs\" /><Compile Include=\"..\\..\\Outside.cs\" /><Compile Include=\"Missing.cs\" />"
                    + "</ItemGroup></Project>",
                "Proj\\A.cs", "class A {}", "Proj\\Sub\\B.cs", "class B {}", "Outside.cs", "class C {}");
            ProjectDocument document = ProjectDocument.Create(folder.File("Proj\\App.csproj"));
            string strTarget = folder.File("Out\\Copy");
            Directory.CreateDirectory(strTarget);
            // 5 equals the project file plus its four Compile items.
            Assert.Equal(5, document.CopyFiles(strTarget, true));
            Assert.Equal("class B {}", File.ReadAllText(Path.Combine(strTarget, "Sub\\B.cs")));
            Assert.True(File.Exists(Path.Combine(strTarget, "App.csproj")));
            Assert.True(File.Exists(Path.Combine(strTarget, "A.cs")));
            Assert.False(File.Exists(folder.File("Out\\Outside.cs")));
            // Copying into the project's own folder is expected to throw.
            Assert.Throws<System.ArgumentException>(() => document.CopyFiles(folder.File("Proj"), false));
        }

        [Fact]
        public void RemoveSourceControlInfoClears2003Attributes()
        {
            // Only the four Scc attributes hold SAK, and the ProjectType attribute beside them
            // must survive.
            TestFolder folder = new TestFolder().Write("App.vbproj",
                "<VisualStudioProject><VisualBasic SccProjectName=\"SAK\" SccLocalPath=\"SAK\" SccAuxPath=\"SAK\" SccProvider=\"SAK\" ProjectType=\"Local\"><Files /></VisualBasic></VisualStudioProject>");
            ProjectDocument document = ProjectDocument.Create(folder.File("App.vbproj"));
            Assert.True(document.RemoveSourceControlInfo());
            string strText = File.ReadAllText(folder.File("App.vbproj"));
            Assert.DoesNotContain("SAK", strText);
            Assert.Contains("ProjectType=\"Local\"", strText);
        }

        [Fact]
        public void RemoveSourceControlInfoClearsMSBuildElements()
        {
            TestFolder folder = new TestFolder().Write("App.csproj",
                "<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup>"
                    + "<AssemblyName>App</AssemblyName><SccProjectName>SAK</SccProjectName><SccLocalPath>SAK</SccLocalPath><SccProvider>SAK</SccProvider>"
                    + "</PropertyGroup><ItemGroup><Reference Include=\"System\" /><ProjectReference Include=\"One\\One.csproj\" /><ProjectReference Include=\"Two\\Two.csproj\" /></ItemGroup>"
                    + "<ItemGroup><Compile Include=\"A.cs\" /><ProjectReference Include=\"Three\\Three.csproj\" /></ItemGroup></Project>",
                "One\\One.csproj", "<Project><PropertyGroup><AssemblyName>Core</AssemblyName></PropertyGroup></Project>", "Two\\Two.csproj", "<Project />");
            ProjectDocument document = ProjectDocument.Create(folder.File("App.csproj"));
            Assert.True(document.RemoveSourceControlInfo());
            string strText = File.ReadAllText(folder.File("App.csproj"));
            Assert.DoesNotContain("SAK", strText);
            Assert.Contains("<AssemblyName>App</AssemblyName>", strText);
            // Every project reference, in any item group, becomes an assembly reference or goes.
            Assert.DoesNotContain("ProjectReference", strText);
            // One.csproj names its assembly Core, so it gives Core.dll. Two.csproj names none, so
            // its file name gives Two.dll. Three.csproj is never written.
            Assert.Contains("<Reference Include=\"Core.dll\">", strText);
            Assert.Contains("<Reference Include=\"Two.dll\">", strText);
        }
        /// <summary>
        /// Lists an archive with 7z, as the archiver stand-in in stubs/WinRAR makes them.
        /// </summary>
        private static string List(string strArchive, string strPassword)
        {
            // -slt prints one "Path = " line per entry, using / separators. -p is passed even when
            // the password is empty.
            ProcessStartInfo info = new ProcessStartInfo("7z", "l -slt \"" + strArchive + "\" \"-p" + strPassword + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardInput = true;
            using (Process process = Process.Start(info))
            {
                string strOutput = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // A nonzero exit, as from a wrong password, yields null rather than the output.
                return process.ExitCode == 0 ? strOutput : null;
            }
        }

        [Fact]
        public void MakeRarHandsAFreshStagingFolderToTheArchiver()
        {
            string strRarExe = AppDomain.CurrentDomain.BaseDirectory;
            // This walks up from the test output folder to the first parent that holds the stub
            // archiver.
            while (!File.Exists(Path.Combine(strRarExe, "stubs/WinRAR/WinRAR.exe")))
            {
                strRarExe = Path.GetDirectoryName(strRarExe);
            }
            strRarExe = Path.Combine(strRarExe, "stubs/WinRAR/WinRAR.exe");
            // Stale.cs is planted in a folder named like the archive without .rar, and the space
            // in Out 1 goes into every path handed over. The listing must then lack Stale.cs, and
            // that folder must be gone afterwards.
            TestFolder folder = new TestFolder().Write(
                "Proj\\App.csproj", "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup><Compile Include=\"Sub\\B.cs\" /></ItemGroup></Project>",
                "Proj\\Sub\\B.cs", "class B {}", "Out 1\\App[2026-12-18]\\Stale.cs", "");
            ProjectDocument document = ProjectDocument.Create(folder.File("Proj\\App.csproj"));
            string strRarFile = folder.File("Out 1\\App[2026-12-18].rar");
            document.MakeRar(strRarFile, strRarExe, null);
            Assert.False(Directory.Exists(folder.File("Out 1\\App[2026-12-18]")));
            string strListing = List(strRarFile, "");
            // Entries are relative to the project folder, so B.cs keeps its Sub folder.
            Assert.Contains("Path = Sub/B.cs", strListing);
            Assert.Contains("Path = App.csproj", strListing);
            Assert.DoesNotContain("Stale.cs", strListing);

            strRarFile = folder.File("Out 1\\Locked.rar");
            // The password has spaces at both ends. The archive is expected to open with "p w",
            // trimmed at the ends but keeping its inner space.
            document.MakeRar(strRarFile, strRarExe, " p w ");
            Assert.False(Directory.Exists(folder.File("Out 1\\Locked")));
            Assert.Null(List(strRarFile, "wrong"));
            Assert.Contains("Path = Sub/B.cs", List(strRarFile, "p w"));
        }
    }
}
