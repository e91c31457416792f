/*
 * Plays the game's audio from a clip table indexed by SoundClips, using two looping sources for
 * airplane and wind and a pool of three sources for one-shot effects. Each frame the loop volumes
 * are set from the game state and current odds, while state changes swap the airplane clip and
 * fire effects. Other classes read clips and volumes through this instance.
 */
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class AudioManager : MonoSingleton<AudioManager>
{
    [Header("For Timeline Ball Hit sfx")]
    [SerializeField] private AudioSource _audioSourceBallHit;
    public float GlobalVolume { get; private set; } = 1f;

    [Header("Sound Lerp values")]
    [Tooltip("At this value of Odds/Gains, we should no longer hear the sound of the stadium crowd")]
    [SerializeField] private float _stadiumCrowdStop = 1.15f;
    [SerializeField] private float _fireCracklingStart = 1.3f;
    [Tooltip("Sound level for wind after round ends")]
    [SerializeField] private float _windSoundOnEndLevel = 0.3f;

    [SerializeField, HideInInspector] private AudioClip[] _audioLibrary;
    [SerializeField, HideInInspector] private float[] _audioVolumes;

    private RegisteredAudioSource _airplaneAudio;
    private RegisteredAudioSource _windAudio;

    /// <summary>
    /// Pool used by PlaySfx; its length is how many effects can overlap.
    /// </summary>
    AudioSource[] _sfxs = new AudioSource[3]; 

    private void RegisterSources()
    {
        _airplaneAudio = CreateRegisteredAudioSource(gameObject, SoundClips.AirplaneStart, true);
        _airplaneAudio.AudioSource.Play();

        _windAudio = CreateRegisteredAudioSource(gameObject, SoundClips.WindNoise, true);
        _windAudio.AudioSource.Play();

        for (int i = 0; i < _sfxs.Length; ++i)
        {
            _sfxs[i] = gameObject.AddComponent<AudioSource>();
        }
    }

    private void OnEnable()
    {
        // The sources are added once and kept when the manager is enabled again.
        if (_airplaneAudio == null) RegisterSources();
        GameManager.OnStateChange += OnGameStateChanged;
    }
    private void OnDisable()
    {
        GameManager.OnStateChange -= OnGameStateChanged;
    }

    private void Update()
    {
        // Runs every frame, so the volumes below are reapplied all the time, not only when the
        // state changes.
        UpdateVolumeWithFlight(GameManager.instance.Crash.currentOdds);
    }

    private void UpdateVolumeWithFlight(float gains)
    {
        switch (GameManager.instance.State)
        {
            case GameState.WaitingForSession:
                _airplaneAudio.Volume = 1f;
                _windAudio.Volume = 0f;
                break;
            case GameState.RunningSession:
                // InverseLerp from the default stop of 1.15 down to 1 is clamped to 0..1. Gains of
                // 1 give 1 and silent wind, 1.075 gives 0.5 and half wind, and 1.15 or more give 0
                // and full wind. The airplane keeps the volume set while waiting.
                float lerpValue = Mathf.InverseLerp(_stadiumCrowdStop, 1, gains);
                _windAudio.Volume = 1 - lerpValue;
                break;
            case GameState.EndedSession:
                // The airplane loop keeps playing after the round ends and is only muted here.
                _airplaneAudio.Volume = 0.0f;
                _windAudio.Volume = _windSoundOnEndLevel;
                break;
        }
    }

    private void OnGameStateChanged(GameState state)
    {
        switch(state)
        {
            case GameState.WaitingForSession:
                _airplaneAudio.SetClip(SoundClips.AirplaneStart, true);
                // SetClip stops the source, so Play must follow every clip swap.
                _airplaneAudio.AudioSource.Play();
                break;
            case GameState.RunningSession:
                Debug.Log("airplane audio changed");
                PlaySfx(SoundClips.Beep);
                _airplaneAudio.SetClip(SoundClips.AirplaneLoop, true);
                _airplaneAudio.AudioSource.Play();
                break;
            case GameState.EndedSession:
                PlaySfx(SoundClips.Whoosh);
                break;
            default:
                break;
        }
    }

    public AudioSource PlaySfx(SoundClips clip)
    {
        int n = 0;
        for (int i = 0; i < _sfxs.Length; ++i)
        {
            // Takes the first idle source; if all are busy, n stays 0 and the effect on source 0
            // is cut off.
            if (!_sfxs[i].isPlaying)
            {
                n = i;
                break;
            }
        }

        _sfxs[n].Stop();
        _sfxs[n].clip = GetClip(clip);
        _sfxs[n].volume = GetClipVolume(clip) * GlobalVolume;
        _sfxs[n].Play();

        return _sfxs[n];
    }

    public AudioClip GetClip(SoundClips clip)
    {
        // The enum value is the index, so both arrays need an entry for every SoundClips value in
        // enum order, or this throws IndexOutOfRangeException.
        return _audioLibrary[(int)clip];
    }

    public float GetClipVolume(SoundClips clip)
    {
        return _audioVolumes[(int)clip];
    }

    public RegisteredAudioSource CreateRegisteredAudioSource(GameObject obj, SoundClips clip, bool loop)
    {
        // Adds a new AudioSource component to obj on every call.
        return new RegisteredAudioSource(obj.AddComponent<AudioSource>(), clip, loop);
    }
}
