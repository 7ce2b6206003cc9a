/*
 * Holds the process-wide build options in one lazily created instance and fills them from the
 * command line. InitializeParameters first resets every flag to its interactive default, taking
 * the last entry of SystemSettings' installed-version list as the version to build. Only then does
 * it apply the arguments, in the order given, so a later switch overrides an earlier one. Other
 * code reads the result through Instance: Logger checks CommandPromptMode before touching the
 * form, and the key manager reads DXVersionToBuild.
 */
using SourceBuilderTool.BaseClasses;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace SourceBuilderTool {
    public class ApplicationSettings {
        private List<string> _buildIgnoreProjects;
        /// <summary>
        /// Backing field for Instance; it is created on the first read of Instance, not when the
        /// type loads.
        /// </summary>
        static ApplicationSettings instance;


        public ApplicationSettings() {
            // Release stays the configuration unless a /c: argument or a /w: argument containing
            // Release sets it.
            BuildConfiguration = "Release";
        }
        public static ApplicationSettings Instance {
            get {
                if (instance == null)
                    instance = new ApplicationSettings();
                return instance;
            }
        }
        public bool CommandPromptMode { get; set; }
        public bool ApplyPatchInternalVisible { get; set; }
        public bool BuildMSBuildProjectFile {
            get; set;
        }
        public bool BuildProjects { get; set; }
        public bool AdminMode { get; set; }
        public bool RegisterToolbox { get; set; }
        public int WorkerProcessCount { get; set; }
        public String BuildConfiguration { get; set; }
        public Dxperience DXVersionToBuild { get; set; }
        public String KeyTokenPath { get; set; }
        public String PublicKey { get; set; }
        public String PublicKeyToken { get; set; }
        /// <summary>
        /// Never returns null, because a missing list is replaced by an empty one on the next read,
        /// even after a setter call with null. This lets the /buildIgnore: handling call AddRange
        /// directly.
        /// </summary>
        public List<string> BuildIgnoreProjects {
            get {
                if (_buildIgnoreProjects == null) {
                    _buildIgnoreProjects = new List<string>();
                }
                return _buildIgnoreProjects;
            }
            set {
                _buildIgnoreProjects = value;
            }
        }

        internal static void InitializeParameters(string[] inputParams) {
            Instance.AdminMode = false;
            if (SystemSettings.Instance.DXVersionsInstalled.Count == 0) {
                MessageBox.Show("No versions installed");
                Instance.DXVersionToBuild = null;
            }
            else {
                // The last installed entry is the default. Its position follows the order
                // FillDXVersionsTable adds versions: DXperience subkeys first, then Components
                // subkeys.
                Instance.DXVersionToBuild = SystemSettings.Instance.DXVersionsInstalled[SystemSettings.Instance.DXVersionsInstalled.Count - 1];
            }
            Instance.BuildProjects = true;
            Instance.RegisterToolbox = true;
            Instance.ApplyPatchInternalVisible = true;
            Instance.BuildMSBuildProjectFile = false;
            Instance.CommandPromptMode = false;
            Instance.WorkerProcessCount = 4;
            // Any argument at all switches to command prompt mode and turns off building and
            // patching. The /b, /p, /s or /a switches then turn these back on.
            if (inputParams.Length != 0) {
                // command prompt mode
                Instance.CommandPromptMode = true;
                Instance.BuildProjects = false;
                Instance.ApplyPatchInternalVisible = false;
                foreach (string param in inputParams) {
                    switch (param) {
                        case ("/b"):
                            Instance.BuildProjects = true;
                            Instance.ApplyPatchInternalVisible = true;
                            break;
                        case ("/t"):
                            Instance.RegisterToolbox = false;
                            break;
                        case ("/p"):
                            Instance.ApplyPatchInternalVisible = true;
                            break;
                        case ("/s"):
                            Instance.ApplyPatchInternalVisible = true;
                            Instance.BuildMSBuildProjectFile = true;
                            break;
                        // /a also builds, but it puts the tool back into interactive mode and
                        // undoes the CommandPromptMode set above.
                        case ("/a"):
                            Instance.AdminMode = true;
                            Instance.BuildProjects = true;
                            Instance.ApplyPatchInternalVisible = true;
                            Instance.CommandPromptMode = false;

                            break;
                    }
                    // The text after the first colon is split on semicolons, so "/buildIgnore:A;B"
                    // adds "A" and "B". Repeated switches append to the same list.
                    if (param.StartsWith("/buildIgnore:")) {
                        string projectsStr = param.Substring(param.IndexOf(":", StringComparison.CurrentCulture) + 1, param.Length - param.IndexOf(":", StringComparison.CurrentCulture) - 1);
                        Instance.BuildIgnoreProjects.AddRange(projectsStr.Split(';'));
                    }
                    // Matching is by substring, so "/v:21.2" matches every installed version whose
                    // name contains "21.2", and the last such one in the list wins. With no match,
                    // the default chosen above stays.
                    if (param.Contains("/v:")) {
                        string buildVersion = param.Substring(param.IndexOf(":", StringComparison.CurrentCulture) + 1, param.Length - param.IndexOf(":", StringComparison.CurrentCulture) - 1);
                        foreach (Dxperience installedVersion in SystemSettings.Instance.DXVersionsInstalled) {
                            if (installedVersion.Version.Contains(buildVersion)) {
                                Instance.DXVersionToBuild = installedVersion;
                            }
                        }
                    }
                    // The text after the colon is the configuration, for example "/c:Debug".
                    if (param.Contains("/c:")) {
                        Instance.BuildConfiguration = param.Substring(param.IndexOf(":", StringComparison.CurrentCulture) + 1, param.Length - param.IndexOf(":", StringComparison.CurrentCulture) - 1);
                    }
                    if (param.Contains("/w:")) {
                        // Only the single character after "/w:" is read, so "/w:8" gives 8. A
                        // non-digit there makes Convert throw FormatException.
                        Instance.WorkerProcessCount = Convert.ToInt32(param.Substring(3, 1), CultureInfo.InvariantCulture);
                        // Release anywhere in the same argument, as in "/w:4Release", also forces
                        // the Release configuration.
                        if (param.Contains("Release")) {
                            Instance.BuildConfiguration = "Release";
                        }
                    }

                }
            }
        }
    }
}
