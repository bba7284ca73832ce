/*
 * Reads monitor identification values over the VCP channel exposed by dxva2.dll. Given a monitor
 * handle, GetVCPMonitorsInfo opens the physical monitors behind it and queries every
 * VCPMonitorInfoSubCodeEn member on each one. It collects the replies that succeed into one
 * dictionary per monitor, then releases the physical monitor handles. Failure to open the monitors
 * comes back as a message built from the last Win32 error rather than as an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;


namespace IXVEVO.Vision.HW.Cntrl.Video
{
    public enum VCP_CMD_CODE : int
    {
        REQUEST = 0x01,              //Primary 6500 based VCP read request
        REPLY = 0x02,                //Return result of VCP read request
        SET = 0x03,                  //Primary 6500 based VCP write request
                                     //0x04h... 0x06h    Other 6500 VCP commands
        TIMING_REQUEST = 0x07,       //Request active timing parameters
                                     //0x08h... 0x0Bh    Other 6500 VCP commands
        SAVE_CURRENT_SETTINGS = 0x0C, //Request command that contains the embedded monitor status which the host wishes to save

        //0x0Dh... 0xE2h    Other 6500 VCP commands
        //0x4Ch             RESERVED!!!
        //0xC8h... 0xDFh    Other 6500 VCP commands
        CAPABILITIES_REPLY = 0xE3,   //Return sequence containing all capabilities of monitor
                                     //0xE4h... 0xF2h    Other 6500 VCP commands
        CAPABILITIES_REQUEST = 0xF3, //Request a capability string from the monitor.
                                     //0xF5h... 0xFFh    Other 6500 VCP commands        
    }

    /// <summary>
    /// Each member stores a VCP feature code in bits 8 to 15. GetVCPMonitorsInfo shifts the value
    /// right by 8 to get the byte it sends, so Model 0x8D00 is queried as code 0x8D; a new member
    /// must follow the same pattern or it is queried with the wrong code.
    /// </summary>
    public enum VCPMonitorInfoSubCodeEn : UInt32
    {
        VCPCodeVersion = 0x8000,
        DPVersion = 0x8100,
        HDMIVersion = 0x8200,
        USBVersion = 0x8300,
        BluetoothVersion = 0x8400,
        NativeResolutionX = 0x8500,
        NativeResolutionY = 0x8600,
        ODMId = 0x8A00,
        PartNumber = 0x8B00,
        SerialNumber = 0x8C00,
        Model = 0x8D00,
        MFRId = 0x8E00,
        PN = 0x8F00,
        USB_Hub_MFR = 0x9100,
        USB_PN_MFR = 0x9200,
        USB_FM_MFR = 0x9300,
        Scaler_MFR = 0x9400,
        Scaler_PN = 0x9500,
        PD_Controller_MFR_ID = 0x9600,
        PD_Controller_PN = 0x9700,
        PD_Controller_FW = 0x9800,        
        Webcam_MFR = 0x9900,
        Webcam_PN = 0x9A00,
        Webcam_FW = 0x9B00,
        Monitor_FW_Version = 0x9C00,
        Scaler_FW_Version = 0x9D00,
        Monitor_HW_Revision = 0x9E00,
        Monitor_Touch_FW_Version = 0x9F00
    };

    public static class VCPEngine
    {
        #region monitor configuration API
        /// <summary>
        /// Unicode layout so the 128-character description matches the wide-character struct the
        /// dxva2 calls fill; the field order must match the native struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct PHYSICAL_MONITOR
        {
            public IntPtr hPhysicalMonitor;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public String szPhysicalMonitorDescription;
        }

        [DllImport("dxva2.dll", SetLastError = true)]
        static extern Boolean GetNumberOfPhysicalMonitorsFromHMONITOR(IntPtr hMonitor, out UInt32 pdwNumberOfPhysicalMonitors);

        [DllImport("dxva2.dll", SetLastError = true)]
        static extern Boolean GetPhysicalMonitorsFromHMONITOR(IntPtr hMonitor, UInt32 dwPhysicalMonitorArraySize, [Out] PHYSICAL_MONITOR[] pPhysicalMonitorArray);

        [DllImport("dxva2.dll")]
        static extern Boolean DestroyPhysicalMonitors(UInt32 dwPhysicalMonitorArraySize, PHYSICAL_MONITOR[] pPhysicalMonitorArray);

        [DllImport("dxva2.dll")]
        static extern Boolean GetVCPFeatureAndVCPFeatureReply(IntPtr hMonitor, Byte bVCPCode, out LPMC_VCP_CODE_TYPE pvct, out UInt32 pdwCurrentValue, out UInt32 pdwMaximumValue);
        #endregion monitor configuration API

        public static (bool operationResult, string operationStatus) GetVCPMonitorsInfo(IntPtr deviceHandle, out IEnumerable<IDictionary<VCPMonitorInfoSubCodeEn, string>> vCPMonitorsInfo)
        {
            var monitorsInfo = new List<IDictionary<VCPMonitorInfoSubCodeEn, string>>();
            // The out parameter is bound to the list before anything can fail, so callers get an
            // empty sequence instead of null when opening the monitors fails.
            vCPMonitorsInfo = monitorsInfo;
            PHYSICAL_MONITOR[] physicalMonitors = null;
            // The count call must run first because its result sizes the array. The ||
            // short-circuits, so the array is allocated and filled only if the count succeeded.
            // Either failure returns Error.GetMessage, which depends on SetLastError to read that
            // call's code.
            if (!GetNumberOfPhysicalMonitorsFromHMONITOR(deviceHandle, out UInt32 count)
                || !GetPhysicalMonitorsFromHMONITOR(deviceHandle, count, physicalMonitors = new PHYSICAL_MONITOR[count]))
            {
                return (false, Error.GetMessage());
            }

            foreach (PHYSICAL_MONITOR physicalMonitor in physicalMonitors)
            {
                var monitorInfo = new Dictionary<VCPMonitorInfoSubCodeEn, string>();
                foreach (VCPMonitorInfoSubCodeEn subCode in Enum.GetValues<VCPMonitorInfoSubCodeEn>())
                {
                    // A failed reply only skips that subcode, so a monitor that answers none still
                    // contributes an empty dictionary. Only the current value is kept, as a
                    // decimal string; the maximum is dropped.
                    if (GetVCPFeatureAndVCPFeatureReply(physicalMonitor.hPhysicalMonitor, (Byte)((UInt32)subCode >> 8), out LPMC_VCP_CODE_TYPE codeType, out UInt32 currentValue, out UInt32 maximumValue))
                    {
                        monitorInfo[subCode] = currentValue.ToString();
                    }
                }
                monitorsInfo.Add(monitorInfo);
            }
            // Releases the handles opened above once every read has finished; they must not be
            // used afterwards.
            DestroyPhysicalMonitors(count, physicalMonitors);
            return (true, "Succeeded");
        }
    }
}
