using UnityEngine;

/// <summary>
/// Keeps the screen size and full-screen flag in PlayerPrefs and applies them at start.
/// </summary>
public static class Resolutions
{
    /// <summary>
    /// The first run stores the current screen; every run applies what is stored.
    /// </summary>
    public static void LoadResolutionSettings(string firstSetupKey)
    {
        if (PlayerPrefs.GetInt(firstSetupKey, 0) == 0)
        {
            PlayerPrefs.SetString(GameManager.ResKey, Screen.width + "x" + Screen.height);
            PlayerPrefs.SetInt(GameManager.FullScreenKey, Screen.fullScreen ? 1 : 0);
            PlayerPrefs.SetInt(firstSetupKey, 1);
        }

        string[] resolution = PlayerPrefs.GetString(GameManager.ResKey).Split('x');
        Screen.SetResolution(int.Parse(resolution[0]), int.Parse(resolution[1]), PlayerPrefs.GetInt(GameManager.FullScreenKey) == 1);
    }
}
