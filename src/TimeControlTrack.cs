/*
 * Timeline track that binds a PlayableDirector and holds TimeControlAsset clips.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

[TrackBindingType(typeof(PlayableDirector))]
[TrackClipType(typeof(TimeControlAsset))]
public class TimeControlTrack : TrackAsset
{
}
