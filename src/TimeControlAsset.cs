using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Clip of a TimeControlTrack; each clip plays its own copy of the template behaviour.
/// </summary>
[System.Serializable]
public class TimeControlAsset : PlayableAsset
{
    public TimeControlBehaviour template = new TimeControlBehaviour();

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        return ScriptPlayable<TimeControlBehaviour>.Create(graph, template);
    }
}
