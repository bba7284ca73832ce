/*
 * Declares plain structs and enums shared by the video controller's native calls, plus the Error
 * helper that turns a Win32 error code into text. Error reads the last error recorded by a
 * P/Invoke declared with SetLastError and asks FormatMessage for the system description. Callers
 * thus get a readable status string without an exception.
 */
using System;
using System.Runtime.InteropServices;


namespace IXVEVO.Vision.HW.Cntrl.Video
{
    public struct RECT { public Int32 left, top, right, bottom; }

    public struct RectStruct
    {
        public Int32 left;
        public Int32 top;
        public Int32 right;
        public Int32 bottom;
    }

    //Monitor Capabilities and Settings
    public enum LPMC_VCP_CODE_TYPE { MC_MOMENTARY, MC_SET_PARAMETER };
    [Flags]
    public enum MC_SIZE_TYPE { MC_WIDTH, MC_HEIGHT };

    /// <summary>
    /// Each member is a single bit, so a set of supported temperatures combines with | and is
    /// tested with a bitwise and.
    /// </summary>
    [Flags]
    public enum MC_SUPPORTED_COLOR_TEMPERATURE  //Supported color temperatures
    {
        MC_SUPPORTED_COLOR_TEMPERATURE_NONE = 0x00000000,
        MC_SUPPORTED_COLOR_TEMPERATURE_4000K = 0x00000001,
        MC_SUPPORTED_COLOR_TEMPERATURE_5000K = 0x00000002,
        MC_SUPPORTED_COLOR_TEMPERATURE_6500K = 0x00000004,
        MC_SUPPORTED_COLOR_TEMPERATURE_7500K = 0x00000008,
        MC_SUPPORTED_COLOR_TEMPERATURE_8200K = 0x00000010,
        MC_SUPPORTED_COLOR_TEMPERATURE_9300K = 0x00000020,
        MC_SUPPORTED_COLOR_TEMPERATURE_10000K = 0x00000040,
        MC_SUPPORTED_COLOR_TEMPERATURE_11500K = 0x00000080
    };

    public struct RESOLUTION
    {
        public Int32 width;
        public Int32 height;
    }

    internal static class Error
    {
        const UInt32 FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
        const UInt32 FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;

        [DllImport("Kernel32.dll", EntryPoint = "FormatMessage", SetLastError = true)]
        static extern UInt32 FormatMessage(UInt32 dwFlags,
                                           IntPtr lpSource,
                                           UInt32 dwMessageId,
                                           UInt32 dwLanguageId,
                                           System.Text.StringBuilder lpBuffer,
                                           Int32 nSize,
                                           IntPtr Arguments);

        /// <summary>
        /// Reads the error code once and reuses it for both parts, so the text and the number
        /// describe the same error.
        /// </summary>
        public static (string, Int32) GetMessageCode()
        {
            Int32 errorCode = Marshal.GetLastWin32Error();
            return (GetMessage(errorCode), errorCode);
        }

        /// <summary>
        /// Must be called right after the failing P/Invoke, before any other call can replace the
        /// last-error value.
        /// </summary>
        public static string GetMessage()
        {
            return GetMessage(Marshal.GetLastWin32Error());
        }

        public static string GetMessage(Int32 errorCode)
        {
            System.Text.StringBuilder message = new System.Text.StringBuilder(string.Format("Code: {0}", errorCode));
            System.Text.StringBuilder lpMsgBuf = new System.Text.StringBuilder(512);
            // When FormatMessage finds no text it returns 0 and only the code is reported, for
            // example "Code: 5". Otherwise the result reads "Code: 5, Message: " followed by the
            // system text.
            if (FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS, IntPtr.Zero, (UInt32)errorCode, 1033, lpMsgBuf, lpMsgBuf.Capacity, IntPtr.Zero) > 0)
            {
                message.Append(", Message: ").Append(lpMsgBuf);
            }           
            return message.ToString();
        }


    }

}
