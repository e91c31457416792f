// Stand-in for the Unity engine (see Engine.cs): a Timeline of TrackAsset clips played by a
// PlayableDirector. Each frame the director's time advances by deltaTime x the root playable's
// speed (held at the end) and every clip under the time has its behaviour's ProcessFrame called
// with the director as playerData.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Playables
{
    public struct FrameData { }

    public class PlayableBehaviour
    {
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        internal PlayableBehaviour Copy() => (PlayableBehaviour)MemberwiseClone();
    }

    internal class PlayableNode
    {
        public double speed = 1;
        public PlayableBehaviour behaviour;
        public Func<bool> done = () => false;
    }

    public struct Playable
    {
        internal PlayableNode node;
        internal PlayableGraph graph;
        public PlayableGraph GetGraph() => graph;
        public bool IsDone() => node.done();
        public void SetSpeed(double value) => node.speed = value;
        public double GetSpeed() => node.speed;
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        internal Playable playable;
        /// <summary>Copies the template, as Unity's serializer does.</summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template) =>
            new() { playable = new Playable { graph = graph, node = new PlayableNode { behaviour = (template ?? new T()).Copy() } } };
        public static implicit operator Playable(ScriptPlayable<T> p) => p.playable;
    }

    public struct PlayableGraph
    {
        internal PlayableDirector director;
        /// <summary>
        /// The index is ignored and the director's root is always returned, whereas Unity returns
        /// the graph's root playable at that index.
        /// </summary>
        public Playable GetRootPlayable(int index) => director._root;
    }

    public class PlayableAsset : Object
    {
        public virtual Playable CreatePlayable(PlayableGraph graph, GameObject owner) => default;
    }

    public class PlayableDirector : Behaviour
    {
        public Timeline.TimelineAsset playableAsset;
        public double time;
        internal Playable _root;
        readonly List<(Timeline.TimelineClip clip, Playable playable)> _playables = new();
        bool _playing;

        public PlayableGraph playableGraph => new() { director = this };

        public void Play()
        {
            _root = new Playable { graph = playableGraph, node = new PlayableNode { done = () => time >= playableAsset.duration } };
            _playables.Clear();
            foreach (var clip in playableAsset.Tracks.SelectMany(t => t.Clips))
                _playables.Add((clip, clip.asset.CreatePlayable(playableGraph, gameObject)));
            time = 0;
            _playing = true;
        }

        internal override void Tick()
        {
            if (!_playing) return;
            time = Math.Min(playableAsset.duration, time + Time.deltaTime * _root.GetSpeed());
            foreach (var (clip, playable) in _playables.ToList())
                if (time >= clip.start && time <= clip.start + clip.duration)
                    playable.node.behaviour.ProcessFrame(playable, new FrameData(), this);
        }
    }
}

namespace UnityEngine.Timeline
{
    using UnityEngine.Playables;

    public class TimelineClip
    {
        public PlayableAsset asset;
        public double start, duration;
    }

    public class TrackAsset : PlayableAsset
    {
        public readonly List<TimelineClip> Clips = new();
        public TimelineClip CreateClip<T>(T asset, double start, double duration) where T : PlayableAsset
        {
            var clip = new TimelineClip { asset = asset, start = start, duration = duration };
            Clips.Add(clip);
            return clip;
        }
    }

    public class TimelineAsset : PlayableAsset
    {
        public readonly List<TrackAsset> Tracks = new();
        public double duration;
        public T CreateTrack<T>() where T : TrackAsset, new()
        {
            var track = new T();
            Tracks.Add(track);
            return track;
        }
    }

    [AttributeUsage(AttributeTargets.Class)] public class TrackBindingTypeAttribute : Attribute { public TrackBindingTypeAttribute(Type type) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class TrackClipTypeAttribute : Attribute { public TrackClipTypeAttribute(Type type) { } }
}
