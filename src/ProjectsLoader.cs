/*
 * Loads the project list for a build and prepares it. LoadProjects walks the configured source
 * folder for .csproj files and turns each file into a Project by reading the first matching XML
 * element for each property, reporting progress through Logger.Instance. Later steps work on the
 * same list in place: RemoveAssemblies drops excluded projects, and DetectCrossReferences walks
 * DXProjectReferences, which must already be filled, and clears the ApplicationWorkflow build
 * flags when it finds a cycle. The two Fix methods rewrite project and source files on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace SourceBuilderTool
{
    public static class ProjectsLoader
    {
        public static void LoadProjects(IList<Project> loadedProjects)
        {
            // Progress restarts at zero before the scan; ProcessDir then sets the maximum to the
            // file count.
            Logger.Instance.ProgressValue = 0;
            ProcessDir(loadedProjects, ApplicationSettings.Instance.DXVersionToBuild.SourceFolder);            
        }

        public static void ProcessDir(IList<Project> loadedProjects, string sourceDir)
        {
            if (Directory.Exists(sourceDir)) 
            {
                // Searches every subfolder and appends to whatever the list already holds.
                var files = Directory.GetFiles(sourceDir, "*.csproj", SearchOption.AllDirectories);
                Logger.Instance.MaxProgressValue = files.Length;
                foreach (var fileName in files)
                {
                    // The counter is raised before parsing, so after the last file it equals
                    // MaxProgressValue. An exception from ParseProject, such as malformed XML,
                    // stops the scan and leaves progress unreset.
                    Logger.Instance.ProgressValue = Logger.Instance.ProgressValue + 1;
                    ParseProject(fileName, loadedProjects);
                }
                Logger.Instance.ProgressValue = 0;
            }
            else 
            {
                // A missing folder is only logged, and the list is left as it was.
                Logger.Instance.AddText("Folder not found...", TextItemStatus.Error);
            }
        }

        private static void ParseProject(string fileName, IList<Project> loadedProjects)
        {
            var project = new Project();
            
            // Missing elements give empty strings, and where a tag occurs in several property
            // groups the first one in document order is used.
            var doc = new XmlDocument();
            doc.Load(fileName);
            project.AssemblyName = FindElement(doc, "AssemblyName");
            project.ProjectOutputType = FindElement(doc, "OutputType");
            project.OutputPath = FindElement(doc, "OutputPath");
            project.TargetFrameworkVersion = FindElement(doc, "TargetFrameworkVersion");
            // OutputPath must be set first, because an empty identifier is derived from it.
            project.TargetFrameworkIdentifier = GetIdentificator(FindElement(doc, "TargetFrameworkIdentifier"), project.OutputPath);
            // Only elements named exactly Reference are read, so ProjectReference entries are not
            // included.
            project.ProjectReferences = FindElements(doc, fileName, "Reference");
            project.FullPath = fileName;
            
            loadedProjects.Add(project);
        }

        public static void DetectCrossReferences(IList<Project> loadedProjects)
        {
            var messages = new List<string>();
            foreach (var project in loadedProjects)
            {
                // A fresh list for each project holds its full transitive set of references.
                var allChildReferences = new List<Project>();
                CollectAllRef(project, allChildReferences);
                // A project that can reach itself lies on a cycle. If A references B and B
                // references A, A's set is {B, A}, so A is reported, and B is reported the same
                // way.
                if (allChildReferences.Contains(project))
                    messages.Add("A Cross Reference is found in references of:" + project.AssemblyName);
            }
            if (messages.Count != 0)
            {
                foreach (var msg in messages)
                    Logger.Instance.AddText(msg, TextItemStatus.Error);
                // Any cycle blocks the build: both workflow flags are cleared once all messages
                // are logged.
                ApplicationWorkflow.Instance.IsBuildPossible = false;
                ApplicationWorkflow.Instance.BuildInProgress = false;
            }
        }

        /// <summary>
        /// Depth-first walk in which the result list also serves as the visited set. The Contains
        /// check before recursing keeps a cycle from looping forever, and each project is added
        /// once.
        /// </summary>
        static void CollectAllRef(Project mainProject, List<Project> allChildReferences)
        {
            foreach (var project in mainProject.DXProjectReferences)
            {
                if (!allChildReferences.Contains(project))
                {
                    allChildReferences.Add(project);
                    CollectAllRef(project, allChildReferences);
                }
            }
        }

        static string GetIdentificator(string targetFrameworkIdentifier, string outputPath)
        {
            // Only an empty identifier is derived from OutputPath, and Silverlight is checked
            // before WinRT; for example, an empty value with OutputPath ..\Bin\WinRT\ gives WinRT.
            // If neither word appears, the empty value is returned.
            if (string.IsNullOrEmpty(targetFrameworkIdentifier))
            {
                if (outputPath.Contains("Silverlight"))
                    return "Silverlight";
                if (outputPath.Contains("WinRT"))
                    return "WinRT";
            }
            return targetFrameworkIdentifier;
        }

        static string FindElement(XmlDocument doc, string key)
        {
            // GetElementsByTagName searches the whole document, so only the text of the first
            // match is returned.
            XmlNodeList list = doc.GetElementsByTagName(key);
            if (list.Count > 0)
                return list[0].InnerText;
            return String.Empty;
        }

        static List<string> FindElements(XmlDocument doc, string fileName, string key)
        {
            XmlNodeList list = doc.GetElementsByTagName(key);
            var projectReferences = new List<string>();
            if (list.Count > 0)
            {
                foreach (XmlElement element in list)
                {
                    // The first attribute of each element, as written in the file, is used as the
                    // reference name.
                    if (element.Attributes[0].Value != null)
                    {
                        projectReferences.Add(ClearFullReference(element.Attributes[0].Value));
                    }
                }
                return projectReferences;
            }
            return projectReferences;
        }

        static string ClearFullReference(string p)
        {
            // Only names that have a comma and also contain DevExpress are cut to the part before
            // the first comma, so DevExpress.Data, Culture=neutral becomes DevExpress.Data; other
            // full names, such as System ones, stay whole.
            if (p.Contains(","))
            {
                if (p.Contains("DevExpress"))
                    return p.Substring(0, p.IndexOf(","));
            }
            return p;
        }

        internal static void RemoveAssemblies(IList<Project> loadedProjects)
        {
            // Removes projects in place; a project goes if any Exclusions check or a settings
            // ignore entry matches it.
            for (int i = 0; i < loadedProjects.Count; i++)
            {
                if (Exclusions.IsAssemblyToRemoveFromBuildList(loadedProjects[i].AssemblyName) ||
                    Exclusions.IsUWPProject(loadedProjects[i]) ||
                    Exclusions.IsNetStandardProject(loadedProjects[i]) ||
                    Exclusions.IsASPNETCoreProject(loadedProjects[i]) ||
                    Exclusions.IsEmbeddedTemplateProject(loadedProjects[i]) || ContainsBuildToIgnore(loadedProjects[i]))
                {
                    loadedProjects.RemoveAt(i);
                    // Steps back because RemoveAt shifts later items down: removing index 2 of 5
                    // moves the old index 3 into slot 2, which the loop then checks next.
                    i--;
                }
            }
        }

        private static bool ContainsBuildToIgnore(Project project)
        {
            // Case-sensitive substring match, so an entry matches any assembly name that contains
            // it.
            foreach (var item in ApplicationSettings.Instance.BuildIgnoreProjects)
            {
                if (project.AssemblyName.Contains(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles ".Design" assemblies, except "Designer" ones. It points their Visual Studio and
        /// Windows.Design references at copies in the "dlls" folder under RootFolder through a
        /// HintPath relative to the project folder, then saves the file. A failure on one project
        /// is caught and logged, and the loop moves on to the next project.
        /// </summary>
        internal static void FixDesignerProjectVS10References(IList<Project> loadedProjects)
        {
            // The filter is turned into an array before the loop, so the query runs once over the
            // list.
            foreach (var designerForVS10 in
                loadedProjects.Where(x => x.AssemblyName.Contains(".Design")).
                               Where(x => !x.AssemblyName.Contains("Designer")).ToArray())
            {
                try
                {
                    var loadedMsBuildProjects = Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection.GetLoadedProjects(designerForVS10.FullPath);
                    // An already-loaded project is only reported, and processing still goes on to
                    // build a new evaluation project below.
                    if (loadedMsBuildProjects.Count > 0)
                    {
                        Logger.Instance.AddText(string.Format("The project with the following path is already loaded: {0}", designerForVS10.FullPath), TextItemStatus.Info);
                    }
                    var msBuildProject = new Microsoft.Build.Evaluation.Project(designerForVS10.FullPath);
                    // Gives the dlls folder relative to the project's own folder; for example,
                    // RootFolder C:\Src and project C:\Src\Design\Foo\Foo.csproj give ..\..\dlls.
                    var builtRootVsDllsFolder = GetRelativePath(Path.Combine(ApplicationSettings.Instance.DXVersionToBuild.RootFolder, "dlls"), Path.GetDirectoryName(designerForVS10.FullPath));
                    // Only references whose include starts with one of these two prefixes are
                    // considered, and the switch below then needs an exact include string.
                    var referencesToFix = msBuildProject.Items.Where(x => x.ItemType == "Reference").
                                                               Where(x => x.EvaluatedInclude.StartsWith("Microsoft.VisualStudio.") || 
                                                                     x.EvaluatedInclude.StartsWith("Microsoft.Windows.Design")).ToArray();
                    foreach (var item in referencesToFix)
                    {
                        // Each case matches the whole include text, so a short name and its full
                        // form are listed separately, and any other spelling or version gets no
                        // new HintPath.
                        switch (item.EvaluatedInclude)
                        {
                            case "Microsoft.VisualStudio.Shell, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL":
                                {
                                    // SetMetadataValue adds HintPath or overwrites an existing
                                    // one.
                                    item.SetMetadataValue("HintPath", Path.Combine(builtRootVsDllsFolder, "Microsoft.VisualStudio.Shell.dll"));
                                    break;
                                }
                            case "Microsoft.VisualStudio.Shell.Immutable.10.0, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL":
                                {
                                    item.SetMetadataValue("HintPath", Path.Combine(builtRootVsDllsFolder, "Microsoft.VisualStudio.Shell.Immutable.10.0.dll"));
                                    break;
                                }
                            case "Microsoft.VisualStudio.Shell.Design, Version=10.0.0.0":
                            case "Microsoft.VisualStudio.Shell.Design, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL":
                                {
                                    item.SetMetadataValue("HintPath", Path.Combine(builtRootVsDllsFolder, "Microsoft.VisualStudio.Shell.Design.dll"));
                                    break;
                                }
                            case "Microsoft.Windows.Design.Extensibility":
                            case "Microsoft.Windows.Design.Extensibility, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL":
                                {
                                    item.SetMetadataValue("HintPath", Path.Combine(builtRootVsDllsFolder, "Microsoft.Windows.Design.Extensibility.dll"));
                                    break;
                                }
                            case "Microsoft.Windows.Design.Interaction":
                            case "Microsoft.Windows.Design.Interaction, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL":
                                {
                                    item.SetMetadataValue("HintPath", Path.Combine(builtRootVsDllsFolder, "Microsoft.Windows.Design.Interaction.dll"));
                                    break;
                                }
                            case "Microsoft.VisualStudio.ComponentModelHost, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL":
                            case "Microsoft.VisualStudio.ComponentModelHost":
                                {
                                    item.SetMetadataValue("HintPath", Path.Combine(builtRootVsDllsFolder, "Microsoft.VisualStudio.ComponentModelHost.dll"));
                                    break;
                                }
                            case "Microsoft.VisualStudio.TemplateWizardInterface, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL":
                                {
                                    item.SetMetadataValue("HintPath", Path.Combine(builtRootVsDllsFolder, "Microsoft.VisualStudio.TemplateWizardInterface.dll"));
                                    break;
                                }
                        }
                    }
                    // The project is saved back to the same .csproj even when no reference
                    // matched.
                    msBuildProject.Save();
                }
                catch (Exception ex)
                {
                    Logger.Instance.AddText(string.Format("Error processing {0}: {1}", designerForVS10.FullPath, ex.Message), TextItemStatus.Error);
                }
            }
        }

        static string GetRelativePath(string filespec, string folder)
        {
            // Both arguments must be absolute paths, because new Uri rejects a relative string
            // with a UriFormatException.
            Uri pathUri = new Uri(filespec);
            // Folders must end in a slash
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                // Without the trailing separator, Uri treats the last folder as a file and
                // resolves from its parent, so C:\Src\Design\Foo would give ..\dlls instead of
                // ..\..\dlls.
                folder += Path.DirectorySeparatorChar;
            }
            Uri folderUri = new Uri(folder);
            // MakeRelativeUri returns forward slashes and escapes characters such as spaces as
            // %20; both are turned back into file-path form.
            return Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString().Replace('/', Path.DirectorySeparatorChar));
        }

        internal static void FixParticularProjects(IList<Project> loadedProjects)
        {
            // Four independent try blocks: a failure in one patch is logged, and the later patches
            // still run.
            try
            {
                // Rewrites HintPaths that start with ..\Design\ so they point at
                // ..\Bin\Framework\Design\. The new text no longer contains the old prefix, so a
                // second run changes nothing. An error stops only the remaining projects in this
                // block.
                var projectsToFix = loadedProjects.Where(x => x.FullPath.EndsWith(".DesignTools.v16.10.csproj") || x.FullPath.EndsWith(".DesignTools.csproj"));
                foreach (var project in projectsToFix)
                {
                    var txt = File.ReadAllText(project.FullPath);
                    var res = txt.Replace(@"<HintPath>..\Design\", @"<HintPath>..\Bin\Framework\Design\");
                    File.WriteAllText(project.FullPath, res);
                    Logger.Instance.AddText(string.Format("Patched - {0}", project.FullPath), TextItemStatus.Info);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.AddText(string.Format("Error processing: {0}", ex.Message), TextItemStatus.Error);
            }
            try 
            {
                // First throws when no project matches, and the catch logs it. If the first
                // project is patched and the v16.10 one is missing, the first write stands.
                var project = loadedProjects.Where(x => x.FullPath.EndsWith(@"DevExpress.Xpf.Core.DesignTools.csproj")).First();
                var txt = File.ReadAllText(project.FullPath);
                // Removes the Import line only when it is written exactly this way, including
                // spacing and quotes.
                var res = txt.Replace(@"<Import Project=""..\..\..\DesignTools.targets"" />", @"");
                File.WriteAllText(project.FullPath, res);
                Logger.Instance.AddText("Patched - DevExpress.Xpf.Core.DesignTools", TextItemStatus.Info);

                var project_v16_10 = loadedProjects.Where(x => x.FullPath.EndsWith(@"DevExpress.Xpf.Core.DesignTools.v16.10.csproj")).First();
                var txt_v16_10 = File.ReadAllText(project_v16_10.FullPath);
                var res_v16_10 = txt_v16_10.Replace(@"<Import Project=""..\..\..\DesignTools.targets"" />", @"");
                File.WriteAllText(project_v16_10.FullPath, res_v16_10);
                Logger.Instance.AddText("Patched - DevExpress.Xpf.Core.DesignTools.v16.10", TextItemStatus.Info);

            }
            catch (Exception exc)
            {
                Logger.Instance.AddText(string.Format("Error processing DevExpress.Xpf.Core.DesignTools: {0}",exc.Message), TextItemStatus.Error);
            }
            try 
            {
                var projectMap = loadedProjects.Where(x => x.FullPath.EndsWith(@"DevExpress.XtraMap.csproj")).First();
                // The patched source sits in Data\Mappings under the project folder, not in the
                // project file itself.
                var filePath = Path.Combine(Path.GetDirectoryName(projectMap.FullPath), "Data", "Mappings", "PropertyMapping.cs");
                var txt = File.ReadAllText(filePath);
                // Drops the using line and the attribute text wherever they occur in the file.
                var res = txt.Replace("using DevExpress.Map.Tests;","").Replace("[IgnoreNamespaceChecking]","");
                File.WriteAllText(filePath, res);
                Logger.Instance.AddText("Patched = PropertyMapping.cs", TextItemStatus.Info);
            }
            catch (Exception exc) 
            {
                Logger.Instance.AddText(string.Format("Error processing PropertyMapping.cs: {0}",exc.Message), TextItemStatus.Error);
            }
            try 
            {
                var projectCore = loadedProjects.Where(x => x.FullPath.EndsWith(@"DevExpress.Xpf.Core.DesignTools.csproj")).First();
                // Edits a source file under this project's folder, removing its using line for
                // DevExpress.Internal.
                var filePath = Path.Combine(Path.GetDirectoryName(projectCore.FullPath), @"Utils\UAlgo\Logify.cs");
                var txt = File.ReadAllText(filePath);
                var res = txt.Replace("using DevExpress.Internal;", "");
                File.WriteAllText(filePath, res);
                Logger.Instance.AddText("Patched = Logify.cs.cs", TextItemStatus.Info);
            }
            catch (Exception exc)
            {
                Logger.Instance.AddText(string.Format("Error processing Logify.cs: {0}", exc.Message), TextItemStatus.Error);
            }
        }
    }
}
