/*
 * Runs one command line through a hidden cmd process and returns everything it wrote to standard
 * output, decoded with the system OEM code page.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
namespace SourceBuilderTool {
    public static class CommandPromptOperationHelper {
        /// <summary>
        /// When the code page query fails, the error is logged and Encoding.Default is used
        /// instead.
        /// </summary>
        static Encoding GetOEMEncoding() {
            try {
                return Encoding.GetEncoding(UnsafeNativeMethods.GetCPInfoExWSafe().CodePage);
            }
            catch (InvalidOperationException ex) {
                Logger.Instance.AddText("\r\n" + ex.Message, TextItemStatus.Error);
                return Encoding.Default;
            }
        }
        public static string ExecuteCommand(string command, string folder) {
            string result = null;
            Process process = new Process();
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.FileName = "cmd";
            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            processStartInfo.CreateNoWindow = true;
            processStartInfo.Verb = "runas";
            processStartInfo.WorkingDirectory = folder;
            processStartInfo.RedirectStandardInput = true;
            // Only standard output is captured. Standard error is not redirected, so messages
            // written there are not part of the result.
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.UseShellExecute = false;
            processStartInfo.StandardOutputEncoding = CommandPromptOperationHelper.GetOEMEncoding();
            process.StartInfo = processStartInfo;
            process.Start();
            StreamReader streamReader = process.StandardOutput;

            StreamWriter writer = process.StandardInput;
            writer.WriteLine(command);
            writer.WriteLine("exit");
            // Sending exit after the command makes cmd terminate, which closes its output so that
            // ReadToEnd can return. Without exit this read would keep waiting.
            result = streamReader.ReadToEnd();
            writer.Close();
            streamReader.Close();
            process.Close();
            return result;
        }
    }
}
