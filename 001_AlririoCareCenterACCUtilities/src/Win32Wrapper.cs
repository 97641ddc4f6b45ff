/*
 * Declares the user32 calls and constants that register a window for device arrival and removal
 * notices, and the DEV_BROADCAST_DEVICEINTERFACE filter layout they use.
 */
using System;
using System.Runtime.InteropServices;

namespace Alririo.CareCenter.DiagnosticPlugin
{
    public delegate void DeviceChangeEventHandler(object sender, EventArgs e);

    /// <summary>
    /// The user32 device-notification declarations of the Windows host.
    /// </summary>
    public static class Win32Wrapper
    {
        public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;
        /// <summary>
        /// Combined with DEVICE_NOTIFY_WINDOW_HANDLE, this asks for notices from every device
        /// interface class, so the filter's class GUID is not matched.
        /// </summary>
        public const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x00000004;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        public enum DBTDEVTYP
        {
            DBT_DEVTYP_OEM = 0x00000000,
            DBT_DEVTYP_VOLUME = 0x00000002,
            DBT_DEVTYP_PORT = 0x00000003,
            DBT_DEVTYP_DEVICEINTERFACE = 0x00000005,
            DBT_DEVTYP_HANDLE = 0x00000006
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            /// <summary>
            /// Must hold the marshalled size of the structure before it is passed as a filter.
            /// </summary>
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            /// <summary>
            /// Holds only the first character of the variable-length device name; the rest follows
            /// the structure in memory.
            /// </summary>
            public short dbcc_name;
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a zero handle came back.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, int Flags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterDeviceNotification(IntPtr Handle);
    }
}
