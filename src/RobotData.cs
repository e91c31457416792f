/// <summary>
/// Holds the flight path handed to RobotController. The X and Y1 values are rescaled in place on
/// the copy the controller receives.
/// </summary>
[System.Serializable]
public struct RobotData
{
    //Control points and end points. 
    //Y1, Y2 are relative, i.e. positibe to the top and negative to the bottom
    //X1, X2 are absolute distances from the center of the screen.
    public float Y1;
    /// <summary>
    /// D1 and D2 are passed to the curve as the end derivatives that pair with Y1 and Y2.
    /// </summary>
    public float D1;
    public float Y2;
    public float D2;
    public float X1;
    public float X2;
    public bool Background;
    public float Amount;


    public RobotData(float y1, float d1, float y2, float d2, float x1, float x2, float amount, bool background)
    {
        Y1 = y1;
        D1 = d1;
        Y2 = y2;
        D2 = d2;
        X1 = x1;
        X2 = x2;
        Background = background;
        Amount = amount;
    }
}
