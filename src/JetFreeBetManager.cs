/*
 * Plays the free-bet sequence. A jet stream slides in with a wobble, lines up with the letter
 * nearest the winning player, drops that letter onto the player's panel and shatters it. The free
 * bet is then applied and the stream is reset. CurrentFreeBet holds the bet only while the
 * sequence runs and is default otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using Coffee.UIExtensions;

public class JetFreeBetManager : MonoBehaviour
{
    [SerializeField] private RectTransform _jetStream;
    [SerializeField] private LetterSway _letterSway;
    [SerializeField] private UIParticle _explosion;
    [SerializeField] private float _offsetNoiseScale = 0.01f;
    [SerializeField] private float _offsetDisplacement = 0.01f;
    [SerializeField] private float _animSpeed = 1f;
    [SerializeField] private float _firstStageDur = 4f;
    [Header("Timing and Animation")]
    [SerializeField] private float _xTarget;
    [SerializeField] private float _xIni;
    public FreeBet CurrentFreeBet { get; private set; }
    
    private void OnEnable()
    {
        PlayerManager.OnFreeBet += OnFreeBet;
    }

    private void OnDisable()
    {
        PlayerManager.OnFreeBet -= OnFreeBet;
    }

    void Start()
    {
        _letterSway.SetIniPos();
    }

    void Update()
    {

    }

    private async void OnFreeBet(Player player, FreeBet freeBet)
    {
        CurrentFreeBet = freeBet;
        _jetStream.gameObject.SetActive(true);
        AudioSource sfx = AudioManager.instance.PlaySfx(SoundClips.FreebetEntry);
        await HelperFunctions.Fade_
        (
            0, 1, 
            _firstStageDur, 
            new FadeTemplate((t) =>
            {
                // Perlin noise is shifted down by 0.5 to centre it on zero, then scaled by
                // _offsetDisplacement, so the target jitters slightly to either side of _xTarget.
                float noise = Mathf.PerlinNoise1D(Time.time * _offsetNoiseScale) - 0.5f;
                noise *= _offsetDisplacement;
                Vector2 anchorPos = _jetStream.anchoredPosition;
                // Lerping from the current position by deltaTime * _animSpeed each frame eases
                // toward the target rather than moving at a fixed speed; this stage does not use
                // the fade's t.
                anchorPos.x = Mathf.Lerp(anchorPos.x, _xTarget + noise, Time.deltaTime * _animSpeed);
                _jetStream.anchoredPosition = anchorPos;
            })
        );

        (int index, float offset) = _letterSway.FindClosest(player);

        float currentPos = _jetStream.anchoredPosition.x;
        await HelperFunctions.Fade_
        (
            0, 1,
            2f,
            new FadeTemplate((t) =>
            {
                Vector2 anchorPos = _jetStream.anchoredPosition;
                // The lerp starts from the position captured before this stage, so the stream ends
                // offset lower on x than where the first stage left it.
                anchorPos.x = Mathf.Lerp(currentPos, currentPos - offset, t);
                _jetStream.anchoredPosition = anchorPos;
            })
        );

        sfx.Stop();
        AudioManager.instance.PlaySfx(SoundClips.FreebetExit);
        await _letterSway.DropNumber(index, player.PlayerUI);
        AudioManager.instance.PlaySfx(SoundClips.GlassShatter);
        // The explosion is placed at the letter's position as the letter is disabled, then its
        // particles play.
        _explosion.rectTransform.position = _letterSway.GetLetterRectAndDisable(index).position;
        _explosion.particles[0].Play();
        // The bet is applied to the player only once the letter has shattered.
        player.ProcessFreeBet(freeBet);

        CurrentFreeBet = default(FreeBet);
        Vector2 anchoredPosition = _jetStream.anchoredPosition;
        // The stream goes back to _xIni and is hidden, so the next free bet starts from the same
        // place.
        anchoredPosition.x = _xIni;
        _jetStream.anchoredPosition = anchoredPosition;
        _letterSway.ResetToDefault();
        _jetStream.gameObject.SetActive(false);
    }
}
