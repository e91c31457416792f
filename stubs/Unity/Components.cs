// Stand-in for the Unity engine (see Engine.cs): the UI, rendering, audio, animation and particle
// components the scripts use. They hold their state for the host to read; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Component state sits in plain fields for the host to read back, and animators fire their
    /// clip events from the engine's per-frame Tick.
    /// </summary>
    public class Material : Object
    {
        readonly Dictionary<string, float> _floats = new();
        readonly Dictionary<string, Vector3> _vectors = new();
        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out var v) ? v : 0;
        public void SetVector(string name, Vector3 value) => _vectors[name] = value;
    }

    public class Sprite : Object { }

    public class AudioClip : Object
    {
        /// <summary>
        /// Every clip lasts one second here, where Unity reads the length from the audio data.
        /// </summary>
        public float length = 1f;
    }

    public class SpriteRenderer : Behaviour
    {
        public Color color = Color.white;
        Material _material;
        /// <summary>This renderer's own material, made on first use as Unity does.</summary>
        public Material material => _material ??= new Material { name = gameObject.name + " (Instance)" };
    }

    public class Camera : Behaviour
    {
        public float nearClipPlane = 0.3f;
        /// <summary>
        /// Gives the first active camera made, with no check for the MainCamera tag that Unity's
        /// Camera.main requires.
        /// </summary>
        public static Camera main => Engine.Find<Camera>();
        /// <summary>World units are screen pixels here.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Drops z and ignores the camera, where Unity projects the point through it.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => worldPoint;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop;
        bool _playing;
        float _startTime;

        public bool isPlaying => _playing && (loop || clip == null || Time.time - _startTime < clip.length);
        public void Play() { _playing = true; _startTime = Time.time; }
        public void Stop() => _playing = false;
    }

    /// <summary>Triggers and bools; a trigger may carry a clip whose events call methods by name
    /// on the components of this object, as animation events do.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, (float time, string method)[]> _clips = new();
        readonly Dictionary<string, bool> _bools = new();
        readonly List<(float at, string method)> _pending = new();
        public readonly List<string> Triggered = new();

        public void AddClip(string trigger, params (float time, string method)[] events) => _clips[trigger] = events;
        public void SetBool(string name, bool value) => _bools[name] = value;
        public bool GetBool(string name) => _bools.TryGetValue(name, out var v) && v;

        public void SetTrigger(string name)
        {
            Triggered.Add(name);
            if (_clips.TryGetValue(name, out var events))
                _pending.AddRange(events.Select(e => (Time.time + e.time, e.method)));
        }

        internal override void Tick()
        {
            foreach (var e in _pending.Where(e => e.at <= Time.time).OrderBy(e => e.at).ToList())
            {
                _pending.Remove(e);
                foreach (var c in gameObject._components.OfType<MonoBehaviour>().ToList()) Engine.SendMessage(c, e.method);
            }
        }
    }

    public class ParticleSystem : Component
    {
        Color _startColor = Color.white;
        public int PlayCount;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Only flags and counts: nothing is emitted, and isPlaying never turns false again, where
        /// Unity stops a non-looping system after its duration.
        /// </summary>
        public void Play() { isPlaying = true; PlayCount++; }

        public MainModule main => new(this);

        public struct MainModule
        {
            readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            public Color startColor { get => _system._startColor; set => _system._startColor = value; }
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
        public int fillOrigin;
    }

    public class AspectRatioFitter : Behaviour { }

    public class ContentSizeFitter : Behaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;

        /// <summary>Sizes the object to its text: half the font size a character.</summary>
        public void SetLayoutHorizontal()
        {
            var text = GetComponent<TMPro.TMP_Text>();
            if (text != null && horizontalFit != FitMode.Unconstrained)
                text.rectTransform.sizeDelta = new Vector2((text.text ?? "").Length * text.fontSize / 2, text.rectTransform.sizeDelta.y);
        }
    }
}

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 36;
        public float alpha { get => color.a; set => color.a = value; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke()
        {
            foreach (var call in _listeners.ToList()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Nothing of this namespace is called; it only has to exist.</summary>
    public interface IEventSystemHandler { }
}

namespace UnityEngine.Audio
{
    /// <summary>Nothing of this namespace is called; it only has to exist.</summary>
    public class AudioMixerGroup : Object { }
}

namespace Coffee.UIExtensions
{
    using UnityEngine;

    public class UIParticle : Behaviour
    {
        public List<ParticleSystem> particles = new();
        public RectTransform rectTransform => (RectTransform)transform;
    }
}
