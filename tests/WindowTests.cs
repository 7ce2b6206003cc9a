/*
 * Drives the main window and the build workflow through real WinForms controls. It checks that the
 * log list mirrors the logger and that the suite combo box selects the current suite. It checks
 * that clicking Build disables the editors until EnableEditors runs, and that closing the
 * strong-key dialog without a choice leaves no build in progress. In admin mode it checks that
 * option check boxes appear and write back to the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SourceBuilderTool.Tests {
    [Collection("Program")]
    public class WindowTests {
        static IEnumerable<Control> AllControls(Control parent) {
            // Flattens the control tree depth-first, each parent before its children.
            return parent.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(AllControls(x)));
        }

        static T Find<T>(Form form) where T : Control {
            // First throws when no control of type T exists, which fails the test.
            return AllControls(form).OfType<T>().First();
        }

        [Fact]
        public void TheWindowShowsTheLogAndTheVersionAndItsBuildButtonStartsTheBuild() {
            Dxperience suite = Host.NewSuite();
            // Outside admin mode, no check box may be visible.
            ApplicationSettings.Instance.AdminMode = false;
            // The entry is logged before the form exists, so the list box must pick up earlier
            // entries.
            Logger.Instance.AddText("Machine check finding", TextItemStatus.Warning);
            using (var form = new MainForm()) {
                form.Show();
                ListBox log = Find<ListBox>(form);
                Assert.Equal(Logger.Instance.Text.Count, log.Items.Count);
                // Only the end is compared, so any prefix added to the item text does not matter.
                Assert.EndsWith("Machine check finding", log.GetItemText(log.Items[log.Items.Count - 1]));
                Assert.Same(suite, Find<ComboBox>(form).SelectedValue);
                Assert.DoesNotContain(AllControls(form).OfType<CheckBox>(), x => x.Visible);

                ApplicationWorkflow.Instance.IsBuildPossible = false;
                Button build = AllControls(form).OfType<Button>().Single(x => x.Text == "Build");
                build.PerformClick();
                Assert.False(build.Enabled || Find<ComboBox>(form).Enabled);
                form.EnableEditors();
                Assert.True(build.Enabled && Find<ComboBox>(form).Enabled);
            }
        }

        [Fact]
        public void ClosingTheKeyDialogWithoutAChoiceEndsTheBuildBeforeItStarts() {
            Host.NewSuite();
            var settings = ApplicationSettings.Instance;
            settings.CommandPromptMode = false;
            settings.KeyTokenPath = null;
            ApplicationWorkflow.Instance.IsBuildPossible = true;
            int logged = Logger.Instance.Text.Count;
            // Application.Idle fires inside the modal dialog's message loop, so this handler
            // closes the dialog without a selection. ToArray copies the list because closing a
            // form changes OpenForms during enumeration.
            EventHandler close = (s, e) => {
                foreach (var dialog in Application.OpenForms.OfType<StrongKeySelectionForm>().ToArray())
                    dialog.Close();
            };
            Application.Idle += close;
            try {
                ApplicationWorkflow.Instance.StartBuildingProcess();
            }
            finally {
                // Unsubscribing in finally keeps the handler from closing dialogs in later tests.
                Application.Idle -= close;
            }
            Assert.False(ApplicationWorkflow.Instance.BuildInProgress);
            // Skip(logged) limits the check to entries written during this call.
            Assert.DoesNotContain(Logger.Instance.Text.Skip(logged), x => x.Text.Contains("Start building"));
        }

        [Fact]
        public void AdminModeShowsTheOptionsBoundToTheSettings() {
            ApplicationSettings.Instance.AdminMode = true;
            ApplicationSettings.Instance.BuildProjects = true;
            using (var form = new MainForm()) {
                form.Show();
                CheckBox buildProjects = AllControls(form).OfType<CheckBox>().Single(x => x.Text == "Build projects");
                Assert.True(buildProjects.Visible && buildProjects.Checked);
                buildProjects.Checked = false;
                Assert.False(ApplicationSettings.Instance.BuildProjects);
            }
            // AdminMode lives on the shared settings singleton, so it is put back for the other
            // tests.
            ApplicationSettings.Instance.AdminMode = false;
        }
    }
}
