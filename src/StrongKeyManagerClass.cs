/*
 * Creates or imports the strong-name key used for signing, always at DevExpress.Key\StrongKey.snk
 * under the source folder of the selected version. A successful generate or copy stores that path
 * in ApplicationSettings.KeyTokenPath. Every method goes through GetSNKeyPath, so
 * ApplicationSettings.DXVersionToBuild must be set before any of them is called.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Security;

namespace SourceBuilderTool {
    public static class StrongKeyManagerClass {
        public static bool IsKeyExists() {
            return File.Exists(GetSNKeyPath());
        }
        public static void GenerateRandomKey(string sourceFolder, string snPath) {
            string result = BuildKeyFile(sourceFolder, snPath);
            // BuildKeyFile gives an empty result, and has logged the error, when no key was written.
            if (!string.IsNullOrEmpty(result))
                Logger.Instance.AddText("The StongKey file has been generated successfully" + result, TextItemStatus.Info);
        }
        /// <summary>
        /// Returns false if the dialog is cancelled or the chosen file no longer exists. File.Copy
        /// is called without the overwrite flag, so it throws IOException if a key already exists
        /// at the destination.
        /// </summary>
        public static bool CopyKey() {
            using (var ofd = new OpenFileDialog()) {
                ofd.Filter = StrongKeyManagerClassStrings.SNKOpenFileDialogFilter;
                if (ofd.ShowDialog() != DialogResult.OK) return false;
                if (!File.Exists(ofd.FileName)) return false;
                File.Copy(ofd.FileName, GetSNKeyPath());
                ApplicationSettings.Instance.KeyTokenPath = GetSNKeyPath();
                return true;
            }
        }
        static string BuildKeyFile(string sourceFolder, string snPath) {
            string result = string.Empty;
            string SNKeyPath = GetSNKeyPath();
            // Both paths are quoted so that spaces in them survive as single arguments to sn -k.
            var argument = "\"" + snPath + "\"" + " -k " + "\"" + SNKeyPath + "\"";
            CommandPromptOperationHelper.ExecuteCommand(argument, sourceFolder);
            // Success is judged only by the key file existing afterwards, not by the command's
            // result, so a key left from earlier also counts.
            if (File.Exists(SNKeyPath)) {
                result = string.Format("{0}{1}", StrongKeyManagerClassStrings.KeyGeneratedLogMsg, Environment.NewLine);
                ApplicationSettings.Instance.KeyTokenPath = GetSNKeyPath();
            } else {
                Logger.Instance.AddText("Error during generating strong key file", TextItemStatus.Error);
            }
            return result;
        }
        static string GetSNKeyPath() {
            // Throws NullReferenceException when no version to build is selected.
            return Path.Combine(ApplicationSettings.Instance.DXVersionToBuild.SourceFolder, StrongKeyManagerClassStrings.SNKeyDirectoryName, StrongKeyManagerClassStrings.SNKeyFileName);
        }
    }
    public static class StrongKeyManagerClassStrings {
        public static readonly string SNKOpenFileDialogFilter = "snk files (*.snk)|*.snk|all files (*.*)|*.*";
        public static readonly string SNKeyDirectoryName = "DevExpress.Key";
        public static readonly string SNKeyFileName = "StrongKey.snk";
        public static readonly string KeyGeneratedLogMsg = "The new KeyToken is generated in the \\DevExpress.Key folder";
    }

}
