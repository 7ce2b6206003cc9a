/*
 * Builds the main window in its constructor: the version box is bound to the installed versions
 * and writes each pick to ApplicationSettings.DXVersionToBuild, and every option check box is
 * two-way bound to a settings property of the same name. The Build button turns the editors off
 * and hands control to ApplicationWorkflow.StartBuildingProcess. Other code drives the progress
 * bar through SetMaxProgressValue and SetProgressValue, and turns the editors back on with
 * EnableEditors.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SourceBuilderTool {
    /// <summary>
    /// The main window: the version to build, the Build button, the progress bar and the log. The
    /// build options show in admin mode (/a) only.
    /// </summary>
    public class MainForm : Form {
        /// <summary>
        /// Set only on the first read of Instance; a form built directly with new is not stored
        /// here.
        /// </summary>
        static MainForm instance;

        readonly ComboBox versionsComboBox = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        readonly Button buildButton = new Button() { Text = "Build", AutoSize = true };
        readonly FlowLayoutPanel optionsPanel = new FlowLayoutPanel() { Dock = DockStyle.Top, AutoSize = true };
        readonly ProgressBar progressBar = new ProgressBar() { Dock = DockStyle.Top };
        readonly ListBox logListBox = new ListBox() { Dock = DockStyle.Fill, HorizontalScrollbar = true };

        public static MainForm Instance {
            get {
                if (instance == null)
                    instance = new MainForm();
                return instance;
            }
        }

        public MainForm() {
            Text = "Source Builder Tool";
            ClientSize = new Size(800, 500);
            var toolPanel = new FlowLayoutPanel() { Dock = DockStyle.Top, AutoSize = true };
            toolPanel.Controls.Add(versionsComboBox);
            toolPanel.Controls.Add(buildButton);
            AddOption("Build projects", "BuildProjects");
            AddOption("Apply InternalsVisibleTo patch", "ApplyPatchInternalVisible");
            AddOption("Register toolbox", "RegisterToolbox");
            AddOption("Create MSBuild project file", "BuildMSBuildProjectFile");
            optionsPanel.Visible = ApplicationSettings.Instance.AdminMode;
            // Docking lays out the last added control first, so the tool panel sits at the very
            // top, then the options, then the progress bar, and the list fills what is left.
            Controls.Add(logListBox);
            Controls.Add(progressBar);
            Controls.Add(optionsPanel);
            Controls.Add(toolPanel);

            versionsComboBox.DisplayMember = "Version";
            versionsComboBox.ValueMember = "Value";
            versionsComboBox.DataSource = SystemSettings.Instance.DXVersionsInstalled;
            // The as cast writes null to the setting when the selected value is not a Dxperience.
            versionsComboBox.SelectedValueChanged += (s, e) => ApplicationSettings.Instance.DXVersionToBuild = versionsComboBox.SelectedValue as Dxperience;
            logListBox.DisplayMember = "Text";
            // Each TextItem the Logger adds shows as its Text.
            logListBox.DataSource = Logger.Instance.Text;
            // The handler never turns the editors back on; they stay off until something calls
            // EnableEditors.
            buildButton.Click += (s, e) => {
                SetEditorsEnabled(false);
                ApplicationWorkflow.Instance.StartBuildingProcess();
            };
        }

        protected override void OnLoad(System.EventArgs e) {
            base.OnLoad(e);
            if (ApplicationSettings.Instance.DXVersionToBuild != null)
                versionsComboBox.SelectedValue = ApplicationSettings.Instance.DXVersionToBuild;
        }

        void AddOption(string text, string settingName) {
            var checkBox = new CheckBox() { Text = text, AutoSize = true };
            // With OnPropertyChanged, each click writes the named ApplicationSettings property at
            // once. settingName must be a property of ApplicationSettings.
            checkBox.DataBindings.Add("Checked", ApplicationSettings.Instance, settingName, false, DataSourceUpdateMode.OnPropertyChanged);
            optionsPanel.Controls.Add(checkBox);
        }

        void SetEditorsEnabled(bool enabled) {
            versionsComboBox.Enabled = enabled;
            buildButton.Enabled = enabled;
            optionsPanel.Enabled = enabled;
        }

        public void EnableEditors() {
            SetEditorsEnabled(true);
        }

        /// <summary>
        /// ProgressBar throws ArgumentOutOfRangeException when the value lies outside Minimum to
        /// Maximum, so set the maximum first.
        /// </summary>
        public void SetProgressValue(int value) {
            progressBar.Value = value;
        }

        public void SetMaxProgressValue(int value) {
            progressBar.Maximum = value;
        }
    }
}
