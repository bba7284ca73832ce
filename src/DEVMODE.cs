/*
 * Declares managed mirrors of display-mode structures for native display calls. DEVMODE reproduces
 * the full native layout field by field, and POINTL is the coordinate pair nested inside it.
 * DEVMODESmall keeps only the width, height, colour depth and refresh rate that callers exchange
 * through the controller's ref parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace IXVEVO.Vision.HW.Cntrl.Video
{
    public struct POINTL
    {
        public Int32 x;
        public Int32 y;
    }

    /// <summary>
    /// Holds only the four values that FillDisplaySettings and SetResolution pass back and forth by
    /// ref; unlike DEVMODE it carries no MarshalAs attributes.
    /// </summary>
    public struct DEVMODESmall
    {
        public Int32 dmPelsWidth;
        public Int32 dmPelsHeight;
        public Int32 dmBitsPerPel;
        public Int32 dmDisplayFrequency;
    }

    /// <summary>
    /// Fields are marshalled in declaration order, so their order and MarshalAs sizes fix the byte
    /// offset of every later field; inserting, removing or resizing one shifts all that follow.
    /// </summary>
    public struct DEVMODE
    {
        /// <summary>
        /// With no CharSet given, the struct marshals strings as ANSI, so this is a fixed
        /// 32-character buffer and longer names are truncated.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;

        [MarshalAs(UnmanagedType.U2)]
        public Int16 dmSpecVersion;

        [MarshalAs(UnmanagedType.U2)]
        public Int16 dmDriverVersion;

        [MarshalAs(UnmanagedType.U2)]
        public Int16 dmSize;

        [MarshalAs(UnmanagedType.U2)]
        public Int16 dmDriverExtra;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 dmFields;

        public POINTL dmPosition;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 dmDisplayOrientation;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 dmDisplayFixedOutput;

        [MarshalAs(UnmanagedType.I2)]
        public Int16 dmColor;

        [MarshalAs(UnmanagedType.I2)]
        public Int16 dmDuplex;

        [MarshalAs(UnmanagedType.I2)]
        public Int16 dmYResolution;

        [MarshalAs(UnmanagedType.I2)]
        public Int16 dmTTOption;

        [MarshalAs(UnmanagedType.I2)]
        public Int16 dmCollate;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;

        [MarshalAs(UnmanagedType.U2)]
        public Int16 dmLogPixels;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 dmBitsPerPel;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 dmPelsWidth;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 dmPelsHeight;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 dmDisplayFlags;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 dmDisplayFrequency;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 dmICMMethod;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 dmICMIntent;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 dmMediaType;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 dmDitherType;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 dmReserved1;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 dmReserved2;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 dmPanningWidth;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 dmPanningHeight;
    }
}
