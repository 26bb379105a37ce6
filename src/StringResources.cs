namespace CSharp
{
    public static class StringResources
    {
        public const string Colon = ": ";
        public const string Initialize = "Initialize";
        public const string OpenDevice = "Open device";
        public const string LoadFpeDatabase = "Load FPE database";
        public const string DatabaseLoaded = "Database loaded";

        public const string inputID = "Employee id: ";
        public const string indexingvalue = "Indexing value: ";
        public const string numSizeOfFingerprintData = "Size of fingerprint data: ";
        public const string bytes = "Bytes: ";

        public const string IdentResult = "----- Ident result -----";
        public const string fSensorID = "Sensor id: ";
        public const string GoodIdent = "Good ident, tag: ";
        public const string SCORE = ", score: ";
        public const string fBadIdent = "Bad ident: no matching fingerprint";

        public const string f = "Ready";
        public const string fteimu = "Capture canceled";
        public const string f0 = "Fingerprint extraction unsuccessful";
        public const string f1 = "Generic error";
        public const string f2 = "Invalid company info";
        public const string f3 = "Initialization error";
        public const string f4 = "Invalid device handle";
        public const string f5 = "Invalid device";
        public const string f6 = "Problem with the licence number";
        public const string f7 = "Invalid licence";
        public const string tme = "Insufficient buffer";
        public const string tef = "Invalid parameter";
        public const string feu = "Unknown error";

        public const string DP_TAG = "MaNhanVien";
        public const string FingerData = "HinhAnh";
        public const string FingerIndex = "FingerIndex";
        public const string FingerIndexKey = "FingerIndex";
        public const string InedxingValue = "IndexingValue";
        public const string IndexingValueKey = "IndexingValue";

        public const string selectFilter = "SELECT MaNhanVien, HoTen FROM NhanVien WHERE MaNhanVien = '";
        public const string quote = "'";
        public const string DongY = "Accepted: ";
    }
}
