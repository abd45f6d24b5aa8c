using System;
using Microsoft.Win32;
using log4net;
using System.Reflection;
using System.Windows.Forms;

namespace QTSAKlient2.Utils
{
    /// <summary>
    /// As a struct its default value has all four parts zero, which the getters below return on
    /// failure and which sorts below any version with a positive part.
    /// </summary>
    public struct AppVersion
    {
        public delegate void ChangedEventHandler();

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Only the constructors set these parts, and being readonly they never change afterwards.
        /// </summary>
        private readonly int _major;
        private readonly int _minor;
        private readonly int _build;
        private readonly int _revision;

        public AppVersion(string version)
        {
            if (version == null || version.Length == 0)
                throw (new ArgumentException());

            _major = Convert.ToInt32(version.Substring(0, version.IndexOf(".")));
            version = version.Remove(0, version.IndexOf(".") + 1);
            _minor = Convert.ToInt32(version.Substring(0, version.IndexOf(".")));
            version = version.Remove(0, version.IndexOf(".") + 1);
            _build = Convert.ToInt32(version.Substring(0, version.IndexOf(".")));
            version = version.Remove(0, version.IndexOf(".") + 1);
            _revision = Convert.ToInt32(version);
        }

        public AppVersion(int major, int minor, int build, int revision)
        {
            _major = major;
            _minor = minor;
            _build = build;
            _revision = revision;
        }

        #region Comparison logic

        /// <summary>
        /// Two versions are equal only when all four parts match.
        /// </summary>
        public static bool operator ==(AppVersion versionToCompare1, AppVersion versionToCompare2)
        {
            return (versionToCompare1._major == versionToCompare2._major) &&
                   (versionToCompare1._minor == versionToCompare2._minor) &&
                   (versionToCompare1._build == versionToCompare2._build) &&
                   (versionToCompare1._revision ==
                    versionToCompare2._revision);
        }

        public static bool operator !=(AppVersion versionToCompare1, AppVersion versionToCompare2)
        {
            return !(versionToCompare1 == versionToCompare2);
        }


        public static bool operator >(AppVersion versionToCompare1, AppVersion versionToCompare2)
        {
            // Swaps the arguments of <, so only < holds the ordering rule.
            return versionToCompare2 < versionToCompare1;
        }

        public static bool operator <(AppVersion versionToCompare1, AppVersion versionToCompare2)
        {
            var result = false;

            if (versionToCompare1._major < versionToCompare2._major)
                result = true;
            else
            {
                if (versionToCompare1._major > versionToCompare2._major)
                    result = false;
                else
                {
                    if (versionToCompare1._minor < versionToCompare2._minor)
                        result = true;
                    else
                    {
                        if (versionToCompare1._minor > versionToCompare2._minor)
                            result = false;
                        else
                        {
                            if (versionToCompare1._build < versionToCompare2._build)
                                result = true;
                            else
                            {
                                if (versionToCompare1._build > versionToCompare2._build)
                                    result = false;
                                else
                                {
                                    if (versionToCompare1._revision < versionToCompare2._revision)
                                        result = true;
                                    else
                                    {
                                        if (versionToCompare1._revision > versionToCompare2._revision)
                                            result = false;
                                        else
                                            result = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This operator is built from &lt; and ==, and &gt;= is built from &gt; and ==, so every
        /// ordering follows the single rule in &lt;.
        /// </summary>
        public static bool operator <=(AppVersion versionToCompare1, AppVersion versionToCompare2)
        {
            return (versionToCompare1 < versionToCompare2) || (versionToCompare1 == versionToCompare2);
        }

        public static bool operator >=(AppVersion versionToCompare1, AppVersion versionToCompare2)
        {
            return (versionToCompare1 > versionToCompare2) || (versionToCompare1 == versionToCompare2);
        }

        /// <summary>
        /// Anything that is not an AppVersion, including null, is unequal. Otherwise the
        /// part-by-part == test decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is AppVersion)) return false;
            return (this == (AppVersion) obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion Comparison logic

        #region  Overrides

        public override string ToString()
        {
            var vs = new System.Text.StringBuilder();
            vs.AppendFormat("{0}.{1}.{2}.{3}", _major, _minor, _build, _revision);
            return vs.ToString();
        }

        #endregion

        #region Static Methods & Properties

        public static AppVersion getCurrentVersion()
        {
            try
            {
                var vDoc = new System.Xml.XmlDocument();
                // The path is built by plain concatenation, so AssemblyDirectory must end with a
                // separator.
                vDoc.Load(SystemUtils.AssemblyDirectory + "Files\\Config.xml");
                var xmlNode = vDoc.SelectSingleNode("/QTSAKlient2Config/Version");
                // The program's own version is used only when the Version node is absent. A
                // Version node with malformed text throws instead, giving 0.0.0.0.
                if (xmlNode != null)
                    return new AppVersion(xmlNode.InnerText);

                // SystemUtils.AppVersion must also have four dotted parts, or the constructor
                // throws and the catch returns 0.0.0.0.
                return new AppVersion(SystemUtils.AppVersion);
            }
            catch
            {
                // Any failure, such as a missing file, bad XML or bad version text, gives 0.0.0.0.
                return new AppVersion();
            }
        }

        public static void setLastOpenedVersion(AppVersion version)
        {
            // Stored in ToString's dotted form, which the string constructor reads back.
            SystemUtils.LastOpenVersion = version.ToString();
        }

        public static AppVersion getLastOpenedVersion()
        {
            try
            {
                // Reads from the settings manager. An empty or malformed value
                // throws and becomes 0.0.0.0.
                return new AppVersion(QTSAKlient2.Models.Manager.Instance.SettingsManager.Settings.GeneralSettings.LastOpenedVersion);
            }
            catch
            {
                return new AppVersion();
            }
        }

        #endregion
    }
}
