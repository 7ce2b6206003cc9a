/*
 * Implements IInternalVisibleToPatcher and keeps one PublicKey pattern string containing a
 * wildcard.
 */
namespace SourceBuilderTool {
    internal class AssemblyInfoPatcher : IInternalVisibleToPatcher {
        private readonly string AssemblyInfoPublicKeyMatch = "PublicKey=*\")]";

        public void Patch() {
        }
    }
}
