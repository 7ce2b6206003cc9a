/*
 * Project categories; values are implicit, numbered from zero in order.
 */
namespace SourceBuilderTool {
    public enum ProjectCategory {
        Common,
        WinForms,
        Asp,
        Wpf,
        eXpressAppFramework,
        WinRT
    }
}
