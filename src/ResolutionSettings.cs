using System;
using UnityEngine;

/// <summary>
/// Settings page entry that switches the player cards between a constant aspect ratio and free
/// stretching.
/// </summary>
public class ResolutionSettings : MonoBehaviour
{
    public static event Action<bool> playerCardRatioBehaviourChanged;

    /// <summary>
    /// The cards' fitters start enabled, so the ratio starts constant.
    /// </summary>
    private bool _constantRatio = true;

    /// <summary>
    /// Flips the ratio behaviour of every card and mirrors it on the tick mark.
    /// </summary>
    public void Toggle(GameObject tick)
    {
        _constantRatio = !_constantRatio;
        playerCardRatioBehaviourChanged?.Invoke(_constantRatio);
        tick.SetActive(_constantRatio);
    }
}
