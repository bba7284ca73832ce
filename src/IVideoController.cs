/*
 * Defines the contract for a display controller. Callers first set the target through the
 * write-only device name, handle and monitor flag. They then query or change resolutions, map
 * registry display entries to device names, gather WMI and monitor VCP properties, and request
 * firmware actions.
 */
using IXVEVO.Vision.Utils.Logging;
using IXVEVO.Vision.HW.Cntrl;
using IXVEVO.Vision.HW.PCim;
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace IXVEVO.Vision.HW.Cntrl.Video
{
    public interface IVideoController : IControllerProvider
    {
        /// <summary>
        /// Write-only: the implementation keeps the value for later calls such as FillAllProperties
        /// and offers no way to read it back.
        /// </summary>
        String VideoDeviceName { set; }

        IntPtr VideoDeviceHandle { set; }

        Boolean IsMonitor { set; }

        void FillDisplaySettings(String deviceName, ref DEVMODESmall displaySettings);

        IList<Tuple<int, int>> FillVideoResolutions(string deviceName);

        IList<Tuple<int, int>> FillVideoResolutions(IntPtr deviceHandle);

        Boolean SetResolution(String deviceName, String inComingResolution, ref DEVMODESmall displaySettings);

        string ConvertResolutionTupleToString(Tuple<int, int> inComing);

        Tuple<int, int> ConvertResolutionStringToTuple(string inComing);

        int CountDisplayInstances(RegistryKey inComing);

        Boolean DisplayEnumMatch(string instanceDeviceIDRegistryDriverValue, string enumAPIDeviceID);

        String GetDisplayDeviceName(String VideoInstanceDriverName);

        IntPtr GetMonitorHandle(String deviceName);

        RESOLUTION GetCurrentResolution(string deviceName);
        
        RESOLUTION GetCurrentResolution(IntPtr deviceHandle);

        IList<string> DisplayDeviceNamesList { get; }

        ItemProperties FillAllProperties();

        void FlashFW(String versionToFlash, Boolean force);

        void CheckForFWUpdate();

        (bool operationResult, string operationStatus) GetVCPMonitorsInfo(IntPtr deviceHandle, out IEnumerable<IDictionary<VCPMonitorInfoSubCodeEn, string>> vCPMonitorsInfo);
    }
}
