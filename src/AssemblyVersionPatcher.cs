/*
 * Implements IInternalVisibleToPatcher and keeps two patterns, each with a wildcard, for the
 * PublicKeyToken and PublicKey constant declarations.
 */
namespace SourceBuilderTool {
    internal class AssemblyVersionPatcher : IInternalVisibleToPatcher {
        private readonly string AssemblyVersionPublicKeyTokenMatch = "public const string PublicKeyToken = \"*\";";
        private readonly string AssemblyVersionPublicKeyMatch = "public const string PublicKey = \"*\";";
        public void Patch() {
        }
    }
}
