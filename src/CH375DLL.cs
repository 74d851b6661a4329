using System;
using System.Runtime.InteropServices;

namespace DaltaRen
{
    /// <summary>
    /// P/Invoke declarations of the CH375 USB chip's driver DLL (CH375DLL.dll, Windows only),
    /// the calls UsbWindow and SelectPage make. The DLL itself is the device's driver and is not
    /// part of this project.
    /// </summary>
    public static class CH375DLL
    {
        private const string DllName = "CH375DLL.dll";

        /// <summary>Device event passed to the notify routine: the device was plugged in.</summary>
        public const uint CH375_DEVICE_ARRIVAL = 3;
        /// <summary>Device event passed to the notify routine: the device was removed.</summary>
        public const uint CH375_DEVICE_REMOVE = 0;

        /// <summary>Called by the driver on plug and unplug with one of the event codes above.</summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void mPCH375_NOTIFY_ROUTINE(uint iEventStatus);

        /// <summary>Opens device iIndex (0..15); returns INVALID_HANDLE_VALUE (-1) on failure.</summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CH375OpenDevice(uint iIndex);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern void CH375CloseDevice(uint iIndex);

        /// <summary>VID in the low 16 bits, PID in the high 16 bits.</summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern uint CH375GetUsbID(uint iIndex);

        /// <summary>Reads up to ioLength bytes from endpoint iPipeNum; ioLength returns the count read.</summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CH375ReadEndP(uint iIndex, uint iPipeNum, byte[] oBuffer, ref uint ioLength);

        /// <summary>Writes ioLength bytes to endpoint iPipeNum; ioLength returns the count written.</summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CH375WriteEndP(uint iIndex, uint iPipeNum, byte[] iBuffer, ref uint ioLength);

        /// <summary>Sets (or with null clears) the plug/unplug notify routine; iDeviceID null means any device.</summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CH375SetDeviceNotify(uint iIndex, string iDeviceID, mPCH375_NOTIFY_ROUTINE iNotifyRoutine);
    }
}
