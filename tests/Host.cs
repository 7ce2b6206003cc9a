using System;
using System.IO;
using SourceBuilderTool.BaseClasses;
using Xunit;

namespace SourceBuilderTool.Tests {
    /// <summary>
    /// Every test class belongs here: they share the program's singletons, so they run one at a
    /// time, and all of them after the host is set up.
    /// </summary>
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<Host> {
    }

    /// <summary>
    /// The stand-in host of stubs/run for the program's code in this process: stubs/ first on
    /// PATH, MSBuild pointed at this machine's xbuild, and scratch copies of the suite.
    /// </summary>
    public class Host {
        public static readonly string Output = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(Output, "..", "..", "..", "..", "stubs"));

        public Host() {
            Environment.SetEnvironmentVariable("PATH", Stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
            // stubs/run sets it in the program's config, which Mono's settings reader does not
            // load in a test host.
            string xbuild;
            Bash("command -v xbuild", out xbuild);
            typeof(SystemToolsLocation).GetProperty("MsBuildPath").SetValue(SystemSettings.Instance.BuildSettings, xbuild.Trim());
        }

        /// <summary>
        /// Runs the command line with bash and returns its exit code.
        /// </summary>
        public static int Bash(string commandLine, out string output) {
            return ProjectsBuilder.RunTool("bash", "-c \"" + commandLine + "\"", out output);
        }

        public static string NewFolder() {
            string folder = Path.Combine(Path.GetTempPath(), "sourcebuilder-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A scratch host folder set up by stubs/run, whose suite becomes the version to build in
        /// command-prompt mode.
        /// </summary>
        public static Dxperience NewSuite() {
            string host = NewFolder(), output;
            Assert.Equal(0, Bash(string.Format("SOURCE_BUILDER_HOST={0} SOURCE_BUILDER_TOOL={1}/SourceBuilderTool.exe {2}/run --prepare", host, Output, Stubs), out output));
            string root = host + "/suite/";
            var version = new Dxperience() { Version = "v21.2", RootFolder = root, SourceFolder = root + @"Sources\" };
            SystemSettings.Instance.DXVersionsInstalled.Clear();
            SystemSettings.Instance.DXVersionsInstalled.Add(version);
            ApplicationSettings.Instance.DXVersionToBuild = version;
            ApplicationSettings.Instance.CommandPromptMode = true;
            return version;
        }
    }
}
