/*
 * Severity passed with each Logger.Instance.AddText message in this code.
 */
namespace SourceBuilderTool
{
    public enum TextItemStatus
    {
        Info,
        Warning,
        Error,
        Success
    }
}
