/*
 * Plays the free-bet lightning effects, through one shared material, for the player named in
 * PlayerManager's OnFreeBet event. OnFreeBet stores the player and bet, reveals the lightning and
 * fires the animator trigger. AnimatePlayerLightening stretches a second sprite from this object
 * to the player, plays it in and out, then hands the bet to the player and clears it. Reveal runs
 * take _fill from -0.5 to 0.5 and hide runs continue from 0.5 to 1.5.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class FreeBetManager : MonoBehaviour
{
    [Header("Object References")]
    [SerializeField] GameObject _freeBetAnim;
    [SerializeField] Animator _animator;
    [SerializeField] GameObject _freeBetLighteningSprite;
    [SerializeField] Material _lighteningMat;
    [SerializeField] GameObject _lighteningPrefab;
    [SerializeField] RectTransform _rectTransform;
    [SerializeField] RectTransform _playerLighteningSprite;

    [Header("Animation Params")]
    [SerializeField] float _lighteningDuration = 0.3f;
    [SerializeField] float _defaultLighteningthickness = 0.046f;
    [SerializeField] float _playerLighteningthickness = 0.1f;

    public FreeBet CurrentFreeBet { get; private set; } = default;

    Player _currentPlayer;

    private void OnEnable()
    {
        PlayerManager.OnFreeBet += OnFreeBet;
    }

    private void OnDisable()
    {
        PlayerManager.OnFreeBet -= OnFreeBet;
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    private async void OnFreeBet(Player player, FreeBet freeBet)
    {
        _currentPlayer = player;

        CurrentFreeBet = freeBet;

        AudioManager.instance.PlaySfx(SoundClips.LighteningSnap);

        _freeBetAnim.SetActive(true);
        _freeBetLighteningSprite.SetActive(true);

        // Reset here because AnimatePlayerLightening overwrites the thickness on the same
        // material.
        _lighteningMat.SetFloat("_Thickness", _defaultLighteningthickness);
        await HelperFunctions.Fade_(-0.5f, 0.5f, _lighteningDuration, (t) => {
            _lighteningMat.SetFloat("_fill", t);
        });

        _animator.SetTrigger("trigger");
        AudioManager.instance.PlaySfx(SoundClips.FreeBetAnim);
    }

    async void HideLighteningSprite()
    {
        await HelperFunctions.Fade_(0.5f, 1.5f, _lighteningDuration, (t) => {
            _lighteningMat.SetFloat("_fill", t);
        });

        _freeBetLighteningSprite.SetActive(false);
    }

    /// <summary>
    /// Needs _currentPlayer, which only OnFreeBet sets.
    /// </summary>
    async void AnimatePlayerLightening()
    {
        _playerLighteningSprite.gameObject.SetActive(true);

        Vector3 playerPt = _currentPlayer.PlayerUI.Rect.position;
        // Aims at the top of the player's UI: its position plus PlayerTopPos plus half the rect
        // height, scaled with the 1920 reference width.
        playerPt.y += _currentPlayer.PlayerUI.PlayerTopPos + (_currentPlayer.PlayerUI.Rect.rect.height*HelperFunctions.ScreenWidthScale(1920f))/2f;

        Vector3 vector = playerPt - _rectTransform.position;
        Vector3 midPt = (_rectTransform.position + playerPt)/2f;
        float magnitude = vector.magnitude;
        // The height grows by the same factor as the length so the sprite keeps its proportions,
        // e.g. a 500-unit gap with a 250-wide sprite doubles it; both sizes are converted back
        // with the inverse screen scale.
        float scaleY = magnitude / _playerLighteningSprite.rect.width;
        _playerLighteningSprite.sizeDelta = new Vector2(magnitude*HelperFunctions.InvScreenWidthScale(1920f), _playerLighteningSprite.rect.height * scaleY * HelperFunctions.InvScreenWidthScale(1920f));
        _playerLighteningSprite.position = midPt;
        float angle = Vector3.SignedAngle(Vector3.right, vector, Vector3.forward);
        _playerLighteningSprite.eulerAngles = new Vector3(0, 0, angle);
        // Dividing by the length keeps the drawn thickness about the same however far the sprite
        // is stretched.
        _lighteningMat.SetFloat("_Thickness", (_playerLighteningthickness*HelperFunctions.ScreenWidthScale(1920f))/magnitude);

        AudioManager.instance.PlaySfx(SoundClips.LighteningZap);

        await HelperFunctions.Fade_(-0.5f, 0.5f, _lighteningDuration, (t) => {
            _lighteningMat.SetFloat("_fill", t);
        });

        await Task.Delay(200);

        await HelperFunctions.Fade_(0.5f, 1.5f, _lighteningDuration, (t) => {
            _lighteningMat.SetFloat("_fill", t);
        });

        _playerLighteningSprite.gameObject.SetActive(false);
        _currentPlayer.ProcessFreeBet(CurrentFreeBet);
        // Cleared only after the player has processed it.
        CurrentFreeBet = default;
    }
}
