// Stand-in for the Windows raw-mouse device layer (RawInput_dll), which this machine lacks. The
// host plugs and unplugs mice, each under a handle, and sends their button and wheel events; each
// event is stored under an lParam and raised as OnRawInputMessage, as WM_INPUT would be.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RawInput_dll
{
    public enum InputType : uint { RIM_TYPEMOUSE = 0, RIM_TYPEKEYBOARD = 1, RIM_TYPEHID = 2 }

    public enum MOUSE : ushort
    {
        MOUSE_LEFT_BUTTON_DOWN = 0x0001,
        MOUSE_LEFT_BUTTON_UP = 0x0002,
        MOUSE_RIGHT_BUTTON_DOWN = 0x0004,
        MOUSE_RIGHT_BUTTON_UP = 0x0008,
        MOUSE_MIDDLE_BUTTON_DOWN = 0x0010,
        MOUSE_MIDDLE_BUTTON_UP = 0x0020,
        MOUSE_WHEEL = 0x0400,
    }

    public static class NativeConstants
    {
        public const uint RIM_TYPEMOUSE = 0;
        public const ushort RI_MOUSE_LEFT_BUTTON_DOWN = 0x0001;
        public const ushort RI_MOUSE_LEFT_BUTTON_UP = 0x0002;
        public const ushort RI_MOUSE_RIGHT_BUTTON_DOWN = 0x0004;
        public const ushort RI_MOUSE_RIGHT_BUTTON_UP = 0x0008;
        public const ushort RI_MOUSE_MIDDLE_BUTTON_DOWN = 0x0010;
        public const ushort RI_MOUSE_MIDDLE_BUTTON_UP = 0x0020;
        public const ushort RI_MOUSE_WHEEL = 0x0400;
    }

    public struct Rawinputheader
    {
        public uint dwType;
        public uint dwSize;
        public IntPtr hDevice;
        public IntPtr wParam;
    }

    public struct Rawmouse
    {
        public ushort usFlags;
        public ushort usButtonFlags;
        public ushort usButtonData;
        public uint ulRawButtons;
        public int lLastX;
        public int lLastY;
        public uint ulExtraInformation;
    }

    public struct RawData
    {
        public Rawmouse mouse;
    }

    public struct InputData
    {
        public Rawinputheader header;
        public RawData data;
    }

    public struct Rawinputdevicelist
    {
        public IntPtr hDevice;
        public uint dwType;
    }

    public static class InputRedirector
    {
        public static event Action<nint> OnRawInputMessage;
        public static event Action OnDeviceChange;

        internal static void RaiseInput(nint lParam) => OnRawInputMessage?.Invoke(lParam);
        internal static void RaiseDeviceChange() => OnDeviceChange?.Invoke();
    }

    public static class RawInputHelperFunctions
    {
        static readonly Dictionary<nint, InputData> _messages = new();
        static readonly List<nint> _devices = new();
        static nint _nextLParam = 1;

        /// <summary>
        /// In this stub, events stay stored under their lParam, and an lParam that was never sent
        /// gives a zeroed InputData. Windows' GetRawInputData instead reads the data behind a
        /// WM_INPUT lParam from the system.
        /// </summary>
        public static InputData GetRawInputData(nint lParam) => _messages.TryGetValue(lParam, out var data) ? data : default;

        public static Rawinputdevicelist[] GetListOfDevices() =>
            _devices.Select(h => new Rawinputdevicelist { hDevice = h, dwType = (uint)InputType.RIM_TYPEMOUSE }).ToArray();

        /// <summary>
        /// In this stub, the device path is built from the handle alone, so each handle always gets
        /// the same name. Windows raw input asks the system for the device's interface path.
        /// </summary>
        public static string GetRawDeviceName(nint hDevice) => $@"\\?\HID#VID_046D&PID_C{(long)hDevice:X3}#{(long)hDevice}&0&0000#{{378de44c-56ef-11d1-bc8c-00a0c91e6bf6}}";

        #region Host
        /// <summary>Plugs a mouse in under this handle (once) and tells the listeners.</summary>
        public static void Plug(nint hDevice)
        {
            if (_devices.Contains(hDevice)) return;
            _devices.Add(hDevice);
            InputRedirector.RaiseDeviceChange();
        }

        public static void Unplug(nint hDevice)
        {
            if (_devices.Remove(hDevice)) InputRedirector.RaiseDeviceChange();
        }

        /// <summary>One mouse event: button flags and, for the wheel, its signed delta.</summary>
        public static void Send(nint hDevice, ushort buttonFlags, short buttonData = 0)
        {
            Plug(hDevice);
            nint lParam = _nextLParam++;
            var data = new InputData { header = new Rawinputheader { dwType = NativeConstants.RIM_TYPEMOUSE, hDevice = hDevice } };
            data.data.mouse.usButtonFlags = buttonFlags;
            data.data.mouse.usButtonData = unchecked((ushort)buttonData);
            _messages[lParam] = data;
            InputRedirector.RaiseInput(lParam);
        }
        #endregion
    }
}
