using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using SourceBuilderTool.BaseClasses;
using SourceBuilderTool.Builder;


namespace SourceBuilderTool {
    public class ApplicationWorkflow {
        /// <summary>
        /// Created lazily on the first read of Instance.
        /// </summary>
        static ApplicationWorkflow instance;

        SystemSettings systemSettings { get { return SystemSettings.Instance; } }
        ApplicationSettings applicationSettings { get { return ApplicationSettings.Instance; } }

        /// <summary>
        /// Stays MinValue until a build starts. The running time logged at the end is measured from
        /// here.
        /// </summary>
        DateTime start = DateTime.MinValue;

        /// <summary>
        /// Records every file copied in by RestoreEntityFrameworkAssemblies. FinalizingApplication
        /// deletes them.
        /// </summary>
        List<string> AssembliesToRemoveAfterCompilation = new List<string>();

        public bool BuildInProgress { get; set; }
        public bool IsBuildPossible { get; set; }
        public IList<Project> LoadedProjects { get; set; }

        public ApplicationWorkflow() { }

        //singleton implementation
        public static ApplicationWorkflow Instance {
            get {
                if (instance == null)
                    instance = new ApplicationWorkflow();
                return instance;
            }
        }

        #region methods
        /// <summary>
        /// Execute workflow
        /// </summary>
        public void Run() {
            // System checks run before any UI or build step.
            MachineConfigCheck.CheckSystemErrorInfo(systemSettings);

            // In GUI mode the form drives the build. In command-prompt mode the build starts at
            // once.
            if (!applicationSettings.CommandPromptMode)
                MainForm.Instance.ShowDialog();
            else {
                StartBuildingProcess();
            }
        }

        /// <summary>
        /// Invokes build of the DX projects
        /// </summary>
        public void StartBuildingProcess() {
            // Order matters. The key comes first, because ApplyPatch writes PublicKeyToken.
            // Projects are loaded before patching and building. The GAC and Bin are emptied before
            // any worker starts. A step that clears BuildInProgress ends the run before anything
            // is patched, removed or built.
            if (IsBuildPossible) {
                BuildInProgress = true;
                start = DateTime.Now;
                PrepareStrongKeyNameFile();
                // No key: the editors are already back, so nothing more is done.
                if (!BuildInProgress)
                    return;
                Logger.Instance.AddText(string.Format("Start building. Version={0}, Configuration={1}", applicationSettings.DXVersionToBuild.Version, applicationSettings.BuildConfiguration), TextItemStatus.Info);
                RemoveDesignTimeExtensions();
                LoadAllProjects();
                // Cross references: no project is built, and the logs, the editors and the exit
                // code come from FinalizingApplication.
                if (!BuildInProgress) {
                    FinalizingApplication(LoadedProjects);
                    return;
                }

                if (applicationSettings.ApplyPatchInternalVisible) {
                    ApplyPatch();
                }
                // Written before the build, because in command-prompt mode FinalizingApplication
                // ends the process.
                if (applicationSettings.BuildMSBuildProjectFile)
                    MSBuildProjGenerator.ProcessProjects(LoadedProjects);

                if (applicationSettings.BuildProjects) {
                    #region dx_2016_1_update
                    if (applicationSettings.RegisterToolbox) {
                        DeleteToolboxItems();
                    }
                    #endregion
                    ClearGac();
                    string binDir = Path.Combine(applicationSettings.DXVersionToBuild.RootFolder, "Bin");
                    string binFrameworkDir = Path.Combine(binDir, "Framework");
                    // Files that cannot be deleted end up in LockedFiles. They are only logged and
                    // the build still proceeds.
                    FileOperations.DeleteAllAssembliesInTheFolder(binDir);

                    if (FileOperations.LockedFiles.Count > 0) {
                        Logger.Instance.AddText("Locked files found. It is recommended to reboot the machine and try building sources again", TextItemStatus.Error);
                    }
                    // Reset before the workers start. The command-prompt exit code is computed
                    // from this count.
                    Logger.Instance.SuccessfullyBuildProjectCount = 0;
                    var backgroundBuilder = new BackgroundBuilder();

                    #region dx_2017_1_update

                    // Packages are restored before any project builds.
                    BaseClasses.NuGetHelper.RestorePackages(Path.Combine(applicationSettings.DXVersionToBuild.RootFolder, "packages"), applicationSettings.DXVersionToBuild.RootFolder);

                    #endregion
                    // Placed after the Bin cleanup. The copied files are tracked in
                    // AssembliesToRemoveAfterCompilation.
                    RestoreEntityFrameworkAssemblies();

                    // Returns as soon as the first workers are started. FinalizingApplication is
                    // then called from the workers' completion handler.
                    backgroundBuilder.BuildProjects(LoadedProjects);
                }
                else {
                    // Nothing to build, so finalize at once with no list of unbuilt projects.
                    FinalizingApplication(null);
                }
            }
        }
        /// <summary>
        /// Generates strong key name file if it does not exist, updates AssmeblyVersionCustom.cs files to be signed
        /// </summary>
        public void PrepareStrongKeyNameFile() {
            // Without the sn tool no key is prepared, and PublicKeyToken keeps its previous value.
            if (File.Exists(systemSettings.BuildSettings.SNPath)) {
                // A failed key copy, or a key dialog closed without a choice, clears the in-progress
                // flag and re-enables the editors, and StartBuildingProcess stops.
                if (!PreparePublicKey()) {
                    BuildInProgress = false;
                    MainForm.Instance.EnableEditors();
                }
            }
            else
                Logger.Instance.AddText("Sn tool is not found, public key part", TextItemStatus.Error);

        }

        /// <summary>
        /// Runs the uninstall on a worker thread but waits for it. Pumping messages keeps the form
        /// responsive while it waits.
        /// </summary>
        void RemoveDesignTimeExtensions() {
            var worker = new BackgroundWorker();
            worker.DoWork += Worker_DoWork;
            Logger.Instance.AddText("Removing design time extensions", TextItemStatus.Info);
            worker.RunWorkerAsync();
            while (worker.IsBusy) {
                Application.DoEvents();
            }
            Logger.Instance.AddText("Done removing design time extensions", TextItemStatus.Info);
        }

        void Worker_DoWork(object sender, DoWorkEventArgs e) {
            DesignExtensionsManager.UninstallWinExtensions(applicationSettings.DXVersionToBuild.RootFolder, applicationSettings.DXVersionToBuild.Version);
            DesignExtensionsManager.UninstallXafExtensions(systemSettings.ProgramFilesFolder, applicationSettings.DXVersionToBuild.RootFolder, applicationSettings.DXVersionToBuild.Version);
        }

        /// <summary>
        /// Copies every file from Web.DemoData\bin into Bin\Framework, overwriting existing ones. A
        /// missing source folder is only logged.
        /// </summary>
        void RestoreEntityFrameworkAssemblies() {
            string entityFolder = @"Sources\Web.DemoData\bin";
            string sourceFolder = Path.Combine(applicationSettings.DXVersionToBuild.RootFolder, entityFolder);
            string targetFolder = Path.Combine(applicationSettings.DXVersionToBuild.RootFolder, "Bin", "Framework");
            if (Directory.Exists(sourceFolder)) {
                foreach (var file in Directory.GetFiles(sourceFolder)) {
                    var destinationFile = Path.Combine(targetFolder, Path.GetFileName(file));
                    File.Copy(file, destinationFile, true);
                    if (File.Exists(destinationFile)) {
                        AssembliesToRemoveAfterCompilation.Add(destinationFile);
                    }
                }
                Logger.Instance.AddText("EntityFramework assemblies restored", TextItemStatus.Info);
            }
            else {
                Logger.Instance.AddText("EntityFramework assemblies were not restored. The " + sourceFolder + " directory does not exist", TextItemStatus.Error);
            }
        }
        #region -Patching 'PublicKey=0024' and  'PublicKeyToken=b88d1754d700e49a'


        /// <summary>
        /// Appliying PublicKeyToken string 'b88d1754d700e49a' to all project references and in all files specified by AssemblyInfoPath setting
        /// </summary>
        void ApplyPatch() {
            // For each project, the project file gets pdbonly debug info. Then every
            // AssemblyVersion.cs and AssemblyInfo.cs below its folder, at any depth, is patched
            // with the key name.
            FixDevExpressBuildtargetsIssue();
            foreach (var p in LoadedProjects) {
                ProjectFileUpdater.ApplyDebugInfoPatch(p.FullPath);
                // The folder that holds the project file.
                string projectDirectory = Directory.GetParent(p.FullPath).ToString();
                string[] assemblyInfoFiles = Directory.GetFiles(projectDirectory, "AssemblyVersion.cs", SearchOption.AllDirectories);
                foreach (var file in assemblyInfoFiles)
                    ProjectFileUpdater.ApplyPatchInternalVisibleToFiles(file, applicationSettings.PublicKeyToken);
                assemblyInfoFiles = Directory.GetFiles(projectDirectory, "AssemblyInfo.cs", SearchOption.AllDirectories);
                foreach (var file in assemblyInfoFiles)
                    ProjectFileUpdater.ApplyPatchInternalVisibleToFiles(file, applicationSettings.PublicKeyToken);
            }
        }

        void FixDevExpressBuildtargetsIssue() {
            Directory.GetDirectoryRoot(applicationSettings.DXVersionToBuild.RootFolder);
            // SourceFolder is concatenated without a separator, so it must end with a backslash.
            var sdkFile = applicationSettings.DXVersionToBuild.SourceFolder + "SDK\\DevExpress.Build.targets";
            if (File.Exists(sdkFile)) {
                // Two levels above RootFolder's own path. For C:\X\Y\Root\ (with a trailing
                // backslash) this gives C:\X\Y. Without the trailing backslash it gives one level
                // higher.
                var workingFolder = Directory.GetParent(applicationSettings.DXVersionToBuild.RootFolder).Parent.FullName;
                Directory.CreateDirectory(workingFolder + "\\Bin\\WinRT\\");
                File.Copy(sdkFile, workingFolder + "\\Bin\\WinRT\\DevExpress.Build.targets", true);
            }
        }

        #endregion


        #region -GAC cleaning-

        /// <summary>
        /// Clear DevExpress dynamic libraries from GAC
        /// </summary>
        public void ClearGac() {
            string[] directories;

            // Matches folders at any depth whose names start with the suite prefix and contain the
            // version. Both GAC roots are cleared, and entries listed by Exclusions are kept.
            directories = Directory.GetDirectories(systemSettings.GacFullPath, "DevExpress*" + applicationSettings.DXVersionToBuild.Version + "*", SearchOption.AllDirectories);

            if (directories.Length > 0) {
                foreach (string directory in directories)
                    if (!Exclusions.IsAssemblyNotToDeleteFromGac(directory))
                        FileOperations.DeleteFolder(directory);
            }
            directories = Directory.GetDirectories(systemSettings.Gac4FullPath, "DevExpress*" + applicationSettings.DXVersionToBuild.Version + "*", SearchOption.AllDirectories);

            if (directories.Length > 0) {
                foreach (string directory in directories) {
                    if (!Exclusions.IsAssemblyNotToDeleteFromGac(directory))
                        FileOperations.DeleteFolder(directory);
                }
            }
        }
        #endregion


        /// <summary>
        /// Handle events after the build process 
        /// </summary>
        public void FinalizingApplication(IList<Project> projects) {
            // Order: post-build batch files, then toolbox registration, then removal of the
            // restored files, then logs, then process exit in command-prompt mode.
            BuildWinRTviaBatFile();
            // Started without waiting, and its output is not logged.
            BuildUWPviaBatFile();
            #region dx_2016_1_update
            if (applicationSettings.RegisterToolbox)
                UpdateToolboxItems();
            #endregion
            foreach (var file in AssembliesToRemoveAfterCompilation)
                File.Delete(file);
            if (!applicationSettings.CommandPromptMode)
                MainForm.Instance.EnableEditors();

            // Holds what the builder never removed, or every loaded project when cross references
            // stopped the run, that is the projects that were never built. It is null when building
            // was skipped.
            if (projects != null) {
                foreach (Project p in projects) {
                    Logger.Instance.AddText(String.Format("Project was not build: {0}", p.AssemblyName), TextItemStatus.Warning);
                }
            }

            // Forces the bar to full even when some projects were skipped.
            Logger.Instance.ProgressValue = Logger.Instance.MaxProgressValue;
            BuildInProgress = false;

            Logger.Instance.AddText("Build is finished. Running time: " + (DateTime.Now - start).ToString(), TextItemStatus.Info);
            Logger.SaveToFile("build.log");
            Logger.SaveErrorsToFile("build_errors.log");
            Logger.Instance.AddText("Build log was saved to build.log file", TextItemStatus.Info);

            if (applicationSettings.CommandPromptMode) {
                Logger.Instance.AddText(string.Format("MaxProgressValue = {0}, SuccessfullyBuildProjectCount = {1}", Logger.Instance.MaxProgressValue, Logger.Instance.SuccessfullyBuildProjectCount), TextItemStatus.Error);
                // The exit code is the number of projects not built successfully. For example, 120
                // loaded and 117 succeeded gives 3, and 0 means all succeeded. Nothing after this
                // runs.
                System.Environment.Exit(Logger.Instance.MaxProgressValue - Logger.Instance.SuccessfullyBuildProjectCount);
            }
        }

        void BuildUWPviaBatFile() {
            var buildUWPFile = Path.Combine(ApplicationSettings.Instance.DXVersionToBuild.SourceFolder, "BuildUWP", "buildUWP.bat");
            if (File.Exists(buildUWPFile)) {
                System.Diagnostics.Process.Start(buildUWPFile);
            }
        }
        void BuildWinRTviaBatFile() {
            var buildFile = ApplicationSettings.Instance.DXVersionToBuild.SourceFolder + "\\buildWinRT.bat";
            if (File.Exists(buildFile)) {
                // Blocks until the batch file finishes. Its whole console output goes to the log.
                var buildreport = CommandPromptOperationHelper.ExecuteCommand("buildWinRT.bat", ApplicationSettings.Instance.DXVersionToBuild.SourceFolder);
                Logger.Instance.AddText(buildreport, TextItemStatus.Info);
            }
        }

        /// <summary>
        /// Searches for the *.csproj file in the folders, find references in the files, and initializes settings
        /// </summary>
        public void LoadAllProjects() {
            Logger.Instance.AddText("Loading projects. Please wait...", TextItemStatus.Info);

            // Replaces any earlier list, so each build starts from a fresh scan.
            LoadedProjects = new List<Project>();

            ProjectsLoader.LoadProjects(LoadedProjects);

            ProjectsLoader.RemoveAssemblies(LoadedProjects);

            ProjectsLoader.FixDesignerProjectVS10References(LoadedProjects);

            ProjectsLoader.FixParticularProjects(LoadedProjects);

            Logger.Instance.AddText(string.Format("Loaded Projects Count: {0}", LoadedProjects.Count), TextItemStatus.Info);

            ProjectListManager.InitializeProjectReferences(LoadedProjects);

            // SortItems returns a new list, so categorizing, cross-reference detection and the
            // builder all use the sorted order.
            LoadedProjects = ProjectListManager.SortItems(LoadedProjects);

            ProjectListManager.CategorizeProjects(LoadedProjects);

            ProjectsLoader.DetectCrossReferences(LoadedProjects);

        }
        /// <summary>
        /// Generate new or copy existing strong key
        /// </summary>
        /// <returns>true if operation was succesfull. false when operation was not performed successfully</returns>
        public bool PreparePublicKey() {
            // In command-prompt mode a missing key is always generated at random. In GUI mode the
            // user picks random or copy. A dialog closed without a choice prepares no key.
            if (!StrongKeyManagerClass.IsKeyExists()) {
                if (applicationSettings.CommandPromptMode) {
                    StrongKeyManagerClass.GenerateRandomKey(applicationSettings.DXVersionToBuild.SourceFolder, systemSettings.BuildSettings.SNPath);
                }
                else {
                    StrongKeySelectionForm form = new StrongKeySelectionForm();
                    form.ShowDialog();
                    if (form.Operation == "random")
                        StrongKeyManagerClass.GenerateRandomKey(applicationSettings.DXVersionToBuild.SourceFolder, systemSettings.BuildSettings.SNPath);
                    else if (form.Operation == "copy") {
                        if (!StrongKeyManagerClass.CopyKey()) {
                            return false;
                        }
                    }
                    else
                        return false;
                }
            }
            else {
                // An existing key is always read from the fixed StrongKey.snk path under
                // SourceFolder.
                applicationSettings.KeyTokenPath = Path.Combine(ApplicationSettings.Instance.DXVersionToBuild.SourceFolder, "DevExpress.Key", "StrongKey.snk");
            }

            // The key and its token both come from the key file. ApplyPatch writes PublicKeyToken
            // into the assembly-info files.
            var publicKeys = StrongNameKeyHelper.GetPublicKeys(applicationSettings.KeyTokenPath);
            ApplicationSettings.Instance.PublicKey = publicKeys.PublicKey;
            ApplicationSettings.Instance.PublicKeyToken = publicKeys.PublicKeyToken;
            return true;
        }

        /// <summary>
        /// Parse input parameters passed to the application
        /// </summary>
        /// <param name="inputParams"></param>
        public static void ProcessInputParameter(string[] inputParams) {
            ApplicationSettings.InitializeParameters(inputParams);
        }
        #region dx_2016_1_update
        #region --- Toolbox

        void UpdateToolboxItems() {
            Logger.Instance.AddText("Creating Toolbox items...", TextItemStatus.Info);
            string command = "ToolboxCreator.exe /ini:ToolboxCreator.ini ";
            command = CommandPromptOperationHelper.ExecuteCommand(command, applicationSettings.DXVersionToBuild.RootFolder);
            FileOperations.SaveStringToFile(command, "build_ToolboxCreate.log");
            Logger.Instance.AddText("Toolbox items are created", TextItemStatus.Info);
            // Removes the copies that DeleteToolboxItems placed in RootFolder. A failure here only
            // produces a warning.
            try {
                System.IO.File.Delete(applicationSettings.DXVersionToBuild.RootFolder + "\\ToolboxCreator.exe");
                System.IO.File.Delete(applicationSettings.DXVersionToBuild.RootFolder + "\\ToolboxCreator.ini");
            }
            catch {
                Logger.Instance.AddText("The " + applicationSettings.DXVersionToBuild.RootFolder + "\\ToolboxCreator.exefile could not be deleted", TextItemStatus.Warning);
            }
        }

        void DeleteToolboxItems() {
            // Copies the creator from Tools into RootFolder, which must end with a backslash, then
            // runs it with /remove. UpdateToolboxItems reruns it without /remove after the build.
            System.IO.File.Copy(applicationSettings.DXVersionToBuild.RootFolder + "Tools\\ToolboxCreator.exe", applicationSettings.DXVersionToBuild.RootFolder + "ToolboxCreator.exe", true);
            System.IO.File.Copy(applicationSettings.DXVersionToBuild.RootFolder + "Tools\\ToolboxCreator.ini", applicationSettings.DXVersionToBuild.RootFolder + "ToolboxCreator.ini", true);
            Logger.Instance.AddText("Removing Toolbox items...", TextItemStatus.Info);
            string command = "ToolboxCreator.exe /ini:ToolboxCreator.ini /remove ";
            command = CommandPromptOperationHelper.ExecuteCommand(command, applicationSettings.DXVersionToBuild.RootFolder);
            FileOperations.SaveStringToFile(command, "build_ToolboxRemove.log");
            Logger.Instance.AddText("Toolbox items are removed", TextItemStatus.Info);
        }
        #endregion
        #endregion
        #endregion
    }
}
