/*
 * Rewrites project-related files in place and writes only when the content changed.
 * ApplyPatchInternalVisibleToFiles swaps the stock PublicKeyToken string for the given token, then
 * applies ProjectUpdater's InternalsVisibleTo patch. ApplyDebugInfoPatch changes a DebugType of
 * none into pdbonly.
 */
using System.IO;
using SourceBuilderTool.BaseClasses;

namespace SourceBuilderTool {
    public static class ProjectFileUpdater {
        public static void ApplyPatchInternalVisibleToFiles(string file, string token) {
            string fileContent = File.ReadAllText(file);

            var result = fileContent.Replace(DevExpressKeysStrings.PublicKeyToken, token);

            result = ProjectUpdater.PatchInternalVisibleToContent(result);

            // Comparing with the original text means unchanged files are neither rewritten nor
            // logged.
            if (result != fileContent) {
                File.WriteAllText(file, result);
                Logger.Instance.AddText(file + " - patched", TextItemStatus.Info);
            }
        }

        public static void ApplyDebugInfoPatch(string file) {
            string fileContent = File.ReadAllText(file);

            if (fileContent.Contains("<DebugType>none</DebugType>")) {
                fileContent = fileContent.Replace("<DebugType>none</DebugType>", "<DebugType>pdbonly</DebugType>");
                File.WriteAllText(file, fileContent);
                Logger.Instance.AddText(file + " - Debug config updated", TextItemStatus.Info);
            }

        }
    }
}
