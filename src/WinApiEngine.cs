/*
 * Wraps user32 display calls as static helpers: listing desktop-attached display adapters, reading
 * the current and enumerated modes, changing the resolution, and finding monitor handles and the
 * display a driver value belongs to. Every mode read goes through GetDevMode, which sizes a fresh
 * DEVMODE and calls EnumDisplaySettings, and monitor lookups go through the private GetMonitorInfo
 * wrapper. Resolutions move between (width, height) tuples and "WxH" text through the two Convert
 * methods. Failures mostly come back as false, an empty string or IntPtr.Zero, and SetResolution
 * also logs an error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using IXVEVO.Vision.Utils.Logging;

namespace IXVEVO.Vision.HW.Cntrl.Video
{
    public static class WinApiEngine
    {
        /// <summary>
        /// One logger shared by all the static methods; only SetResolution and FlashFW write to it.
        /// </summary>
        static ILogger LogOut = new LoggerEngine("IXVEVO.Vision.HW.Cntrl.Video.WinApiEngine");

        #region Windows API
        /// <summary>
        /// Passed as the mode number to EnumDisplaySettings, it asks for the mode in use now
        /// instead of an indexed mode.
        /// </summary>
        const Int32 ENUM_CURRENT_SETTINGS = -1;
        const Int32 DISPLAY_DEVICE_ATTACHED_TO_DESKTOP = 0x00000001;
        const Int32 DM_PELSWIDTH = 0x00080000;
        const Int32 DM_PELSHEIGHT = 0x00100000;
        const UInt32 CDS_UPDATEREGISTRY = 0x00000001;
        const Int32 DISP_CHANGE_SUCCESSFUL = 0;

        /// <summary>
        /// Laid out sequentially with inline fixed-size strings; cb must hold the struct size
        /// before each EnumDisplayDevices call.
        /// </summary>
        struct DISPLAY_DEVICE
        {
            public Int32 cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public String DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public String DeviceString;
            public Int32 StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public String DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public String DeviceKey;
        }

        struct MONITORINFOEX
        {
            public Int32 cbSize;
            public RECT rcMonitor, rcWork;
            public UInt32 dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public String szDevice;
        }

        /// <summary>
        /// Returning true lets EnumDisplayMonitors go on to the next monitor, false stops it.
        /// </summary>
        delegate Boolean MonitorEnumProc(IntPtr hMonitor, IntPtr hdcMonitor, IntPtr lprcMonitor, IntPtr dwData);

        [DllImport("user32.dll")]
        static extern Boolean EnumDisplayDevices(String lpDevice, UInt32 iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, UInt32 dwFlags);

        [DllImport("user32.dll")]
        static extern Boolean EnumDisplaySettings(String lpszDeviceName, Int32 iModeNum, ref DEVMODE lpDevMode);

        [DllImport("user32.dll")]
        static extern Int32 ChangeDisplaySettingsEx(String lpszDeviceName, ref DEVMODE lpDevMode, IntPtr hwnd, UInt32 dwflags, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern Boolean EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc lpfnEnum, IntPtr dwData);

        [DllImport("user32.dll")]
        static extern Boolean GetMonitorInfo(IntPtr hMonitor, ref MONITORINFOEX lpmi);
        #endregion Windows API

        #region display settings
        public static IList<String> DisplayDeviceNamesList
        {
            get
            {
                IList<String> deviceNames = new List<String>();
                // cb is set once and the same struct is refilled for each index. The loop ends at
                // the first index for which EnumDisplayDevices returns false.
                DISPLAY_DEVICE displayDevice = new DISPLAY_DEVICE { cb = Marshal.SizeOf<DISPLAY_DEVICE>() };
                for (UInt32 i = 0; EnumDisplayDevices(null, i, ref displayDevice, 0); i++)
                {
                    // Adapters without the attached-to-desktop flag are skipped, so a disabled
                    // display is not listed.
                    if ((displayDevice.StateFlags & DISPLAY_DEVICE_ATTACHED_TO_DESKTOP) != 0)
                    {
                        deviceNames.Add(displayDevice.DeviceName);
                    }
                }
                return deviceNames;
            }
        }

        /// <summary>
        /// When the current mode can't be read, displaySettings is left exactly as the caller
        /// passed it.
        /// </summary>
        public static void FillDisplaySettings(String deviceName, ref DEVMODESmall displaySettings)
        {
            if (GetDevMode(deviceName, ENUM_CURRENT_SETTINGS, out DEVMODE devMode))
            {
                displaySettings.dmPelsWidth = devMode.dmPelsWidth;
                displaySettings.dmPelsHeight = devMode.dmPelsHeight;
                displaySettings.dmBitsPerPel = devMode.dmBitsPerPel;
                displaySettings.dmDisplayFrequency = devMode.dmDisplayFrequency;
            }
        }

        public static IList<Tuple<int, int>> FillVideoResolutions(String deviceName)
        {
            IList<Tuple<int, int>> resolutions = new List<Tuple<int, int>>();
            // Mode indexes start at 0 and run until EnumDisplaySettings fails. Modes that differ
            // only in depth or refresh rate share a size, and Contains compares tuples by value,
            // so each size is kept once, in first-seen order. For example, 1920x1080 at 60 Hz and
            // at 75 Hz give one entry.
            for (Int32 i = 0; GetDevMode(deviceName, i, out DEVMODE devMode); i++)
            {
                Tuple<int, int> resolution = Tuple.Create(devMode.dmPelsWidth, devMode.dmPelsHeight);
                if (!resolutions.Contains(resolution))
                {
                    resolutions.Add(resolution);
                }
            }
            return resolutions;
        }

        public static IList<Tuple<int, int>> FillVideoResolutions(IntPtr deviceHandle)
        {
            // Takes the display name (szDevice) from the monitor's info and lists that display's
            // sizes by name.
            return FillVideoResolutions(GetMonitorInfo(deviceHandle).szDevice);
        }

        public static RESOLUTION GetCurrentResolution(String deviceName)
        {
            GetDevMode(deviceName, ENUM_CURRENT_SETTINGS, out DEVMODE devMode);
            return new RESOLUTION { width = devMode.dmPelsWidth, height = devMode.dmPelsHeight };
        }

        public static RESOLUTION GetCurrentResolution(IntPtr deviceHandle)
        {
            // Sizes come from the monitor rectangle in desktop coordinates, so left 1920 and right
            // 4480 give width 2560.
            RECT monitor = GetMonitorInfo(deviceHandle).rcMonitor;
            return new RESOLUTION { width = monitor.right - monitor.left, height = monitor.bottom - monitor.top };
        }

        public static String ConvertResolutionTupleToString(Tuple<int, int> inComing)
        {
            return inComing.Item1 + "x" + inComing.Item2;
        }

        public static Tuple<int, int> ConvertResolutionStringToTuple(String inComing)
        {
            String[] sizes = inComing.Split('x');
            Int32 width = 0;
            Int32 height = 0;
            // NumberStyles.None accepts digits only, so signs, spaces and points fail, and so do
            // values beyond Int32. "1280x720" gives (1280, 720), while "1280x-720", "1280x720x60"
            // and "1024 by 768" give null.
            Boolean isResolution = sizes.Length == 2 && Int32.TryParse(sizes[0], NumberStyles.None, null, out width) && Int32.TryParse(sizes[1], NumberStyles.None, null, out height);
            return isResolution ? Tuple.Create(width, height) : null;
        }

        public static Boolean SetResolution(String deviceName, String inComingResolution, ref DEVMODESmall displaySettings)
        {
            Tuple<int, int> resolution = ConvertResolutionStringToTuple(inComingResolution);
            Int32 result = 0;
            // Starting from the current mode keeps its depth and refresh rate, and dmFields marks
            // only width and height for change.
            if (resolution != null && GetDevMode(deviceName, ENUM_CURRENT_SETTINGS, out DEVMODE devMode))
            {
                devMode.dmPelsWidth = resolution.Item1;
                devMode.dmPelsHeight = resolution.Item2;
                devMode.dmFields = DM_PELSWIDTH | DM_PELSHEIGHT;
                // CDS_UPDATEREGISTRY applies the mode now and also stores it in the registry.
                result = ChangeDisplaySettingsEx(deviceName, ref devMode, IntPtr.Zero, CDS_UPDATEREGISTRY, IntPtr.Zero);
                if (result == DISP_CHANGE_SUCCESSFUL)
                {
                    // On success the caller's settings are refilled from the mode now in effect.
                    FillDisplaySettings(deviceName, ref displaySettings);
                    return true;
                }
            }
            // Reached for unparsable text, an unreadable current mode or a rejected change. The
            // logged code is 904000, and result is still 0 unless ChangeDisplaySettingsEx ran.
            LogOut.Error(900000 + RtnCVidCntrl.Code, "Failed to set " + deviceName + " to '" + inComingResolution + "', result: " + result);
            return false;
        }
        #endregion display settings

        #region display devices
        public static IntPtr GetMonitorHandle(String deviceName)
        {
            IntPtr monitorHandle = IntPtr.Zero;
            // The callback returns true until a monitor's szDevice equals the name, then false to
            // stop. It writes the captured monitorHandle, so the match is visible once
            // EnumDisplayMonitors returns, and no match leaves IntPtr.Zero.
            MonitorEnumProc findMonitor = (hMonitor, hdcMonitor, lprcMonitor, dwData) =>
            {
                if (GetMonitorInfo(hMonitor).szDevice == deviceName)
                {
                    monitorHandle = hMonitor;
                }
                return monitorHandle == IntPtr.Zero;
            };
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, findMonitor, IntPtr.Zero);
            return monitorHandle;
        }

        public static Boolean DisplayEnumMatch(String instanceDeviceIDRegistryDriverValue, String enumAPIDeviceID)
        {
            // Matches when the device ID ends with the driver value, ignoring case, so
            // "MONITOR\DEF5678\{...}\0001" matches "{...}\0001".
            return enumAPIDeviceID.EndsWith(instanceDeviceIDRegistryDriverValue, StringComparison.OrdinalIgnoreCase);
        }

        public static String GetDisplayDeviceName(String VideoInstanceDriverName)
        {
            DISPLAY_DEVICE adapter = new DISPLAY_DEVICE { cb = Marshal.SizeOf<DISPLAY_DEVICE>() };
            // The struct copy gives monitor a cb already set to the right size.
            DISPLAY_DEVICE monitor = adapter;
            // The outer loop walks adapters; the inner loop walks the monitors under each adapter
            // by passing its name. The first monitor whose DeviceID ends with the driver value
            // yields its adapter's name, and no match yields String.Empty.
            for (UInt32 i = 0; EnumDisplayDevices(null, i, ref adapter, 0); i++)
            {
                for (UInt32 j = 0; EnumDisplayDevices(adapter.DeviceName, j, ref monitor, 0); j++)
                {
                    if (DisplayEnumMatch(VideoInstanceDriverName, monitor.DeviceID))
                    {
                        return adapter.DeviceName;
                    }
                }
            }
            return String.Empty;
        }

        public static int CountDisplayInstances(RegistryKey inComing)
        {
            return inComing.SubKeyCount;
        }

        public static void FlashFW(String versionToFlash, Boolean force)
        {
            LogOut.Normal(500000 + RtnCVidCntrl.Code, "FlashFW() is not supported for video devices");
        }
        #endregion display devices

        static Boolean GetDevMode(String deviceName, Int32 modeNum, out DEVMODE devMode)
        {
            // dmSize must equal the DEVMODE size before EnumDisplaySettings. A new struct per call
            // means no fields from an earlier mode carry over.
            devMode = new DEVMODE { dmSize = (Int16)Marshal.SizeOf<DEVMODE>() };
            return EnumDisplaySettings(deviceName, modeNum, ref devMode);
        }

        static MONITORINFOEX GetMonitorInfo(IntPtr hMonitor)
        {
            // cbSize is set to the MONITORINFOEX size so that GetMonitorInfo also fills szDevice.
            MONITORINFOEX monitorInfo = new MONITORINFOEX { cbSize = Marshal.SizeOf<MONITORINFOEX>() };
            GetMonitorInfo(hMonitor, ref monitorInfo);
            return monitorInfo;
        }
    }
}
