// Stand-in for the maker's native update engine, which can't be had here. It holds only the
// ICAUPGR_* entry points that ICAUpgrade calls. The upgrade server's answer at config.address
// (http or file URL) has two lines: the newest version a.b.c.d and the address of its package.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace ICAUpgradeWrapper
{
    public static class NativeMethods
    {
        private static int _logLevel;
        private static ICAUpgradeConfig _config;
        private static string _downloadedPackage;

        public static int ICAUPGR_SetLogLevel(int level)
        {
            if (level < 0 || level > 3) return -1;
            _logLevel = level;
            return 0;
        }

        public static int ICAUPGR_LoadConfiguration(ICAUpgradeConfig config)
        {
            if (config == null) return -1;
            _config = config;
            Log(3, "Configuration loaded, server " + config.address);
            return 0;
        }

        public static int ICAUPGR_Init(int mode)
        {
            return _config == null ? -1 : 0;
        }

        public static int ICAUPGR_CheckForUpdate(ref bool isUpdateAvailable)
        {
            try
            {
                string[] answer = ReadAnswer();
                string[] newest = answer[0].Trim().Split('.');
                isUpdateAvailable = false;
                for (int i = 0; i < 4; i++)
                {
                    int part = int.Parse(newest[i]);
                    if (part != _config.version[i])
                    {
                        isUpdateAvailable = part > _config.version[i];
                        break;
                    }
                }
                Log(2, "Newest version " + answer[0].Trim() + ", update available: " + isUpdateAvailable);
                return 0;
            }
            catch (Exception ex)
            {
                Log(1, "Check for update failed - " + ex.Message);
                return -1;
            }
        }

        public static int ICAUPGR_DownloadUpdates()
        {
            try
            {
                Uri package = new Uri(new Uri(_config.address), ReadAnswer()[1].Trim());
                string target = Path.Combine(_config.downloadPath, Path.GetFileName(package.LocalPath));
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(package, target);
                }
                _downloadedPackage = target;
                Log(2, "Package downloaded to " + target);
                return 0;
            }
            catch (Exception ex)
            {
                Log(1, "Download failed - " + ex.Message);
                return -1;
            }
        }

        public static int ICAUPGR_DoUpdate()
        {
            if (_downloadedPackage == null || !File.Exists(_downloadedPackage))
            {
                Log(1, "No downloaded package to start");
                return 8001;
            }
            Log(2, "Starting " + _downloadedPackage);
            Process.Start(_downloadedPackage);
            return 0;
        }

        public static int ICAUPGR_Close()
        {
            _config = null;
            _downloadedPackage = null;
            return 0;
        }

        private static string[] ReadAnswer()
        {
            using (WebClient client = new WebClient())
            {
                return client.DownloadString(_config.address).Split('\n');
            }
        }

        private static void Log(int level, string text)
        {
            if (level > _logLevel || _config == null || string.IsNullOrEmpty(_config.logFilename)) return;
            File.AppendAllText(_config.logFilename, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
        }
    }
}
