/*
 * Implements the display controller by delegating resolution, naming, handle and firmware calls to
 * WinApiEngine and monitor VCP reads to VCPEngine, while assembling device properties itself.
 * FillAllProperties is the main path: it reads WmiMonitorID rows from root\WMI and picks the row
 * for this device's instance ID. ParseWMIData then turns that row's character-array fields into
 * text, and FillScalarProperties adds VCP values when the target is a monitor. The device name and
 * monitor flag must be set beforehand, because this property path reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using IXVEVO.Vision.HW.Cntrl;
using IXVEVO.Vision.HW.PCim;
using IXVEVO.Vision.Utils.Logging;


namespace IXVEVO.Vision.HW.Cntrl.Video
{           
    public class VideoController : ControllerProvider, IVideoController
    {
        ILogger LogOut = new LoggerEngine("IXVEVO.Vision.HW.Cntrl.Video.VideoController");

        #region class properties
        public string VideoDeviceName
        {
            set { _videoDeviceName = value; }
        }
        string _videoDeviceName;

        public IntPtr VideoDeviceHandle
        {
            set { _videoDeviceHandle = value; }
        }
        IntPtr _videoDeviceHandle = IntPtr.Zero;

        public Boolean IsMonitor
        {
            set { _isMonitor = value; }
        }
        /// <summary>
        /// False by default, in which case FillScalarProperties adds nothing and FillAllProperties
        /// returns only the WMI data.
        /// </summary>
        Boolean _isMonitor;
        #endregion class properties

        #region interface methods
        public void FillDisplaySettings(string deviceName, ref DEVMODESmall displaySettings)
        {
            WinApiEngine.FillDisplaySettings(deviceName, ref displaySettings);
        }

        public IList<Tuple<int, int>> FillVideoResolutions(string deviceName)
        {
            return WinApiEngine.FillVideoResolutions(deviceName);
        }

        public IList<Tuple<int, int>> FillVideoResolutions(IntPtr deviceHandle)
        {
            return WinApiEngine.FillVideoResolutions(deviceHandle);
        }

        public Boolean SetResolution(string deviceName, string inComingResolution, ref DEVMODESmall displaySettings)
        {
            return WinApiEngine.SetResolution(deviceName, inComingResolution, ref displaySettings);
        }

        public string ConvertResolutionTupleToString(Tuple<int, int> inComing)
        {
            return WinApiEngine.ConvertResolutionTupleToString(inComing);
        }

        public Tuple<int, int> ConvertResolutionStringToTuple(string inComing)
        {
            return WinApiEngine.ConvertResolutionStringToTuple(inComing);
        }

        public int CountDisplayInstances(RegistryKey inComing)
        {
            return WinApiEngine.CountDisplayInstances(inComing);
        }

        public Boolean DisplayEnumMatch(string instanceDeviceIDRegistryDriverValue, string enumAPIDeviceID)
        {
            return WinApiEngine.DisplayEnumMatch(instanceDeviceIDRegistryDriverValue, enumAPIDeviceID);
        }

        public string GetDisplayDeviceName(string VideoInstanceDriverName)
        {
            return WinApiEngine.GetDisplayDeviceName(VideoInstanceDriverName);
        }

        public IntPtr GetMonitorHandle(string deviceName)
        {
            return WinApiEngine.GetMonitorHandle(deviceName); 
        }

        public RESOLUTION GetCurrentResolution(string deviceName)
        {
            return WinApiEngine.GetCurrentResolution(deviceName);
        }

        public RESOLUTION GetCurrentResolution(IntPtr deviceHandle)
        {
            return WinApiEngine.GetCurrentResolution(deviceHandle);
        }

        public IList<string> DisplayDeviceNamesList
        {
            get
            {
                return WinApiEngine.DisplayDeviceNamesList;
            }
        }

        /// <summary>
        /// Uses DeviceInstanceID to select the WMI row; the result always goes through
        /// FillScalarProperties, even when no row matched.
        /// </summary>
        public ItemProperties FillAllProperties()
        {
            LogOut.Dbg3(800000 + RtnCVidCntrl.Code, "Entering FillAllProperties()");

            ItemProperties deviceAPIPropertiesList = new ItemProperties();

            //CIM call reporting EDID under WmiMonitorID table
            CIMProvider CimProvider = new CIMProvider();

            //retriveal of all CIM properties.
            IList<ItemProperties> deviceAPIPropertiesLists = CimProvider.GetItemPropertiesListFromTable("WmiMonitorID", "root\\WMI");

            foreach (var currentPropertiesList in deviceAPIPropertiesLists)
            {
                // Matches when the WMI instance name contains the device instance ID, ignoring
                // case. If several rows match, the last one wins because each match overwrites
                // deviceAPIPropertiesList; if none match, the empty list created above is passed
                // on.
                if (currentPropertiesList.GetValueByName("InstanceName").ToLower().Contains(DeviceInstanceID.ToLower()))
                {
                    deviceAPIPropertiesList = ParseWMIData(currentPropertiesList);
                }
            }
            return FillScalarProperties(deviceAPIPropertiesList);
        }

        ItemProperties ParseWMIData(ItemProperties inComing)
        {
            LogOut.Dbg3(800000 + RtnCVidCntrl.Code, "Entering ParseWMIData()");
            // Rewrites each property in place as a string-typed item under the same name, so the
            // object returned is the one passed in.
            for (int i = 0; i < inComing.Count; i++)
            {
                string value = string.Empty;
                string name = inComing[i].Name;
                int valueToConvert = 0;
                // A value of "NULL" from the CIM provider becomes an empty string rather than the
                // literal text.
                if (inComing[i].Value != "NULL")
                {
                    if (inComing[i].Type == "ushort[]")
                    {
                        // EDID text arrives as one number per character. Each nonzero element is
                        // cast to a char and zeros are skipped, so an array of 65, 66, 0, 0 yields
                        // "AB".
                        for (int j = 0; j < inComing[i].ValueArray.Length; j++)
                        {
                            //since we are using the CIMProvider here, take the string results
                            valueToConvert = Convert.ToInt32(inComing[i].ValueArray[j]);
                            if (valueToConvert > 0)
                            {
                                value += ((Char)valueToConvert).ToString();
                            }
                        }
                    }
                    else
                    {
                        value = inComing[i].Value;
                    }
                }

                //The addition will fail if the record already present and update field will occurs accordingly..
                inComing.UpdateOrAdd(new PropertyItem(name, value, "string", false));
            }
            return inComing;
        }

        public void FlashFW(string versionToFlash, Boolean force)
        {
            WinApiEngine.FlashFW(versionToFlash, force);
        }
        public void CheckForFWUpdate()
        {
        }

        public (bool operationResult, string operationStatus) GetVCPMonitorsInfo(IntPtr deviceHandle, out IEnumerable<IDictionary<VCPMonitorInfoSubCodeEn, string>> vCPMonitorsInfo)
        {
            return VCPEngine.GetVCPMonitorsInfo(deviceHandle, out vCPMonitorsInfo);
        }

        #endregion interface methods

        /// <summary>
        /// Fills all device properties using scalar API
        /// </summary>
        /// <param name="inComing"></param>
        /// <returns></returns>
        internal ItemProperties FillScalarProperties(ItemProperties inComing)
        {
            LogOut.Dbg3(800000 + RtnCVidCntrl.Code, "Entering FillScalarProperties()");

            // Only monitors are queried over VCP; for other devices the incoming properties are
            // returned unchanged.
            if (_isMonitor)
            {
                IEnumerable<IDictionary<VCPMonitorInfoSubCodeEn, string>> vCPMonitorsInfo;
                
                // Resolves the handle from the stored device name, so VideoDeviceName must be set
                // before this runs; a zero handle is logged as an error and nothing is added.
                IntPtr monitorHandle = GetMonitorHandle(_videoDeviceName);

                if (monitorHandle != IntPtr.Zero)
                {
                    (bool operationResult, string operationStatus) = GetVCPMonitorsInfo(monitorHandle, out vCPMonitorsInfo);

                    // Requires both the success flag and at least one dictionary, since a failed
                    // call also yields an empty sequence.
                    if (operationResult && vCPMonitorsInfo.Count() > 0)
                    {
                        foreach (var vCPInfo in vCPMonitorsInfo)
                        {

                            foreach (var (key, value) in vCPInfo)
                            {
                                // Each entry is named after the enum member, for example
                                // NativeResolutionX, and goes through UpdateOrAdd. With several
                                // physical monitors, a later monitor's value for the same subcode
                                // therefore lands on the same property name.
                                inComing.UpdateOrAdd(new PropertyItem(key.ToString(), value, "string", false));

                            }
                        }

                        LogOut.Normal(500000 + RtnCVidCntrl.Code, "GetDeviceProperties() succeeded", vCPMonitorsInfo, vCPMonitorsInfo.GetType());
                    }
                    else
                    {
                        LogOut.Normal(500000 + RtnCVidCntrl.Code, "Failed to get device properties, monitor not accessable through Scalar. Message: " + operationStatus);
                    }                 
                }
                else
                {
                    LogOut.Error(900000 + RtnCVidCntrl.Code, "Failed to get device handler for " + _videoDeviceName);
                }
            }

            return inComing;
        }
    }
}
