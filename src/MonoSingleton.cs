using UnityEngine;

/// <summary>
/// Base for the scene's single managers. The subclasses declare their own Awake, so instance
/// looks the scene's object up on first use, and again once that object is destroyed.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T _instance;

    public static T instance
    {
        get
        {
            if (_instance == null)
                _instance = FindFirstObjectByType<T>();
            return _instance;
        }
    }
}
