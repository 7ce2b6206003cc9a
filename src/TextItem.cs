/*
 * One log entry as Logger stores it: a 1-based index, timestamped text, and a status.
 */
namespace SourceBuilderTool {
    public class TextItem {
        public TextItem() {
        }
        public int Index { get; set; }
        public string Text { get; set; }
        public TextItemStatus Status { get; set; }
    }
}
