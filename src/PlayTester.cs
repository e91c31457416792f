/*
 * Fakes one mouse device with raw-input records and raises the static Click event with a left- or
 * right-button-down record. A countdown set by SetClickCounter fires a single left click when it
 * runs out.
 */
using System;
using UnityEngine;
public class PlayTester
{
    public RawInput_dll.InputData Data { get; private set; }
    private float _clickCounter = 0f;
    public static event Action<RawInput_dll.InputData> Click;

    public PlayTester(IntPtr hID)
    {
        Data = new RawInput_dll.InputData() { header = new RawInput_dll.Rawinputheader() { dwType = RawInput_dll.NativeConstants.RIM_TYPEMOUSE, hDevice = hID } };
    }

    public void LeftClick()
    {
        var clickdata = Data;
        clickdata.data.mouse.usButtonFlags = RawInput_dll.NativeConstants.RI_MOUSE_LEFT_BUTTON_DOWN; // Mouse left unit press
        Click?.Invoke(clickdata);
    }

    public void RightClick()
    {
        var clickdata = Data;
        clickdata.data.mouse.usButtonFlags = RawInput_dll.NativeConstants.RI_MOUSE_RIGHT_BUTTON_DOWN; //Mouse right unit press
        Click?.Invoke(clickdata);
    }

    public void SetClickCounter(float clickCounter)
    {
        _clickCounter = clickCounter;
    }

    public void UpdateClickCounter()
    {
        // Fires only on the frame the counter crosses zero. With 0.01 left and a 0.016 frame it
        // clicks and drops to -0.006, then stays negative, so it won't repeat until
        // SetClickCounter is called again.
        if (_clickCounter > 0f)
        {
            if (_clickCounter - Time.deltaTime <= 0f)
            {
                LeftClick();
            }
        }

        _clickCounter -= Time.deltaTime;
    }
}
