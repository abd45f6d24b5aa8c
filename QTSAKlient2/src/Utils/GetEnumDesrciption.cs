using QTSAKlient2.Properties;

namespace QTSAKlient2.Utils
{
    /// <summary>
    /// Maps numeric timestamp response codes to localized resource text. Unknown values never
    /// throw; they get the default text.
    /// </summary>
    public static class GetEnumDesrciption
    {
        /// <summary>
        /// Only 0 to 5 have their own text; negative or larger values fall to the default.
        /// </summary>
        public static string GetTsrStatusString(int status)
        {
            switch (status)
            {
                case 0:
                    return Resources.TsrStatusString_Granted;
                case 1:
                    return Resources.TsrStatusString_GrantedWithMods;
                case 2:
                    return Resources.TsrStatusString_Rejected;
                case 3:
                    return Resources.TsrStatusString_Waiting;
                case 4:
                    return Resources.TsrStatusString_RevocationWarning;
                case 5:
                    return Resources.TsrStatusString_RevocationNotification;
                default:
                    return Resources.TsrStatusString_SwitchDefault;
            }
        }

        /// <summary>
        /// Each case is a single-bit value, so only a code with exactly one of these bits set gets
        /// specific text. A combined value such as 0x84 gets the default text.
        /// </summary>
        public static string GetTsrPkiFailureInfo(int code)
        {
            switch (code)
            {
                case 0x80:
                    return Resources.TsrPkiFailureInfo_128;
                case 0x20:
                    return Resources.TsrPkiFailureInfo_32;
                case 0x04:
                    return Resources.TsrPkiFailureInfo_4;
                case 0x200:
                    return Resources.TsrPkiFailureInfo_512;
                case 0x100:
                    return Resources.TsrPkiFailureInfo_256;
                case 0x800000:
                    return Resources.TsrPkiFailureInfo_8388608;
                case 0x400000:
                    return Resources.TsrPkiFailureInfo_4194304;
                case 0x40000000:
                    return Resources.TsrPkiFailureInfo_1073741824;
                default:
                    return Resources.TsrPkiFailureInfo_Default;
            }
        }
    }
}
