/*
 * Holds fixed English texts for status lines, ident results and error messages, the column names
 * used for fingerprint records, and the pieces of an employee lookup query.
 */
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
        public const string SensorID = "Sensor id: ";
        /// <summary>
        /// GoodIdent ends where a tag goes and SCORE opens with a comma, so GoodIdent + tag + SCORE
        /// + score reads as "Good ident, tag: 12, score: 80".
        /// </summary>
        public const string GoodIdent = "Good ident, tag: ";
        public const string SCORE = ", score: ";
        public const string BadIdent = "Bad ident: no matching fingerprint";

        public const string Ok = "Ready";
        public const string CaptureCanceled = "Capture canceled";
        public const string ExtractUnsuccessful = "Fingerprint extraction unsuccessful";
        public const string GenericError = "Generic error";
        public const string InvalidCompanyInfo = "Invalid company info";
        public const string InitializationError = "Initialization error";
        public const string InvalidDeviceHandle = "Invalid device handle";
        public const string InvalidDevice = "Invalid device";
        public const string ProblemLicenseNumber = "Problem with the licence number";
        public const string InvalidLicense = "Invalid licence";
        public const string InsufficientBuffer = "Insufficient buffer";
        public const string InvalidParameter = "Invalid parameter";
        public const string UnknownError = "Unknown error";

        /// <summary>
        /// DP_TAG holds the employee-id column name, the same column that selectFilter matches on.
        /// </summary>
        public const string DP_TAG = "MaNhanVien";
        public const string FingerData = "HinhAnh";
        public const string FingerIndex = "FingerIndex";
        public const string IndexingValue = "IndexingValue";

        /// <summary>
        /// The text ends inside an open quote: appending an id and then quote closes the literal,
        /// so id 7 gives SELECT MaNhanVien, HoTen FROM NhanVien WHERE MaNhanVien = '7'.
        /// </summary>
        public const string selectFilter = "SELECT MaNhanVien, HoTen FROM NhanVien WHERE MaNhanVien = '";
        public const string quote = "'";
        public const string DongY = "Accepted: ";
    }
}
