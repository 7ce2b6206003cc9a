/*
 * Checks that NuGet packages get restored and installed for the loaded projects, with hint paths
 * in the project files, copies in the package folders and the framework bin folder, and a log with
 * sections in the right order. A second test checks relative-path building when a folder name
 * holds a space. Both run in the "Program" xUnit collection, so they never run in parallel with
 * the other test classes that share the application singletons.
 */
using System.IO;
using SourceBuilderTool.BaseClasses;
using Xunit;

namespace SourceBuilderTool.Tests {
    [Collection("Program")]
    public class NuGetTests {
        [Fact]
        public void PackagesAreRestoredInstalledAndReferencedFromTheProjects() {
            string root = Host.NewSuite().RootFolder;
            ApplicationWorkflow.Instance.LoadAllProjects();
            // Deleting the log first means the text read later holds only this run's output.
            File.Delete("nugetLog.txt");
            Assert.True(NuGetHelper.RestorePackages(Path.Combine(root, "packages"), root));

            // The hint path climbs two levels from Sources/<project> to the suite root and then
            // goes into packages.
            Assert.Contains(@"<HintPath>../../packages/Mono.Cecil.0.11.3/lib/net40/Mono.Cecil.dll</HintPath>", File.ReadAllText(Path.Combine(root, "Sources", "DevExpress.Data", "DevExpress.Data.csproj")));
            Assert.True(File.Exists(Path.Combine(root, "packages", "Mono.Cecil.0.11.3", "lib", "net40", "Mono.Cecil.dll")));
            Assert.True(File.Exists(Path.Combine(root, "Sources", "DevExpress.Data", "packages", "Mono.Cecil.0.11.3", "lib", "net40", "Mono.Cecil.dll")));
            Assert.True(File.Exists(Path.Combine(root, "Bin", "Framework", "Mono.Cecil.dll")));
            string log = File.ReadAllText("nugetLog.txt");
            // The restoration section must come before the install section, and the package must
            // be named after the install header.
            Assert.True(log.IndexOf("=== NuGet Packages restoration log ===") < log.IndexOf("=== NuGet Packages install log ==="));
            Assert.Contains("Mono.Cecil.0.11.3", log.Substring(log.IndexOf("=== NuGet Packages install log ===")));
        }

        [Fact]
        public void ARelativePathKeepsASpaceInAFolderName() {
            // The path climbs from /suite root/Sources/Project two levels to /suite root and keeps
            // "suite root" unsplit.
            Assert.Equal("../../packages/A.1.0/lib/A.dll", PathHelper.GetRelativePath("/suite root/packages/A.1.0/lib/A.dll", "/suite root/Sources/Project"));
        }
    }
}
