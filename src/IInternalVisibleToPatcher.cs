/*
 * Contract for a patcher exposing one parameterless Patch operation.
 */
namespace SourceBuilderTool
{
    interface IInternalVisibleToPatcher
    {
        void Patch();
    }
}
