using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Timeline behaviour that keeps jumping the bound director back to SkipToTime, so the cutscene
/// ends in step with the round countdown.
/// </summary>
[System.Serializable]
public class TimeControlBehaviour : PlayableBehaviour
{
    public float SkipToTime;
    public float MaxTime = 3.5167f;
    public float SkipTime = 2.5833f;
    public float MaxSpeedFactor = 1.5f;

    private TimeControlState _state;
    private int _skips;

    public enum TimeControlState
    {
        FreeSkipping,
        FixedSkipping,
        Locked
    }

    /// <summary>
    /// FreeSkipping jumps back every frame. FixedSkipping jumps _skips more times and then locks.
    /// Locked lets the timeline play until its root playable is done.
    /// </summary>
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
         var playableDirector = playerData as PlayableDirector;

        if (GameManager.instance != null)
        {
            switch (_state)
            {
                case TimeControlState.FreeSkipping:
                    playableDirector.time = SkipToTime;
                    break;

                case TimeControlState.FixedSkipping:
                    playableDirector.time = SkipToTime;
                    _skips--;
                    if(_skips < 1)
                    {
                        _state = TimeControlState.Locked;
                    }
                    break;
                case TimeControlState.Locked:
                    if(playable.GetGraph().GetRootPlayable(0).IsDone())
                    {
                        _state = TimeControlState.FreeSkipping;
                    }
                    break;
            }
            // This is recomputed on every frame that is still FreeSkipping once 6 seconds or less
            // remain, and FindBestJuggleCycle also sets the state. With no countdown left there is
            // nothing to match, so the cutscene keeps skipping.
            if(_state == TimeControlState.FreeSkipping && GameManager.instance.Crash.timerCountdown <= 6f && GameManager.instance.Crash.timerCountdown > 0)
            {
                _skips = FindBestJuggleCycle(playableDirector, GameManager.instance.Crash.timerCountdown);
            }
        }
    }

    /// <summary>
    /// Returns at which skip cycle match up with countdown.
    /// Changes playable speed to match up countdowns with skip cycle.
    /// </summary>
    private int FindBestJuggleCycle(PlayableDirector playDir, float countdownTime)
    {
        int retVal = 0;
        float minV = float.MaxValue;

        // Tries 0 to 6 extra loops and keeps the count whose required speed is closest to 1.
        for (int i = 0; i < 7; i++)
        {
            // The timeline seconds left for i extra loops, divided by the countdown, is the speed
            // needed. Example: SkipToTime 1, time 2.5833, countdown 6, i 2 gives (0.9334 + 3.1666
            // + 0 + 0.1) / 6 = 0.70.
            float v = (MaxTime - SkipTime + (SkipTime - SkipToTime) * i + (SkipTime - (float)playDir.time) + 0.1f) / countdownTime;
            if (Mathf.Abs(v - 1) < Mathf.Abs(minV - 1))
            {
                minV = v;
                retVal = i;
            }
        }

        _state = retVal == 0 ? TimeControlState.Locked : TimeControlState.FixedSkipping;
        playDir.playableGraph.GetRootPlayable(0).SetSpeed(minV);
        return retVal;
    }
}
