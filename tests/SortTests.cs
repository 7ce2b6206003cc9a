/*
 * Checks that project sorting puts a project ahead of the projects it references and otherwise
 * keeps the input order. It also checks that a reference cycle leaves the cyclic projects in input
 * order after the rest, and that cycle detection logs the cycle and turns off building.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SourceBuilderTool.Tests {
    [Collection("Program")]
    public class SortTests {
        static Project NewProject(string name) {
            return new Project() { AssemblyName = name };
        }

        static string[] Names(IEnumerable<Project> projects) {
            return projects.Select(x => x.AssemblyName).ToArray();
        }

        [Fact]
        public void AProjectStandsBeforeWhatItReferencesAndUnrelatedOnesKeepTheirOrder() {
            Project b = NewProject("B"), c = NewProject("C"), a = NewProject("A"), d = NewProject("D");
            a.DXProjectReferences.Add(b);
            // Input B, C, A, D: A references B, so A moves ahead of B; C was already ahead and
            // stays first; D keeps its last place.
            Assert.Equal(new[] { "C", "A", "B", "D" }, Names(ProjectListManager.SortItems(new[] { b, c, a, d })));
        }

        [Fact]
        public void ACycleEndsTheSortInInputOrderAndIsReported() {
            Project x = NewProject("X"), y = NewProject("Y"), z = NewProject("Z");
            x.DXProjectReferences.Add(y);
            y.DXProjectReferences.Add(x);
            IList<Project> sorted = ProjectListManager.SortItems(new[] { x, y, z });
            // Z has no references and comes first; the cyclic pair X and Y stays in its input
            // order.
            Assert.Equal(new[] { "Z", "X", "Y" }, Names(sorted));

            // The flag is set true first, so a false result can only come from
            // DetectCrossReferences.
            ApplicationWorkflow.Instance.IsBuildPossible = true;
            ProjectsLoader.DetectCrossReferences(sorted);
            Assert.False(ApplicationWorkflow.Instance.IsBuildPossible);
            Assert.Contains(Logger.Instance.Text, item => item.Text.EndsWith("A Cross Reference is found in references of:X"));
        }
    }
}
