/*
 * Wraps Win32 networking calls from mpr.dll to turn mapped-drive paths into UNC names and to
 * connect the current session to a network share. GetUNCPath resolves a path through a size query
 * followed by a fetch with WNetGetUniversalName. IsUNCPath relies on it to replace a mapped path
 * with its universal name before testing the path's shape. ConnectNetworkResource normalizes the
 * path through IsUNCPath, then calls WNetUseConnection, retrying interactively when the first
 * attempt fails for any reason other than a bad network path. All members are static and keep no
 * state between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace JaldaRel.FileSystem
{
	/// <summary>
	/// 网络共享管理.
	/// </summary>
	public class Network
	{

        /// <summary>
        /// Win32 system error codes compared against the return values of the mpr.dll calls.
        /// </summary>
        private const int NO_ERROR = 0;
        
        private const int ERROR_ACCESS_DENIED = 5;

        private const int ERROR_BAD_NETPATH = 53;

        private const int ERROR_ALREADY_ASSIGNED = 85;

        private const int ERROR_BAD_DEV_TYPE = 66;

        private const int ERROR_BAD_DEVICE = 1200;

        private const int ERROR_BAD_NET_NAME = 67;

        private const int ERROR_BAD_PROFILE = 1206;

        private const int ERROR_BAD_PROVIDER = 1204;

        private const int ERROR_BUSY = 170;

        private const int ERROR_CANCELLED = 1223;

        private const int ERROR_CANNOT_OPEN_PROFILE = 1205;

        private const int ERROR_DEVICE_ALREADY_REMEMBERED = 1202;

        private const int ERROR_EXTENDED_ERROR = 1208;

        private const int ERROR_INVALID_PASSWORD = 86;

        private const int ERROR_NO_NET_OR_BAD_PATH = 1203;

        private const int ERROR_MORE_DATA = 234;

        private const int ERROR_NOT_CONNECTED = 2250;

        /// <summary>
        /// Info level that asks WNetGetUniversalName to fill a UNIVERSAL_NAME_INFO layout.
        /// </summary>
        private const int UNIVERSAL_NAME_INFO_LEVEL = 0x00000001;

        /// <summary>
        /// Sequential layout mirrors the Win32 NETRESOURCE field order; being a class, it is
        /// marshalled to the native call as a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class NETRESOURCE
        {
            public int dwScope = 0;

            public int dwType = 0;

            public int dwDisplayType = 0;

            public int dwUsage = 0;

            public string lpLocalName = "";
            
            public string lpRemoteName = "";

            public string lpComment = "";

            public string lpProvider = "";
        }

        /// <summary>
        /// Holds only a string pointer, so Marshal.SizeOf yields one pointer's size, which serves
        /// as the small first buffer in GetUNCPath.
        /// </summary>
        private struct UNIVERSAL_NAME_INFO
        {
            [MarshalAs(UnmanagedType.LPTStr)]
            public readonly string lpUniversalName;
        }

        /// <summary>
        /// Bit flags for the dwFlags argument of WNetUseConnection.
        /// </summary>
        private const int CONNECT_LOCALDRIVE = 0x00000100;

        private const int CONNECT_INTERACTIVE = 0x00000008;

        private const int CONNECT_PROMPT = 0x00000010;

        private const int CONNECT_REDIRECT = 0x00000080;

        private const int CONNECT_UPDATE_PROFILE = 0x00000001;

        private const int CONNECT_COMMANDLINE = 0x00000800;

        private const int CONNECT_CMD_SAVECRED = 0x00001000;

        private const int RESOURCE_GLOBALNET = 0x00000002;

        private const int RESOURCETYPE_ANY = 0x00000000;

        private const int RESOURCEDISPLAYTYPE_GENERIC = 0x00000000;

        private const int RESOURCEUSAGE_CONNECTABLE = 0x00000001;

        [DllImport("mpr.dll", CharSet = CharSet.Auto)]
        private static extern int WNetGetUniversalName(string lpLocalPath, int dwInfoLevel, ref UNIVERSAL_NAME_INFO lpBuffer, ref int lpBufferSize);

        /// <summary>
        /// Raw-buffer overload: the native side writes both the struct and the string it points to
        /// into the caller's unmanaged block.
        /// </summary>
        [DllImport("mpr", CharSet = CharSet.Auto)]
        private static extern Int32 WNetGetUniversalName(string lpLocalPath, Int32 dwInfoLevel, IntPtr lpBuffer, ref Int32 lpBufferSize);

        [DllImport("Mpr.dll")]
        private static extern int WNetUseConnection(
            IntPtr hwndOwner,
            NETRESOURCE  lpNetResource,
            string lpPassword,
            string lpUserID,
            int dwFlags,
            string lpAccessName,
            string lpBufferSize,
            string lpResult
            );


        [DllImport("Mpr.dll")]
        private static extern int WNetCancelConnection2(
            string lpName,
            int dwFlags,
            bool fForce
            );

        /// <summary>
        /// 检查是否为UNC路径.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsUNCPath(ref string path)
        {
            string uncpath = GetUNCPath(path);
            if (!String.IsNullOrEmpty(uncpath))
                path = uncpath;
            return path.StartsWith("\\") && path.IndexOf("\\", 2) > -1;
        }

        /// <summary>
        /// 获取UNC路径
        /// </summary>
        /// <param name="mappedDrive"></param>
        /// <returns></returns>
        public static string GetUNCPath(string mappedDrive)
        {
            UNIVERSAL_NAME_INFO unis = new UNIVERSAL_NAME_INFO();
            int iBufferSize = Marshal.SizeOf(unis);
            // The first call passes a buffer sized for one pointer only, so a real name normally
            // comes back as ERROR_MORE_DATA with the required size in iBufferSize. Both calls use
            // the same character set, so that size fits the second call.
            int retval = WNetGetUniversalName(mappedDrive, UNIVERSAL_NAME_INFO_LEVEL, ref unis, ref iBufferSize);
            if (ERROR_MORE_DATA == retval)
            {
                // The block must stay allocated until PtrToStructure has copied the string out,
                // which is why the free sits in finally after the read.
                IntPtr pBuffer = Marshal.AllocHGlobal(iBufferSize);
                try
                {
                    // Get the universal name.
                    retval = WNetGetUniversalName(mappedDrive, UNIVERSAL_NAME_INFO_LEVEL, pBuffer, ref iBufferSize);
                    if (retval == NO_ERROR)
                        unis = (UNIVERSAL_NAME_INFO)Marshal.PtrToStructure(pBuffer, typeof(UNIVERSAL_NAME_INFO));
                }
                finally
                {
                    Marshal.FreeHGlobal(pBuffer);
                }
            }

            // Any nonzero code, including ERROR_NOT_CONNECTED for a path that is not on a mapped
            // drive, yields an empty string.
            switch (retval)
            {
                case NO_ERROR:
                    return unis.lpUniversalName;
                case ERROR_NOT_CONNECTED:
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// 连接网络盘
        /// </summary>
        /// <param name="uncpath"></param>
        /// <param name="errCode"></param>
        /// <returns></returns>
        public static bool ConnectNetworkResource(string uncpath, out int errCode)
        {
            // Only one trailing backslash is removed; for example "\\srv\share\" becomes
            // "\\srv\share".
            if (uncpath.EndsWith("\\"))
            {
                uncpath = uncpath.Remove(uncpath.Length - 1, 1);
            }

            // A mapped-drive path is rewritten here to its UNC form; any path that still fails the
            // UNC shape test throws, with the path as the message.
            if (IsUNCPath(ref uncpath))
            {
                NETRESOURCE nr = new NETRESOURCE();
                nr.dwType = RESOURCETYPE_ANY;
                nr.lpLocalName = null;
                nr.lpRemoteName = uncpath;

                // Preset to zero so the success path reports no error.
                errCode = NO_ERROR;

                // First attempt passes no credentials and no owner window, and asks for the
                // connection to be remembered in the user profile.
                int ret = WNetUseConnection(IntPtr.Zero, nr, null, null, CONNECT_UPDATE_PROFILE, null, null, null);

                // NO_ERROR falls through to the ERROR_BAD_NETPATH break, so only the other
                // failures are retried.
                switch (ret)
                {
                    case NO_ERROR:
                    
                    case ERROR_BAD_NETPATH:
                        break;
                    default:
                        // Retry lets the system prompt for credentials and requests that the
                        // entered credentials be saved.
                        ret = WNetUseConnection(IntPtr.Zero, nr, null, null, CONNECT_CMD_SAVECRED|CONNECT_INTERACTIVE, null, null, null);
                        break;
                }

                // Every failure, whether a bad path or any other code, returns false with errCode
                // set to 3.
                switch (ret)
                {
                    case NO_ERROR:
                        return true;
                    case ERROR_BAD_NETPATH:
                        errCode = 3;
                        return false;
                    default:
                        errCode = 3;
                        return false;
                }
            }
            else
                throw new Exception(uncpath);
        }
	}
}
