/*
 * Finds the installed suite versions and the build tool locations when the single instance is
 * first created. The constructor first reads the Windows and Program Files folders. It then scans
 * the 32-bit view of HKLM under Software\DevExpress for versions whose source folder is present.
 * Only then does it build SystemToolsLocation, which resolves sn.exe, gacutil.exe and MSBuild.exe
 * and logs the paths. ApplicationSettings.InitializeParameters and MachineConfigCheck read
 * DXVersionsInstalled afterwards and treat an empty list as an error.
 */
using Microsoft.Build.Utilities;
using Microsoft.Win32;
using SourceBuilderTool.BaseClasses;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;

namespace SourceBuilderTool {
    public class SystemSettings {
        static SystemSettings instance;
        
        public static SystemSettings Instance {
            get {
                if(instance == null) instance = new SystemSettings();
                return instance;
            }
        }

        public SystemSettings() {
            // WinDir is set before the registry scan and tool lookup, since GacFullPath and
            // Gac4FullPath are built from it.
            WinDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            ProgramFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            
            GetDXVersionsInstalled();
            BuildSettings = new SystemToolsLocation(this);

        }

        public SystemToolsLocation BuildSettings { get; set; }
        public string WinDir { get; set; }
        public string ProgramFilesFolder { get; set; }
        public Collection<Dxperience> DXVersionsInstalled { get; set; }

        public string GacFullPath {
            // GAC folder for .NET Framework 2.0–3.5 assemblies; Gac4FullPath below is the .NET
            // Framework 4 GAC.
            get { return WinDir + @"\assembly\GAC_MSIL\"; }
        }
        public string Gac4FullPath {
            get { return WinDir + @"\Microsoft.NET\assembly\GAC_MSIL\"; }
        }


        

        private void GetDXVersionsInstalled() {
            DXVersionsInstalled = new Collection<Dxperience>();
            RegistryKey dxperience = null;
            RegistryKey devExpress = null;

            RegistryKey localMachine =
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            // A missing key only logs an error and leaves DXVersionsInstalled empty.
            devExpress = localMachine.OpenSubKey(@"Software\DevExpress\\", false);
            if (devExpress != null) {
                dxperience = devExpress.OpenSubKey("DXperience");
                if (dxperience != null)
                    FillDXVersionsTable(dxperience);

                // The Components key feeds the same list after the DXperience key. This order
                // decides which entry ApplicationSettings takes as the last, default version.
                dxperience = devExpress.OpenSubKey("Components");
                if (dxperience != null)
                FillDXVersionsTable(dxperience);
            }
            else {
                Logger.Instance.AddText("Error in registry. DevExpress key was not found", TextItemStatus.Error);
            }
        }

        private void FillDXVersionsTable(RegistryKey key) {
            var names = key.GetSubKeyNames();
            foreach (var name in names) {
                // Only subkeys whose names contain 21.2 are considered.
                if (name.Contains("21.2")) {
                    // Folder names are appended to RootDirectory with no separator, so the value
                    // is expected to end with a backslash.
                    var rootDirectory = key.OpenSubKey(name).GetValue("RootDirectory").ToString();
                    string newPath = "";
                    // Two layouts are accepted: Sources directly under the root, or Sources under
                    // Components. A DevExpress.Data folder must exist for the tree to count.
                    if (Directory.Exists(rootDirectory + @"Sources\DevExpress.Data\")) {
                        newPath = rootDirectory + @"Sources\";
                        // The first character of the name is skipped before parsing, so a name
                        // such as v21.2 gives 21.2, which passes the 12.1 threshold.
                        // InvariantCulture keeps the dot as the decimal separator.
                        var versionnumber = Convert.ToDouble(name.Substring(1), CultureInfo.InvariantCulture);
                        if (versionnumber > 12.1) {
                            DXVersionsInstalled.Add(new Dxperience
                            {
                                Version = name,
                                RootFolder = rootDirectory,
                                SourceFolder = newPath
                            });
                        }
                    }
                    else if (Directory.Exists(rootDirectory + @"\Components\Sources\DevExpress.Data\")) {
                        newPath = rootDirectory + @"Components\Sources\";
                        var versionnumber = Convert.ToDouble(name.Substring(1), CultureInfo.InvariantCulture);
                        if (versionnumber > 12.1) {
                            DXVersionsInstalled.Add(new Dxperience
                            {
                                Version = name,
                                RootFolder = rootDirectory,
                                SourceFolder = newPath
                            });
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Resolves tool paths once, preferring the .NET Framework 4.6.2 SDK location and falling back
    /// to values in the application settings.
    /// </summary>
    public class SystemToolsLocation {
        public SystemToolsLocation(SystemSettings systemSettings) {
            SNPath = ToolLocationHelper.GetPathToDotNetFrameworkSdkFile("sn.exe", TargetDotNetFrameworkVersion.Version462);
            // Logs the configured fallback sn path before deciding whether it is needed.
            Logger.Instance.AddText(Properties.Settings.Default.snPath, TextItemStatus.Info);
            if (!File.Exists(SNPath)) {
                SNPath = Properties.Settings.Default.snPath;
            }
            Logger.Instance.AddText(string.Format("sn.exe path: {0}", SNPath), TextItemStatus.Info);
            
            GacUtilPath = ToolLocationHelper.GetPathToDotNetFrameworkSdkFile("gacutil.exe", TargetDotNetFrameworkVersion.Version462);
            
            MsBuildPath = "";
            // MsBuildPath starts empty, so this test always passes and the ToolsFinder lookup is
            // tried first. The settings value is used only when that result does not exist either.
            if (!File.Exists(MsBuildPath)) {
                MsBuildPath = ToolsFinder.GetMSBuildPath();
            }
            if (!File.Exists(MsBuildPath)) {
                MsBuildPath = Properties.Settings.Default.MSBuildPath;
            }
            Logger.Instance.AddText(string.Format("MSBuild.exe path: {0}", MsBuildPath), TextItemStatus.Info);
            Publish = new System.EnterpriseServices.Internal.Publish();
        }

        public string SNPath { get; private set; }
        public string GacUtilPath { get; private set; }
        public string MsBuildPath { get; private set; }
        public System.EnterpriseServices.Internal.Publish Publish { get; private set; }
    }
}
