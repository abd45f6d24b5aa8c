/*
 * Wraps a native upgrade library in an instance class: each public method forwards to a
 * NativeMethods call and returns that call's integer status unchanged. The class keeps no fields
 * of its own, and Dispose releases native resources through ICAUPGR_Close.
 */
using System;
using System.Data.SqlClient;

namespace ICAUpgradeWrapper
{
    public class ICAUpgrade : IDisposable
    {
        /// <summary>
        /// SetLogLevel maps these members to the native levels 0 to 3 in declaration order, from
        /// off to debug.
        /// </summary>
        public enum ICAUpgrLogLevel
        {
            ICAupgrLogOff,
            ICAupgrLogErr,
            ICAupgrLogInfo,
            ICAupgrLogDbg
        }


        /// <returns><c>0</c> for success; <c>-1</c> fail<br /><literal>0</literal> สำหรับ สำเร็จ;<literal>-1</literal>  สำหรับ ล้มเหลว</returns>
        public int SetLogLevel(ICAUpgrLogLevel logLevel) {
            switch (logLevel)
            {
                case ICAUpgrLogLevel.ICAupgrLogOff:
                    return NativeMethods.ICAUPGR_SetLogLevel(0);
                case ICAUpgrLogLevel.ICAupgrLogErr:
                    return NativeMethods.ICAUPGR_SetLogLevel(1);
                case ICAUpgrLogLevel.ICAupgrLogInfo:
                    return NativeMethods.ICAUPGR_SetLogLevel(2);
                case ICAUpgrLogLevel.ICAupgrLogDbg:
                    return NativeMethods.ICAUPGR_SetLogLevel(3);
                // Any value outside the four named members, such as (ICAUpgrLogLevel)7, falls back
                // to debug level 3.
                default:
                    return NativeMethods.ICAUPGR_SetLogLevel(3);
            }
        }

        /// <returns><c>0</c> for success; <c>-1</c> for fail<br />คืนค่า <literal>0</literal> สำหรับ สำเร็จ;<literal>-1</literal>  สำหรับ ล้มเหลว</returns>
        public int Init()
        {
            // The native call always gets 1 here, so callers cannot pass a different argument.
            return NativeMethods.ICAUPGR_Init(1);
        }

        /// <returns><c>0</c> for success; <c>-1</c> fail</returns>
        public int LoadConfiguration(ICAUpgradeConfig config)
        {
            return NativeMethods.ICAUPGR_LoadConfiguration(config);
        }

        /// <returns><c>0</c> for success; <c>-1</c> fail</returns>
        public int CheckForUpdate(ref bool isUpdateAvailable)
        {
            // The flag is passed by reference so the native call can set it, while the return
            // value separately reports success or failure.
            return NativeMethods.ICAUPGR_CheckForUpdate(ref isUpdateAvailable);
        }

        /// <returns><c>0</c> for success; <c>-1</c> fail</returns>
        public int DownloadUpdates()
        {
            return NativeMethods.ICAUPGR_DownloadUpdates();
        }

        private void Close()
        {
            NativeMethods.ICAUPGR_Close();
        }

        /// <returns><c>0</c> for success; <c>-1</c> fail<br /><literal>0</literal> สำหรับ สำเร็จ;<literal>-1</literal>  สำหรับ ล้มเหลว</returns>
        public int DoUpdate()
        {
            return NativeMethods.ICAUPGR_DoUpdate();
        }
        protected virtual void Dispose(bool disposing)
        {
            // When disposing is false, nothing is released.
            if(disposing)
                NativeMethods.ICAUPGR_Close();
        }

        public void Dispose()
        {
            Dispose(true);
            // This stops the runtime from finalizing the object again after the native close has
            // run.
            System.GC.SuppressFinalize(this);
        }
    }
}
