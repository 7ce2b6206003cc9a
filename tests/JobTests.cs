/*
 * Runs each build job through the program's own code against a fresh scratch suite. Some tests
 * call ApplicationWorkflow methods directly after setting the steps in ApplicationSettings. Others
 * run the whole program through bash and stubs/run and then read the logs it leaves in the suite's
 * host folder.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SourceBuilderTool.BaseClasses;
using Xunit;

namespace SourceBuilderTool.Tests {
    /// <summary>
    /// The jobs of a build, each run through the program's own code on a scratch copy of the
    /// stand-in suite.
    /// </summary>
    [Collection("Program")]
    public class JobTests {
        /// <summary>
        /// The field initializer runs once per test instance. It gives each test its own suite
        /// folder, makes that suite the only installed version and turns command-prompt mode on.
        /// </summary>
        readonly Dxperience suite = Host.NewSuite();

        string SourceFile(string path) {
            return File.ReadAllText(Path.Combine(suite.RootFolder, "Sources", path));
        }

        void AddReference(string project, string reference) {
            string file = Path.Combine(suite.RootFolder, "Sources", project, project + ".csproj");
            // The new Reference goes right after the exact text <Reference Include="System" />.
            // When the csproj lacks that text, Replace changes nothing and no reference is added.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<Reference Include=\"System\" />", "<Reference Include=\"System\" /><Reference Include=\"" + reference + "\" />"));
        }

        /// <summary>
        /// The suite's host folder, where the program's logs land when it runs through stubs/run.
        /// </summary>
        string Folder {
            // RootFolder ends in "/suite/". Trimming the slash first makes GetDirectoryName go up
            // to the host: "/tmp/x/suite/" becomes "/tmp/x/suite" and then "/tmp/x".
            get { return Path.GetDirectoryName(suite.RootFolder.TrimEnd('/')); }
        }

        /// <summary>
        /// Runs the program through stubs/run and returns the lines of build.log that start or end
        /// a project's build.
        /// </summary>
        string[] RunBuild(string arguments) {
            string output;
            // The command cds into the host folder so that the relative log files land there. The
            // 2>&1 folds standard error into the captured output, which becomes the assertion
            // message on a non-zero exit.
            int exitCode = Host.Bash(string.Format("cd {0} && SOURCE_BUILDER_HOST={0} SOURCE_BUILDER_TOOL={1}/SourceBuilderTool.exe {2}/run {3} 2>&1", Folder, Host.Output, Host.Stubs, arguments), out output);
            Assert.True(exitCode == 0, output);
            return File.ReadAllLines(Path.Combine(Folder, "build.log")).Where(x => x.Contains(" Building : ") || x.Contains(" has been built successfully")).ToArray();
        }

        [Fact]
        public void AMissingKeyIsMadeBySnAndAnExistingOneReused() {
            // No key exists yet, so one is made. sn -p writes its public key to a .pub file, and
            // sn -tp prints that key and its token. Whitespace is removed before the key
            // comparison because sn prints the key across several lines.
            Assert.True(ApplicationWorkflow.Instance.PreparePublicKey());
            string key = ApplicationSettings.Instance.KeyTokenPath, output;
            Assert.True(File.Exists(key));
            string sn = SystemSettings.Instance.BuildSettings.SNPath;
            Assert.Equal(0, ProjectsBuilder.RunTool(sn, string.Format("-p \"{0}\" \"{0}.pub\"", key), out output));
            Assert.Equal(0, ProjectsBuilder.RunTool(sn, string.Format("-tp \"{0}.pub\"", key), out output));
            Assert.Contains(ApplicationSettings.Instance.PublicKey, Regex.Replace(output, @"\s", ""));
            Assert.Contains("Public Key Token: " + ApplicationSettings.Instance.PublicKeyToken, output);

            string token = ApplicationSettings.Instance.PublicKeyToken;
            // With the path cleared, a second call must find the key file made above and give the
            // same path and token instead of a new key.
            ApplicationSettings.Instance.KeyTokenPath = null;
            Assert.True(ApplicationWorkflow.Instance.PreparePublicKey());
            Assert.Equal(key, ApplicationSettings.Instance.KeyTokenPath);
            Assert.Equal(token, ApplicationSettings.Instance.PublicKeyToken);
        }

        [Fact]
        public void TheSourcesArePatchedToTheNewKeyWithPdbOnlyDebugInfo() {
            ApplicationWorkflow.Instance.PreparePublicKey();
            var settings = ApplicationSettings.Instance;
            settings.CommandPromptMode = false;
            // Only the InternalsVisibleTo patch step is on. IsBuildPossible is set as Program.Main
            // sets it at each start.
            settings.BuildProjects = settings.RegisterToolbox = settings.BuildMSBuildProjectFile = false;
            settings.ApplyPatchInternalVisible = ApplicationWorkflow.Instance.IsBuildPossible = true;
            ApplicationWorkflow.Instance.StartBuildingProcess();

            string version = SourceFile("DevExpress.Data/AssemblyVersion.cs"), info = SourceFile("DevExpress.Data/Properties/AssemblyInfo.cs");
            Assert.Contains("\"" + settings.PublicKeyToken + "\"", version);
            // The old DevExpress token must be gone from the file, not merely joined by the new
            // one.
            Assert.DoesNotContain(DevExpressKeysStrings.PublicKeyToken, version);
            Assert.Contains("PublicKey=" + settings.PublicKey + "\"", info);
            Assert.Contains("<DebugType>pdbonly</DebugType>", SourceFile("DevExpress.Utils/DevExpress.Utils.csproj"));
        }

        [Fact]
        public void ACrossReferenceEndsTheBuildBeforeAnythingIsPatchedOrBuilt() {
            ApplicationWorkflow.Instance.PreparePublicKey();
            string version = SourceFile("DevExpress.Data/AssemblyVersion.cs");
            // Utils already references Data (see the loading test below), so Data referencing
            // Utils makes a cycle.
            AddReference("DevExpress.Data", "DevExpress.Utils.v21.2");
            var settings = ApplicationSettings.Instance;
            settings.CommandPromptMode = settings.RegisterToolbox = settings.BuildMSBuildProjectFile = false;
            settings.BuildProjects = settings.ApplyPatchInternalVisible = ApplicationWorkflow.Instance.IsBuildPossible = true;
            ApplicationWorkflow.Instance.StartBuildingProcess();

            Assert.Contains(Logger.Instance.Text, x => x.Text.EndsWith("A Cross Reference is found in references of:DevExpress.Data.v21.2"));
            // The file is unchanged and Bin\Framework holds no dll, so the cycle stopped the build
            // before patching or compiling.
            Assert.Equal(version, SourceFile("DevExpress.Data/AssemblyVersion.cs"));
            Assert.Empty(Directory.GetFiles(Path.Combine(suite.RootFolder, "Bin", "Framework"), "*.dll"));
        }

        [Fact]
        public void TheXafExtensionIsUninstalledByTheVSIXInstallerInProgramFiles() {
            string programFiles = Path.Combine(Host.NewFolder(), "Program Files"), ide = Path.Combine(programFiles, "Microsoft Visual Studio 14.0", "Common7", "IDE"), output;
            Directory.CreateDirectory(ide);
            // A fake VSIXInstaller script that echoes its arguments. Once chmod makes it runnable,
            // the logged line shows exactly what the uninstall passed.
            File.WriteAllText(Path.Combine(ide, "VSIXInstaller.exe"), "#!/bin/sh\necho asked: \"$@\"\n");
            Assert.Equal(0, Host.Bash("chmod +x '" + ide + "/VSIXInstaller.exe'", out output));
            DesignExtensionsManager.UninstallXafExtensions(programFiles, suite.RootFolder, "v21.2");
            Assert.Contains(Logger.Instance.Text, x => x.Text.Contains("VSIXInstaller: asked: /uninstall:DevExpress.ExpressApp.Design.DynamicPackage.v21.2 /q"));
        }

        [Fact]
        public void ClearingTheGacRemovesTheVersionsAssembliesButTheExcludedOnes() {
            // A scratch Windows folder with both GAC_MSIL folders. The expectations: Data v21.2
            // goes, EasyTest v21.2 stays as excluded, Data v20.1 stays as another version, and
            // Utils v21.2 goes from the second GAC.
            string windows = Host.NewFolder(), gac = Path.Combine(windows, "assembly", "GAC_MSIL"), gac4 = Path.Combine(windows, "Microsoft.NET", "assembly", "GAC_MSIL");
            foreach (string folder in new[] { Path.Combine(gac, "DevExpress.Data.v21.2", "21.2.0.0__1"), Path.Combine(gac, "DevExpress.EasyTest.v21.2"), Path.Combine(gac, "DevExpress.Data.v20.1"), Path.Combine(gac4, "DevExpress.Utils.v21.2") })
                Directory.CreateDirectory(folder);
            string windowsFolder = SystemSettings.Instance.WinDir;
            // WinDir is swapped only for the ClearGac call and restored in the finally, since
            // later tests share the setting.
            SystemSettings.Instance.WinDir = windows;
            try {
                ApplicationWorkflow.Instance.ClearGac();
            }
            finally {
                SystemSettings.Instance.WinDir = windowsFolder;
            }
            Assert.Equal(new[] { "DevExpress.Data.v20.1", "DevExpress.EasyTest.v21.2" }, Directory.GetDirectories(gac).Select(Path.GetFileName).OrderBy(x => x));
            Assert.Empty(Directory.GetDirectories(gac4));
        }

        [Fact]
        public void ProjectsAreLoadedFilteredRepointedAndSorted() {
            // Three projects remain once DemoData is filtered out. Utils references Data, yet it
            // is listed first, because the sorted list puts a project before what it references.
            ApplicationWorkflow.Instance.LoadAllProjects();
            var projects = ApplicationWorkflow.Instance.LoadedProjects;
            var names = projects.Select(x => x.AssemblyName).ToList();
            Assert.Equal(3, names.Count);
            Assert.DoesNotContain("DevExpress.Web.DemoData.v21.2", names);
            Assert.True(names.IndexOf("DevExpress.Utils.v21.2") < names.IndexOf("DevExpress.Data.v21.2"));
            Assert.Equal("DevExpress.Data.v21.2", projects.Single(x => x.AssemblyName == "DevExpress.Utils.v21.2").DXProjectReferences.Single().AssemblyName);
            Assert.Contains("<HintPath>../../dlls/Microsoft.VisualStudio.Shell.Design.dll</HintPath>", SourceFile("DevExpress.Utils.Design/DevExpress.Utils.Design.csproj"));
        }

        [Fact]
        public void IgnoredProjectsAreNotLoaded() {
            // The ignore entry matches by substring, so every project whose name contains Design
            // is left out, leaving two of the three.
            ApplicationSettings.Instance.BuildIgnoreProjects.Add("Design");
            try {
                ApplicationWorkflow.Instance.LoadAllProjects();
            }
            finally {
                ApplicationSettings.Instance.BuildIgnoreProjects.Clear();
            }
            Assert.DoesNotContain(ApplicationWorkflow.Instance.LoadedProjects, x => x.AssemblyName.Contains("Design"));
            Assert.Equal(2, ApplicationWorkflow.Instance.LoadedProjects.Count);
        }

        [Fact]
        public void ACommandPromptBuildBuildsAndRegistersEveryProjectOneWorkerAtATime() {
            string output;
            // The program runs this batch file from Sources, and its echoed lines show up in
            // build.log joined by "\n".
            File.WriteAllText(Path.Combine(suite.RootFolder, "Sources", "buildWinRT.bat"), "echo Building WinRT\r\necho WinRT is built\r\n");
            // /s also writes build.proj, which xbuild builds at the end of the test. With one
            // worker the six lines are three start and end pairs in strict alternation, because
            // only one project builds at a time.
            string[] log = RunBuild("/b /s /w:1");
            Assert.Equal(6, log.Length);
            for (int i = 0; i < log.Length; i += 2)
                Assert.True(log[i].Contains(" Building : ") && log[i + 1].Contains(" has been built successfully"), string.Join("\n", log));
            Assert.True(GacUtil.IsAssemblyInGAC("DevExpress.Utils.v21.2"));
            Assert.Contains("Adding toolbox items of Bin\\Framework\\DevExpress.Utils.v21.2.dll", File.ReadAllText(Path.Combine(Folder, "build_ToolboxCreate.log")));
            Assert.Contains("Building WinRT\nWinRT is built", File.ReadAllText(Path.Combine(Folder, "build.log")));
            Assert.Equal(0, Host.Bash(string.Format("cd {0} && xbuild build.proj", Folder), out output));
        }

        [Fact]
        public void ProjectsThatBecomeReadyTogetherBuildOnTheFreeWorkersTogether() {
            // Utils.Design now needs Data as well, so two projects wait only on Data. With two
            // workers, log[0] starts Data, log[1] ends it, and log[2] and log[3] start the other
            // two together.
            AddReference("DevExpress.Utils.Design", "DevExpress.Data.v21.2");
            string[] log = RunBuild("/b /w:2");
            // DevExpress.Data first, alone; then both projects that reference it at once.
            Assert.True(log[0].Contains(" Building : DevExpress.Data") && log[2].Contains(" Building : ") && log[3].Contains(" Building : "), string.Join("\n", log));
        }

        [Fact]
        public void ABuildWithNothingThatCanBeBuiltIsFinishedAtOnce() {
            var settings = ApplicationSettings.Instance;
            settings.CommandPromptMode = settings.RegisterToolbox = false;
            // Set beforehand so the test can see the builder clear it. The only project cannot be
            // compiled, so no worker starts, the build finishes at once and the project is logged
            // as not built.
            ApplicationWorkflow.Instance.BuildInProgress = true;
            new BackgroundBuilder().BuildProjects(new[] { new Project() { AssemblyName = "Unresolved", IsSomeReferencesMissing = true } });
            Assert.False(ApplicationWorkflow.Instance.BuildInProgress);
            Assert.Contains(Logger.Instance.Text, x => x.Text.EndsWith("Project was not build: Unresolved"));
        }
    }
}
