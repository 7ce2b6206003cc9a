/*
 * Writes text files and deletes build output, logging each outcome through Logger. Files and
 * folders that cannot be deleted are not retried. They are recorded in the shared static lists
 * LockedFiles and LockedDirectories, which keep growing across calls.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace SourceBuilderTool {
    public static class FileOperations {
        public static void SaveStringToFile(string text, string path) {
            // File.CreateText creates or overwrites the file, so each call replaces the whole
            // previous content.
            using (StreamWriter writer = File.CreateText(path)) {
                writer.Write(text);
                writer.Flush();
            }
        }
        public static List<string> LockedFiles = new List<string>();
        public static List<string> LockedDirectories = new List<string>();
        public static void DeleteAllAssembliesInTheFolder(string folder) {
            // Searches subfolders too, and matches only DLLs whose names start with DevExpress.
            string[] fileArray = Directory.GetFiles(folder, "DevExpress*.dll", SearchOption.AllDirectories);
            foreach (string file in fileArray) {
                try {
                    File.Delete(file);
                    Logger.Instance.AddText(file + " was deleted", TextItemStatus.Success);
                }
                catch {
                    // Any exception is treated as a lock, and the path is kept so callers can
                    // report it.
                    LockedFiles.Add(file);
                    Logger.Instance.AddText("Cannot delete " + file + " - possibly it is locked by another process", TextItemStatus.Error);
                }
            }
        }
        public static void DeleteFolder(string folder) {
            try {
                // The recursive delete removes the folder with all its content; on any failure the
                // folder goes into LockedDirectories.
                Directory.Delete(folder, true);
                Logger.Instance.AddText(folder + " was deleted", TextItemStatus.Success);
            }
            catch {
                LockedDirectories.Add(folder);
                Logger.Instance.AddText("Cannot delete " + folder + " - possibly it is locked by another process", TextItemStatus.Error);
            }
        }
    }
}
