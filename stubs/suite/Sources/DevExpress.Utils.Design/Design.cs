namespace DevExpress.Utils.Design {
    public static class DesignInfo {
        public const string Category = "DevExpress";
    }
}
