/*
 * Declares a settable device instance id through an interface and an abstract base, plus a base
 * code, 4000, that WinApiEngine adds to its log codes.
 */
using System;

namespace IXVEVO.Vision.HW.Cntrl
{
    public interface IControllerProvider
    {
        String DeviceInstanceID { get; set; }
    }

    public abstract class ControllerProvider : IControllerProvider
    {
        public String DeviceInstanceID { get; set; }
    }

    public static class RtnCVidCntrl
    {
        public const Int32 Code = 4000;
    }
}
