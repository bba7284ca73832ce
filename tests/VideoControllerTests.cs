/*
 * xUnit tests check the display queries of VideoController: listing, current mode, size lists,
 * changing and parsing resolutions, display-name and monitor-handle lookup, WMI properties and
 * monitor VCP values. They compare against fixed expected values for two displays, with xUnit
 * building a new controller for each test. Parallel runs are off for the assembly, so the
 * resolution change in one test can't overlap other tests reading the same display.
 */
using System;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.Vision.HW.Cntrl.Video.Tests
{
    public class VideoControllerTests
    {
        /// <summary>
        /// Verbatim these are \\.\DISPLAY1 and \\.\DISPLAY2, the form the display API reports.
        /// </summary>
        const String Display1 = "\\\\.\\DISPLAY1";
        const String Display2 = "\\\\.\\DISPLAY2";
        /// <summary>
        /// A driver value matched against the end of a monitor's device ID; GetDisplayDeviceName is
        /// expected to map it to Display2.
        /// </summary>
        const String Display2Driver = "{4d36e96e-e325-11ce-bfc1-08002be10318}\\0001";

        readonly VideoController controller = new VideoController();

        [Fact]
        public void FillAllPropertiesDecodesTheMonitorsWmiPropertiesAndAddsItsVcpValues()
        {
            // This id lacks the "_0" ending of the first WMI row's InstanceName, yet the test
            // expects that row's data.
            controller.DeviceInstanceID = "DISPLAY\\ABC1234\\5&1a2b3c&0&UID4352";
            controller.VideoDeviceName = Display1;
            controller.IsMonitor = true;
            var properties = controller.FillAllProperties();
            // The expected plain text means FillAllProperties decodes the zero-padded ushort
            // array, not the comma-joined numbers CIMProvider alone produces.
            Assert.Equal("ABC Monitor 24", properties.GetValueByName("UserFriendlyName"));
            Assert.Equal("1234", properties.GetValueByName("Model"));

            // An id with no WMI row, together with IsMonitor false, is expected to yield an empty
            // list.
            controller.DeviceInstanceID = "DISPLAY\\XYZ0000";
            controller.IsMonitor = false;
            Assert.Empty(controller.FillAllProperties());
        }

        [Fact]
        public void DisplayDeviceNamesListLeavesOutDisplaysNotAttached()
        {
            // Only attached displays are expected, in enumeration order.
            Assert.Equal(new[] { Display1, Display2 }, controller.DisplayDeviceNamesList);
        }

        [Fact]
        public void FillDisplaySettingsAndGetCurrentResolutionReadTheCurrentMode()
        {
            var settings = new DEVMODESmall();
            controller.FillDisplaySettings(Display2, ref settings);
            Assert.Equal((2560, 1440, 32, 60), (settings.dmPelsWidth, settings.dmPelsHeight, settings.dmBitsPerPel, settings.dmDisplayFrequency));
            Assert.Equal(1440, controller.GetCurrentResolution(Display2).height);
            // The handle overload measures the monitor rectangle rather than reading the mode, and
            // must agree with the mode's height.
            Assert.Equal(1440, controller.GetCurrentResolution(controller.GetMonitorHandle(Display2)).height);
        }

        [Fact]
        public void FillVideoResolutionsListsEachSizeOnceByNameAndByMonitorHandle()
        {
            // Each size is expected once, in the order first enumerated.
            var expected = new[] { Tuple.Create(1920, 1080), Tuple.Create(1280, 720), Tuple.Create(1024, 768) };
            Assert.Equal(expected, controller.FillVideoResolutions(Display1));
            Assert.Equal(expected, controller.FillVideoResolutions(controller.GetMonitorHandle(Display1)));
        }

        [Fact]
        public void SetResolutionChangesTheModeAndRefusesWhatIsNoModeOfTheDisplay()
        {
            var settings = new DEVMODESmall();
            // The finally block restores 1920x1080 so later tests reading Display1 see its usual
            // mode even if an assertion fails.
            try
            {
                Assert.True(controller.SetResolution(Display1, "1280x720", ref settings));
                Assert.Equal(720, settings.dmPelsHeight);
                // A well-formed size that is no mode of the display is refused, and the 1280x720
                // set before stays in effect.
                Assert.False(controller.SetResolution(Display1, "800x600", ref settings));
                // Text that doesn't split into two numbers on 'x' fails at parsing, before any
                // display call.
                Assert.False(controller.SetResolution(Display1, "1024 by 768", ref settings));
                Assert.Equal(1280, controller.GetCurrentResolution(Display1).width);
            }
            finally
            {
                controller.SetResolution(Display1, "1920x1080", ref settings);
            }
        }

        [Fact]
        public void ResolutionTextConvertsBothWaysAndMalformedTextGivesNull()
        {
            Assert.Equal("1920x1080", controller.ConvertResolutionTupleToString(Tuple.Create(1920, 1080)));
            Assert.Equal(Tuple.Create(1280, 720), controller.ConvertResolutionStringToTuple("1280x720"));
            // A minus sign fails digits-only parsing; three parts fail the two-part check.
            Assert.Null(controller.ConvertResolutionStringToTuple("1280x-720"));
            Assert.Null(controller.ConvertResolutionStringToTuple("1280x720x60"));
        }

        [Fact]
        public void GetDisplayDeviceNameMatchesTheMonitorIdsEndIgnoringCaseAndGetMonitorHandleItsDisplay()
        {
            // Upper-casing the driver value still matches, because the suffix comparison ignores
            // case.
            Assert.True(controller.DisplayEnumMatch(Display2Driver.ToUpper(), "MONITOR\\DEF5678\\" + Display2Driver));
            Assert.Equal(Display2, controller.GetDisplayDeviceName(Display2Driver));
            Assert.NotEqual(controller.GetMonitorHandle(Display1), controller.GetMonitorHandle(Display2));
            // One extra trailing character breaks the suffix match, so no display name is found.
            Assert.Equal(String.Empty, controller.GetDisplayDeviceName(Display2Driver + "9"));
            // A display name with no monitor yields IntPtr.Zero.
            Assert.Equal(IntPtr.Zero, controller.GetMonitorHandle("\\\\.\\DISPLAY3"));
        }

        [Fact]
        public void GetVCPMonitorsInfoReadsTheCodesThatTheMonitorAnswersAndFailsForNoMonitor()
        {
            // The result is a (success, message) pair, and Display2's handle must give exactly one
            // entry in info, whose key/value pairs join, in order, to the expected text.
            Assert.True(controller.GetVCPMonitorsInfo(controller.GetMonitorHandle(Display2), out var info).operationResult);
            Assert.Equal("NativeResolutionX=2560, Model=5678, Monitor_FW_Version=205", String.Join(", ", Assert.Single(info).Select(value => value.Key + "=" + value.Value)));

            // A handle that is not a monitor gives false with the text for Win32 error 87, and
            // info comes back empty, not null.
            Assert.Equal((false, "Code: 87, Message: The parameter is incorrect."), controller.GetVCPMonitorsInfo(new IntPtr(0x9999), out info));
            Assert.Empty(info);
        }
    }
}
