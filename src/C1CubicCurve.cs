using UnityEngine;

/// <summary>
/// Cubic a t³ + b t² + c t + d that has value y1 and slope d1 at t1, and value y2 and slope d2 at
/// t2.
/// </summary>
public class C1CubicCurve
{
    private float a;        // cubic function a
    private float b;        // cubic function b
    private float c;        // cubic function c
    private float d;        // cubic function d

    public float y1;
    public float d1;
    public float t1;
    public float y2;
    public float d2;
    public float t2;

    public float A { get => a; }    // cubic function a
    public float B { get => b; }    // cubic function b
    public float C { get => c; }    // cubic function c
    public float D { get => d; }    // cubic function d

    /// <summary>
    /// Calculate cofficients for a C1Cubic curve using the 
    /// member variables y1,y2,d1,d2,t1,t2
    /// </summary>
    public void CalculateCoefficients()
    {
        float t1_2 = t1 * t1;
        float t2_2 = t2 * t2;
        float t1_3 = t1 * t1 * t1;
        float t2_3 = t2 * t2 * t2;

        float v = t1_3 - t2_3 - 3.0f * t1_2 * (t1 - t2);
        float r = t1_2 - t2_2 - 2.0f * t1 * (t1 - t2);
        float n = 2.0f * (t1 - t2);
        float m = 3.0f * (t1_2 - t2_2);

        // Closed-form solve of the four conditions. Example: t 0..1, y 0 to 1, slopes 0 gives a
        // -2, b 3, c 0, d 0. With t1 equal to t2, n is zero and the result is not finite.
        a = ((y1 - y2 - d1 * (t1 - t2)) * n - r * (d1 - d2)) / (v * n - r * m);
        b = (d1 - d2 - a * m) / n;
        c = d1 - 3 * a * t1_2 - 2 * b * t1;
        d = y1 - a * t1_3 - b * t1_2 - c * t1;
    }

    /// <summary>
    /// Calculate cofficients for a C1Cubic curve using the 
    /// arguments Y1,Y2,D1,D2 as the values y1,y2,d1,d2
    /// </summary>
    /// <param name="Y1"></param>
    /// <param name="D1"></param>
    /// <param name="Y2"></param>
    /// <param name="D2"></param>
    public void CalculateCoefficients(float Y1, float D1, float Y2, float D2)
    {
        // t1 and t2 are left as they are.
        y1 = Y1;
        y2 = Y2;
        d1 = D1;
        d2 = D2;

        CalculateCoefficients();
    }
    /// <summary>
    /// Default range t 0 to 1. The coefficients stay zero until calculated.
    /// </summary>
    public C1CubicCurve()
    {
        t1 = 0.0f;
        t2 = 1.0f;
    }
    public C1CubicCurve(float Y1, float D1, float Y2, float D2)
    {
        y1 = Y1;
        y2 = Y2;
        d1 = D1;
        d2 = D2;
        t1 = 0.0f;
        t2 = 1.0f;

        CalculateCoefficients();
    }
    public C1CubicCurve(float Y1, float D1, float Y2, float D2, float T1, float T2)
    {
        y1 = Y1;
        y2 = Y2;
        d1 = D1;
        d2 = D2;
        t1 = T1;
        t2 = T2;

        CalculateCoefficients();
    }

    public float GetValAt(float t)
    {
        return a * t * t * t + b * t * t + c * t + d;
    }
}
