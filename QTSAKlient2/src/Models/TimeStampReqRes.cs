using System;

namespace QTSAKlient2.Models
{
    /// <summary>
    /// Time stamp request and response
    /// </summary>
    public class TimeStampReqRes
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TimeStampReqRes()
        {
            // GenTime, TimeStampFilePath and TimeStampFileName are not set here and already start
            // as null by default.
            TimeStampRequest = null;
            TimeStampResponse = null;
            SourceFilePath = null;
            TimeStampFileType = null;
            TsType = null;
        }

        /// <summary>
        /// File type - Time Stamp Response
        /// </summary>
        public static string FileTypeResponse => "response";
        /// <summary>
        /// File type - Time Stamp Token
        /// </summary>
        public static string FileTypeToken => "token";
        /// <summary>
        /// Type - TSA
        /// </summary>
        public static string TsTypeTsa => "TSA";
        /// <summary>
        /// Type - ATSA
        /// </summary>
        public static string TsTypeAtsa => "ATSA";
        /// <summary>
        /// Type - undefined
        /// </summary>
        public static string TsTypeUndefined => "undefined";

        /// <summary>
        /// Time stamp request
        /// </summary>
        public byte[] TimeStampRequest { get; set; }
        /// <summary>
        /// Time stamp response
        /// </summary>
        public byte[] TimeStampResponse { get; set; }
        /// <summary>
        /// Path to source file
        /// </summary>
        public String SourceFilePath { get; set; }
        /// <summary>
        /// Gen time
        /// </summary>
        public String GenTime { get; set; }
        /// <summary>
        /// Path to verification file
        /// </summary>
        public String TimeStampFilePath { get; set; }

        /// <summary>
        /// Name of verification file
        /// </summary>
        public String TimeStampFileName { get; set; }
        /// <summary>
        /// Type of verification file (TimeStampFileTypeResponse, TimeStampFileTypeToken)
        /// </summary>
        public String TimeStampFileType { get; set; }

        /// <summary>
        /// Type of verification (TsaType, AtsaType)
        /// </summary>
        public String TsType { get; set; }
    }
}
