/*
 * Builds tiny real projects with the MSBuild path that Host sets and a key made by sn. The tests
 * check BuildProject's success, error and no-GAC results, GAC registration and removal, and the
 * order and filtering of the generated build.proj.
 */
using System.IO;
using SourceBuilderTool.BaseClasses;
using SourceBuilderTool.Builder;
using Xunit;

namespace SourceBuilderTool.Tests {
    [Collection("Program")]
    public class BuilderTests {
        /// <summary>
        /// Writes a signed library project into a fresh temporary folder. The returned Project
        /// mirrors the csproj because BuildProject derives the assembly path from it: the folder,
        /// then bin\, then the name plus ".dll".
        /// </summary>
        static Project NewProject(string name, string code) {
            string folder = Host.NewFolder(), output;
            File.WriteAllText(Path.Combine(folder, name + ".cs"), code);
            File.WriteAllText(Path.Combine(folder, name + ".csproj"), string.Format(@"<Project ToolsVersion=""4.0"" xmlns=""http://schemas.microsoft.com/developer/msbuild/2003"">
  <PropertyGroup>
    <OutputType>Library</OutputType>
    <AssemblyName>{0}</AssemblyName>
    <OutputPath>bin\</OutputPath>
    <SignAssembly>true</SignAssembly>
    <AssemblyOriginatorKeyFile>key.snk</AssemblyOriginatorKeyFile>
  </PropertyGroup>
  <ItemGroup>
    <Compile Include=""{0}.cs"" />
  </ItemGroup>
  <Import Project=""$(MSBuildToolsPath)\Microsoft.CSharp.targets"" />
</Project>", name));
            // sn -k makes key.snk at the path the csproj names; signing fails without it.
            Assert.Equal(0, ProjectsBuilder.RunTool(SystemSettings.Instance.BuildSettings.SNPath, "-k " + Path.Combine(folder, "key.snk"), out output));
            return new Project() { AssemblyName = name, OutputPath = @"bin\", ProjectOutputType = "Library", FullPath = Path.Combine(folder, name + ".csproj") };
        }

        [Fact]
        public void ABuiltProjectIsRegisteredInTheGac() {
            Project project = NewProject("SourceBuilderTool.Tests.Tiny", "public class Tiny { }");
            TextItem result = ProjectsBuilder.BuildProject(project);
            Assert.Equal(TextItemStatus.Success, result.Status);
            Assert.True(File.Exists(project.AssemblyFullPathAfterBuild));
            // The finally uninstalls the assembly by name even when an assertion fails, so later
            // runs start with it absent.
            try {
                Assert.True(ProjectsBuilder.RegisterInGAC(project.AssemblyFullPathAfterBuild));
                Assert.True(GacUtil.IsAssemblyInGAC(project.AssemblyName));
            }
            finally {
                string output;
                ProjectsBuilder.RunTool(SystemSettings.Instance.BuildSettings.GacUtilPath, "/u " + project.AssemblyName, out output);
            }
            Assert.False(GacUtil.IsAssemblyInGAC(project.AssemblyName));
        }

        [Fact]
        public void AProjectOnTheNoGacListIsBuiltWithNothingToRegister() {
            // The test treats this name as one on the do-not-register list. The build succeeds,
            // but AssemblyFullPathAfterBuild stays null.
            Project project = NewProject("DevExpress.ExpressApp.ModelEditor.Tiny", "public class Tiny { }");
            Assert.Equal(TextItemStatus.Success, ProjectsBuilder.BuildProject(project).Status);
            Assert.Null(project.AssemblyFullPathAfterBuild);
        }

        [Fact]
        public void ABrokenProjectGivesAnErrorNamingItWithMSBuildsOutputBelow() {
            Project project = NewProject("Broken", "public class Broken {");
            TextItem result = ProjectsBuilder.BuildProject(project);
            Assert.Equal(TextItemStatus.Error, result.Status);
            // Splitting on '\n' also works with "\r\n" line ends: lines[0] then ends in '\r', and
            // Contains still finds the name.
            string[] lines = result.Text.Split('\n');
            Assert.Contains("Broken", lines[0]);
            Assert.Contains(lines, line => line.Contains("error CS"));
            Assert.Null(project.AssemblyFullPathAfterBuild);
        }

        [Fact]
        public void TheProjectFileBuildsWhatCanBeCompiledInDependencyOrder() {
            // Set explicitly because an earlier test may have left another configuration in the
            // singleton.
            ApplicationSettings.Instance.BuildConfiguration = "Release";
            Project a = new Project() { AssemblyName = "A", FullPath = "/src/A/A.csproj" };
            Project b = new Project() { AssemblyName = "B", FullPath = "/src/B/B.csproj" };
            // A project with missing references is expected to be left out of the file.
            Project missing = new Project() { AssemblyName = "M", FullPath = "/src/M/M.csproj", IsSomeReferencesMissing = true };
            // a references b. The input already puts a project before what it references, which is
            // the order the generator expects. Reading it from the end gives b, then M (skipped),
            // then a, so B.csproj comes before A.csproj.
            a.DXProjectReferences.Add(b);
            MSBuildProjGenerator.ProcessProjects(new[] { a, missing, b });
            // ProcessProjects saves build.proj to the working directory, so the test reads it from
            // there.
            string file = File.ReadAllText("build.proj");
            Assert.DoesNotContain("M.csproj", file);
            Assert.True(file.IndexOf("B.csproj") < file.IndexOf("A.csproj"));
            Assert.Contains("Properties=\"Configuration=Release\"", file);
        }
    }
}
