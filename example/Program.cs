/*
 * Prints each display the controller lists with its current size and all supported sizes. Given a
 * driver value and a device instance id, it then resolves the display name. With a third WxH
 * argument it also tries that size and prints the mode read back afterwards. Finally it prints
 * every property the controller gathers for that monitor.
 */
using System;
using System.Linq;
using IXVEVO.Vision.HW.Cntrl.Video;
using IXVEVO.Vision.HW.PCim;

// Arguments: <Driver value> <device instance id> [WxH]
IVideoController controller = new VideoController();
foreach (String deviceName in controller.DisplayDeviceNamesList)
{
    RESOLUTION current = controller.GetCurrentResolution(deviceName);
    String resolutions = String.Join(" ", controller.FillVideoResolutions(deviceName).Select(controller.ConvertResolutionTupleToString));
    Console.WriteLine("{0}: {1}x{2}, resolutions: {3}", deviceName, current.width, current.height, resolutions);
}
// Without both a driver value and an instance id the run ends after the listing; the size argument
// is optional.
if (args.Length < 2)
{
    return;
}

String displayName = controller.GetDisplayDeviceName(args[0]);
if (args.Length > 2)
{
    DEVMODESmall settings = new DEVMODESmall();
    Boolean answer = controller.SetResolution(displayName, args[2], ref settings);
    controller.FillDisplaySettings(displayName, ref settings);
    Console.WriteLine("SetResolution({0}): {1}; now {2}x{3}, {4} bits, {5} Hz", args[2], answer,
        settings.dmPelsWidth, settings.dmPelsHeight, settings.dmBitsPerPel, settings.dmDisplayFrequency);
}

controller.VideoDeviceName = displayName;
controller.IsMonitor = true;
controller.DeviceInstanceID = args[1];
foreach (PropertyItem property in controller.FillAllProperties())
{
    Console.WriteLine("{0}={1}", property.Name, property.Value);
}
