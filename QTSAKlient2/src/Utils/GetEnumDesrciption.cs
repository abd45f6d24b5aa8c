/*
 * Turns numeric codes from a time-stamp response into localized text from the application
 * resources. One method handles the response status and one handles the PKI failure info, and any
 * value they do not recognise falls back to a default resource string.
 */
using Org.BouncyCastle.Asn1.Cmp;
using QTSAKlient2.Enums;
using QTSAKlient2.Properties;

namespace QTSAKlient2.Utils
{
    public static class GetEnumDesrciption
    {
        public static string GetTsrStatusString(int status)
        {
            // Casting an int to the enum never throws, so any status that matches no listed
            // member, such as a negative number, reaches the default branch.
            switch ((TimeStampResponseStatus)status)
            {
                case TimeStampResponseStatus.Granted:
                    return Resources.TsrStatusString_Granted;
                case TimeStampResponseStatus.GrantedWithMods:
                    return Resources.TsrStatusString_GrantedWithMods;
                case TimeStampResponseStatus.Rejected:
                    return Resources.TsrStatusString_Rejected;
                case TimeStampResponseStatus.Waiting:
                    return Resources.TsrStatusString_Waiting;
                case TimeStampResponseStatus.RevocationWarning:
                    return Resources.TsrStatusString_RevocationWarning;
                case TimeStampResponseStatus.RevocationNotification:
                    return Resources.TsrStatusString_RevocationNotification;
                default:
                    return Resources.TsrStatusString_SwitchDefault;
            }
        }

        public static string GetTsrPkiFailureInfo(int code)
        {
            // Matches the exact value against the BouncyCastle PkiFailureInfo bit constants, so a
            // code with more than one failure bit set matches no case and returns the default
            // text.
            switch (code)
            {
                case PkiFailureInfo.BadAlg:
                    return Resources.TsrPkiFailureInfo_128;
                case PkiFailureInfo.BadRequest:
                    return Resources.TsrPkiFailureInfo_32;
                case PkiFailureInfo.BadDataFormat:
                    return Resources.TsrPkiFailureInfo_4;
                case PkiFailureInfo.TimeNotAvailable:
                    return Resources.TsrPkiFailureInfo_512;
                case PkiFailureInfo.UnacceptedPolicy:
                    return Resources.TsrPkiFailureInfo_256;
                case PkiFailureInfo.UnacceptedExtension:
                    return Resources.TsrPkiFailureInfo_8388608;
                case PkiFailureInfo.AddInfoNotAvailable:
                    return Resources.TsrPkiFailureInfo_4194304;
                case PkiFailureInfo.SystemFailure:
                    return Resources.TsrPkiFailureInfo_1073741824;
                default:
                    return Resources.TsrPkiFailureInfo_Default;
            }
        }
    }
}
