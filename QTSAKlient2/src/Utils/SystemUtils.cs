/*
 * Resolves the folders and version the application works with. The two folder getters create their
 * directory on every read if it is missing. LastOpenVersion reads and writes a field inside the
 * Manager singleton's settings, so its first use builds the Manager, and a new value stays in
 * memory until SettingsManager.SerializeSettings saves it.
 */
using System;
using System.IO;
using System.Reflection;
using QTSAKlient2.Models;

namespace QTSAKlient2.Utils
{
    public static class SystemUtils
    {
        public static string UserLocalAppDirectory
        {
            get
            {
                // Example: the assembly's short name under the LocalApplicationData folder, such
                // as a QTSAKlient2 folder inside AppData\Local.
                string localAppDirectory =
                    Path.Combine(
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                        Assembly.GetExecutingAssembly().GetName().Name);
                DirectoryInfo info = new DirectoryInfo(localAppDirectory);
                if (!info.Exists)
                {
                    info.Create();
                }
                return localAppDirectory;
            }
        }

        public static string AppVersion
        {
            get
            {
                return System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly()
                    .Location).FileVersion;
            }
        }

        public static string LastOpenVersion
        {
            get => Manager.Instance.SettingsManager.Settings.GeneralSettings.LastOpenedVersion;
            set => Models.Manager.Instance.SettingsManager.Settings.GeneralSettings.LastOpenedVersion = value;
        }
        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI. Unescaping turns, for example, "%20" back into a space,
                // and a trailing backslash is added so that callers can append a file name
                // directly.
                var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)) + "\\";
            }
        }

        public static string ExecutePath
        {
            get
            {
                var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Uri.UnescapeDataString(uri.Path);
            }
        }

        public static string AppWorkingDirectory
        {
            get
            {
                // Builds the folder from the Forms company and product names under the
                // machine-wide CommonApplicationData folder. The path always ends with a
                // backslash.
                string appDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) +
                                 "\\" + System.Windows.Forms.Application.CompanyName + "\\" + System.Windows.Forms.Application.ProductName + "\\";
                DirectoryInfo info = new DirectoryInfo(appDirectory);
                if (!info.Exists)
                {
                    info.Create();
                }
                return appDirectory;
            }
        }

    }
}
