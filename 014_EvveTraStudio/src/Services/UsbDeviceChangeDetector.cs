using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// Tells when a USB device was plugged in or removed: it registers the main window for the
    /// device-interface notifications of USB devices and raises OnUsbDevicesChanged on each
    /// arrival or removal (the Studio then scans its bus interfaces again).
    /// </summary>
    public class UsbDeviceChangeDetector : IDisposable
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        private static readonly Guid GuidDevinterfaceUsbDevice = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        private HwndSource _hwndSource;
        private IntPtr _notificationHandle;

        public event EventHandler OnUsbDevicesChanged;

        /// <summary>
        /// Needs the window's handle, so call it from OnSourceInitialized or later.
        /// </summary>
        public void RegisterUsbNotification(HwndSource hwndSource)
        {
            _hwndSource = hwndSource;
            _hwndSource.AddHook(WndProc);

            // Windows reads Size as the filter's length, so it must be the marshalled size of the
            // struct.
            var filter = new DevBroadcastDeviceInterface
            {
                Size = Marshal.SizeOf<DevBroadcastDeviceInterface>(),
                DeviceType = DBT_DEVTYP_DEVICEINTERFACE,
                ClassGuid = GuidDevinterfaceUsbDevice
            };
            // The filter is only read during the call, so the buffer is freed right after it.
            var buffer = Marshal.AllocHGlobal(filter.Size);
            try
            {
                Marshal.StructureToPtr(filter, buffer, false);
                // A zero handle means registration failed. No notifications arrive then, and
                // Dispose has nothing to unregister.
                _notificationHandle = RegisterDeviceNotification(hwndSource.Handle, buffer, DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public void Dispose()
        {
            // Clearing the handle lets Dispose run more than once without unregistering twice.
            if (_notificationHandle != IntPtr.Zero)
            {
                UnregisterDeviceNotification(_notificationHandle);
                _notificationHandle = IntPtr.Zero;
            }
            _hwndSource?.RemoveHook(WndProc);
            _hwndSource = null;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                var eventType = wParam.ToInt32();
                // Other device-change events, such as removal queries, are ignored.
                if (eventType == DBT_DEVICEARRIVAL || eventType == DBT_DEVICEREMOVECOMPLETE)
                {
                    // Raised on the thread that owns the window, because that is where the hook
                    // runs.
                    OnUsbDevicesChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            // Leaving handled false lets other hooks and the window still get the message.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Same layout as the Windows device-interface broadcast header. Name holds only the first
        /// character of the variable-length name, which the filter leaves empty.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DevBroadcastDeviceInterface
        {
            public int Size;
            public int DeviceType;
            public int Reserved;
            public Guid ClassGuid;
            public short Name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);
    }
}
