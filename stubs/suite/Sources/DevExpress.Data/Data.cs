namespace DevExpress.Data {
    public static class DataInfo {
        internal static string ModuleName(string assemblyPath) {
            return Mono.Cecil.ModuleDefinition.ReadModule(assemblyPath).Name;
        }
    }
}
