/*
 * Checks how ApplicationSettings.InitializeParameters turns command-line arguments into settings:
 * the mode, which steps run, the version, ignored projects, the configuration and the worker
 * count. Every test starts from the same two installed versions, with the newer one last.
 */
using Xunit;

namespace SourceBuilderTool.Tests {
    [Collection("Program")]
    public class ArgumentTests {
        readonly Dxperience older = new Dxperience() { Version = "v20.2" };
        readonly Dxperience newer = new Dxperience() { Version = "v21.2" };

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test. It refills the
        /// shared list with older and then newer, and the tests that expect the last version rely
        /// on that order.
        /// </summary>
        public ArgumentTests() {
            SystemSettings.Instance.DXVersionsInstalled.Clear();
            SystemSettings.Instance.DXVersionsInstalled.Add(older);
            SystemSettings.Instance.DXVersionsInstalled.Add(newer);
        }

        [Fact]
        public void NoArgumentsOpenTheWindowWithEveryStepOnAndTheLastVersion() {
            ApplicationSettings.InitializeParameters(new string[0]);
            var settings = ApplicationSettings.Instance;
            Assert.False(settings.CommandPromptMode);
            Assert.True(settings.BuildProjects && settings.ApplyPatchInternalVisible && settings.RegisterToolbox);
            Assert.False(settings.BuildMSBuildProjectFile || settings.AdminMode);
            Assert.Equal(4, settings.WorkerProcessCount);
            Assert.Same(newer, settings.DXVersionToBuild);
        }

        /// <summary>
        /// Each row gives the flag and then the expected values. For example, "/t" enters
        /// command-prompt mode with every step off. "/a" stays in the window with the three main
        /// steps and admin mode on. Even "/unknown" selects command-prompt mode, with only the
        /// toolbox step left on.
        /// </summary>
        [Theory]
        [InlineData("/b", true, true, true, true, false, false)]
        [InlineData("/t", true, false, false, false, false, false)]
        [InlineData("/p", true, false, true, true, false, false)]
        [InlineData("/s", true, false, true, true, true, false)]
        [InlineData("/a", false, true, true, true, false, true)]
        [InlineData("/unknown", true, false, false, true, false, false)]
        public void EachFlagSetsItsSteps(string flag, bool commandPrompt, bool build, bool patch, bool toolbox, bool projectFile, bool admin) {
            ApplicationSettings.InitializeParameters(new[] { flag });
            var settings = ApplicationSettings.Instance;
            Assert.Equal(new[] { commandPrompt, build, patch, toolbox, projectFile, admin },
                new[] { settings.CommandPromptMode, settings.BuildProjects, settings.ApplyPatchInternalVisible, settings.RegisterToolbox, settings.BuildMSBuildProjectFile, settings.AdminMode });
        }

        [Fact]
        public void VersionFlagChoosesAMatchingVersionAndKeepsTheLastWithoutOne() {
            // "/v:20.2" matches older ("v20.2"). "/v:19.1" matches neither version, so the choice
            // falls back to the last installed version, newer, and not to the previous call's
            // pick.
            ApplicationSettings.InitializeParameters(new[] { "/b", "/v:20.2" });
            Assert.Same(older, ApplicationSettings.Instance.DXVersionToBuild);
            ApplicationSettings.InitializeParameters(new[] { "/b", "/v:19.1" });
            Assert.Same(newer, ApplicationSettings.Instance.DXVersionToBuild);
        }

        [Fact]
        public void BuildIgnoreFlagsAccumulate() {
            // The list lives in the shared singleton and survives across calls, so it is cleared
            // before and after. That keeps other tests' entries out of the expected A, B, C and
            // keeps these out of theirs.
            ApplicationSettings.Instance.BuildIgnoreProjects.Clear();
            ApplicationSettings.InitializeParameters(new[] { "/buildIgnore:A;B", "/b", "/buildIgnore:C" });
            Assert.Equal(new[] { "A", "B", "C" }, ApplicationSettings.Instance.BuildIgnoreProjects);
            ApplicationSettings.Instance.BuildIgnoreProjects.Clear();
        }

        [Fact]
        public void ConfigurationFlagSetsTheBuildConfiguration() {
            try {
                ApplicationSettings.InitializeParameters(new[] { "/b", "/c:Debug" });
                Assert.Equal("Debug", ApplicationSettings.Instance.BuildConfiguration);
            }
            finally {
                // The configuration persists in the singleton, so it is put back to Release for
                // the tests that follow.
                ApplicationSettings.Instance.BuildConfiguration = "Release";
            }
        }

        [Fact]
        public void WorkerFlagReadsOneDigit() {
            ApplicationSettings.InitializeParameters(new[] { "/b", "/w:2" });
            Assert.Equal(2, ApplicationSettings.Instance.WorkerProcessCount);
            // "/w:12" keeps only its first digit, giving 1.
            ApplicationSettings.InitializeParameters(new[] { "/w:12" });
            Assert.Equal(1, ApplicationSettings.Instance.WorkerProcessCount);
        }
    }
}
