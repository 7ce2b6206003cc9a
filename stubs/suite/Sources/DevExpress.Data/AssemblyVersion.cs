namespace DevExpress.Data {
    static class AssemblyInfo {
        public const string Version = "21.2.0.0";
        public const string PublicKeyToken = "b88d1754d700e49a";
    }
}
