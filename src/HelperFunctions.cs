using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

using UnityEngine;
using System.Collections;

using PhysicalAddress = System.Net.NetworkInformation.PhysicalAddress;
using Unity.Mathematics;

public static class HelperFunctions
{
    /// <summary>
    /// Fade from min to max value for given duration and every frame call FadeTemplate delegate func with current value.
    /// </summary>
    public async static void Fade(float min, float max, float duration, FadeTemplate fadeFunc)
    {
        float time = 0f;
        // A duration of zero or less skips the loop and applies only max.
        while (time < duration)
        {
            fadeFunc(Mathf.Lerp(min, max, time / duration));
            time += Time.deltaTime;
            if (GameManager.OnQuitCancellationToken.IsCancellationRequested)
                return;
            await Task.Yield();
        }
        fadeFunc(max);
    }

    /// <summary>
    /// Awaitable version of Fade method
    /// </summary>
    public async static Task Fade_(float min, float max, float duration, FadeTemplate fadeFunc)
    {
        float time = 0f;
        while (time < duration)
        {
            fadeFunc(Mathf.Lerp(min, max, time / duration));
            time += Time.deltaTime;
            if (GameManager.OnQuitCancellationToken.IsCancellationRequested)
                return;
            await Task.Yield();
        }
        fadeFunc(max);
    }

    /// <summary>
    /// Coroutine version of Fade method with callback
    /// </summary>
    public static IEnumerator Fade_c(float min, float max, float duration, FadeTemplate fadeFunc, Action OnCompleted)
    {
        float time = 0f;
        while (time < duration)
        {
            fadeFunc(Mathf.Lerp(min, max, time / duration));
            time += Time.deltaTime;
            yield return null;
        }
        fadeFunc(max);
        OnCompleted();
    }

    /// <summary>
    /// Use position to spawn deterministic random colors.
    /// </summary>
    public static Color RandomColorGen(float pos, Vector3 seed)
    {
        Vector3 PLANE = new(12.23233f, 17.233f, 22.73773f);
        // frac(sin(x)) puts each channel in [0,1). The same pos and seed always give the same
        // color.
        float f(float x) => math.frac(Mathf.Sin(x));

        seed += Vector3.one * pos;

        seed = new Vector3(seed.x * PLANE.x, seed.y * PLANE.y, seed.z * PLANE.z);

        return new Color(f(seed.x), f(seed.y), f(seed.z), 1f);
    }

    /// <summary>
    /// Does not clamp.
    /// Method scales the rgb part so its magnitude is 0.5 and sets alpha to 1.
    /// </summary>
    public static Color ScaleColorDown(Color col)
    {
        Vector3 v3 = new(col.r, col.g, col.b);
        col /= (v3.magnitude * 2f);
        col.a = 1f;
        return col;
    }

    /// <summary>
    /// Rounds number up to passed decimal places in string format.
    /// Useful for displaying rounded float with consistent digit count
    /// Given zeroes are not trimmed.
    /// </summary>
    public static string RoundFloatToString(this float no, int decimalPlaces)
    {
        // Math.Round defaults to rounding halves to even. Example: 3.5 with 2 places gives "3.5",
        // then 1+1+2-3 = 1 zero is added, giving "3.50". For 3 the count is 3, so "." is added
        // first, giving "3.00". Digits are counted on the rounded value, and a value below 1 still
        // prints its leading 0, so 9.999 gives "10.00" and 0.5 gives "0.50".
        string retVal = (Math.Round(no, decimalPlaces)).ToString();

        int desDigits = Math.Max(1, GetNoOfDigits((float)Math.Round(no, decimalPlaces))) + 1 + decimalPlaces - retVal.Length;

        if (desDigits == decimalPlaces + 1)
        {
            retVal += ".";
            desDigits--;
        }
        for (int i = 0; i < desDigits; i++)
        {
            retVal += '0';
        }

        return retVal;
    }

    static private int GetNoOfDigits(float no)
    {
        int count = 0;
        // Counts integer digits. Values below 1, including 0 and negatives, give 0.
        while (no >= 1)
        {
            no /= 10f;
            count++;
        }
        return count;
    }

    /// <summary>
    /// Returns local IPv4 address.
    /// </summary>
    public static string GetLocalIPAddress()
    {
        // Returns the first IPv4 address from the host's DNS entry and throws if there is none.
        var host = Dns.GetHostEntry(Dns.GetHostName());
        foreach (var ip in host.AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                return ip.ToString();
            }
        }
        throw new Exception("No network adapters with an IPv4 address in the system!");
    }

    /// <summary>
    /// Returns Mac address of local network adapter 
    /// which has IPv4 address equal to the one which was returned by the GetLocalIPAddress() method above.
    /// </summary>
    public static string GetMacAddress()
    {
        // This can throw via GetLocalIPAddress. A missing match yields the fallback text instead.
        string ipAdr = GetLocalIPAddress();

        foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
        {
            PhysicalAddress address = netInterface.GetPhysicalAddress();
            foreach (UnicastIPAddressInformation ip in netInterface.GetIPProperties().UnicastAddresses)
            {
                if (ip.Address.ToString() == ipAdr)
                {
                    return address.ToString();
                }
            }
        }
        return "error fetching mac address";
    }

    /// <summary>
    /// Given a desired width, returns scale factor compared to current resolution.
    /// Useful for tinkering with resolution dependent features like particle systems, etc.
    /// </summary>
    public static float ScreenWidthScale(float width = 1920f)
    {
        return Screen.width / width;
    }

    /// <summary>
    /// Returns the inverse of ScreenWidthScale
    /// </summary>
    public static float InvScreenWidthScale(float width = 1920f)
    {
        return width / Screen.width;
    }

    /// <summary>
    /// Shifts left by step, and the last step entries keep their old values. Example: [1,2,3,4]
    /// with step 1 becomes [2,3,4,4]. A negative step counts as 0.
    /// </summary>
    public static void ShiftArray(this float[] A, int step)
    {
        step = step < 0 ? 0 : step;
        for (int i = 0; i < A.Length - step; i++)
        {
            A[i] = A[i + step];
        }
    }
}
