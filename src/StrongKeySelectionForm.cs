/*
 * Shows a fixed dialog with a prompt and two buttons. Each button stores its operation string and
 * closes the form, so the caller reads Operation after the dialog returns.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SourceBuilderTool {
    /// <summary>
    /// Asked when the sources have no strong-name key. Operation is "random" or "copy", or null
    /// when the dialog is closed without a choice.
    /// </summary>
    public class StrongKeySelectionForm : Form {
        public string Operation { get; private set; }

        public StrongKeySelectionForm() {
            Text = "Strong name key";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 90);
            var panel = new FlowLayoutPanel() { Dock = DockStyle.Fill, Padding = new Padding(8) };
            panel.Controls.Add(new Label() { Text = "The sources have no strong name key. Choose how to get one:", AutoSize = true });
            // The flow break after the label puts both buttons on the next row.
            panel.SetFlowBreak(panel.Controls[0], true);
            panel.Controls.Add(CreateButton("Generate a random key", "random"));
            panel.Controls.Add(CreateButton("Copy an existing key...", "copy"));
            Controls.Add(panel);
        }

        Button CreateButton(string text, string operation) {
            var button = new Button() { Text = text, AutoSize = true };
            button.Click += (s, e) => {
                Operation = operation;
                // On a modal dialog, Close with no DialogResult set gives Cancel, so only
                // Operation tells a choice from a plain close.
                Close();
            };
            return button;
        }
    }
}
