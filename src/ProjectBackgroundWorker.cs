/*
 * A BackgroundWorker that carries the project it builds and a claim flag.
 */
using System.ComponentModel;

namespace SourceBuilderTool {
    [ToolboxItem(false)]
    public class ProjectBackgroundWorker : BackgroundWorker {
        public Project Project { get; set; }
        public bool Locked { get; set; }
    }


}
