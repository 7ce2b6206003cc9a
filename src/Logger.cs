/*
 * Collects timestamped status messages in one lazily created log whose BindingList can be bound to
 * the form. Outside command prompt mode it also mirrors progress values onto MainForm. Every error
 * message rewrites build.log with the full log so far. The static helpers write either the full
 * text or only the error lines to a file.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace SourceBuilderTool {
    public class Logger {
        static Logger instance;
        BindingList<TextItem> text;

        public Logger() {
            text = new BindingList<TextItem>();
        }

        public static Logger Instance {
            get {
                if (instance == null)
                    instance = new Logger();
                return instance;
            }
        }
        public string Plaintext {
            get {
                string s = "";
                // Iterates over a snapshot of the list and follows each entry with a blank line.
                foreach (TextItem item in Text.ToList())
                    s = s + item.Text + Environment.NewLine + Environment.NewLine;
                return s;
            }
        }
        public BindingList<TextItem> Text {
            get { return text; }
        }
        public void AddText(string text, TextItemStatus status) {
            // Null or empty messages are dropped and use up no index.
            if (!string.IsNullOrEmpty(text)) {
                // Index is 1-based, so the third message gets 3. The text is prefixed with the
                // local time at the moment of adding.
                this.text.Add(new TextItem() { Index = this.text.Count + 1, Text = $"{DateTime.Now} {text}" , Status = status });
                if (status == TextItemStatus.Error)
                    SaveToFile("build.log");
            }
        }


        int progressValue;
        int maxProgressValue;
        public int SuccessfullyBuildProjectCount { get; set; }
        public int ProgressValue {
            get { return progressValue; }
            set {
                progressValue = value;
                // In command prompt mode no form is touched, so the value is only stored.
                if (!ApplicationSettings.Instance.CommandPromptMode) {
                    MainForm.Instance.SetProgressValue(progressValue);
                }
            }
        }
        public int MaxProgressValue {
            get { return maxProgressValue; }
            set {
                maxProgressValue = value;
                if (!ApplicationSettings.Instance.CommandPromptMode)
                    MainForm.Instance.SetMaxProgressValue(maxProgressValue);
            }
        }


        internal static void SaveToFile(string path) {
            FileOperations.SaveStringToFile(Logger.Instance.Plaintext, path);
        }
        internal static void SaveErrorsToFile(string path) {
            string log = "";
            foreach(TextItem item in Logger.Instance.Text) {
                if (item.Status == TextItemStatus.Error) {
                    // Keeps only the first line of each error entry, which starts with its
                    // timestamp.
                    string outputLog = item.Text.Split(new string[] { Environment.NewLine }, 2, StringSplitOptions.None)[0];
                    log += outputLog + Environment.NewLine;
                }
            }
            FileOperations.SaveStringToFile(log, path);
        }
    }
}
