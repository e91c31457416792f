/*
 * Wraps an AudioSource with a clip id. Its effective volume is the relative Volume times that
 * clip's table volume times the global volume.
 */
using UnityEngine;

public class RegisteredAudioSource
{
    public AudioSource AudioSource;
    private float _vol;

    public float Volume
    {
        get
        {
            return _vol;
        }
        set
        {
            _vol = value;
            // For example, 0.5 × 0.8 × 1 gives 0.4.
            AudioSource.volume = _vol * AudioManager.instance.GetClipVolume(_clip) * AudioManager.instance.GlobalVolume;
        }
    }

    private SoundClips _clip;

    public RegisteredAudioSource(AudioSource audioSource, SoundClips clip, bool loop = false)
    {   
        AudioSource = audioSource; 
        _clip = clip;
        AudioSource.clip = AudioManager.instance.GetClip(_clip);
        AudioSource.loop = loop;
        Volume = 1.0f;
    }

    public void SetClip(SoundClips clip, bool loop = false)
    {
        AudioSource.Stop();
        // _clip is left unchanged, so the volume lookup keeps using the clip given to the
        // constructor.
        AudioSource.clip = AudioManager.instance.GetClip(clip);
        AudioSource.loop = loop;
    }

    private void UpdateGlobalVolume(float globalVol)
    {
        AudioSource.volume = _vol * AudioManager.instance.GetClipVolume(_clip) * globalVol;
    }
}
