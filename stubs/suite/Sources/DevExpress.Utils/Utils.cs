namespace DevExpress.Utils {
    public static class UtilsInfo {
        // DataInfo.ModuleName is internal: only a friend signed with the key that
        // DevExpress.Data names may call it.
        public static string ModuleName(string assemblyPath) {
            return DevExpress.Data.DataInfo.ModuleName(assemblyPath);
        }
    }
}
