/*
 * Animates a robot flying along a lerped x and a cubic y path. RunRobot flies it into the
 * background and destroys it. FlyRobot flies it to a player with thruster sound, a fire fade and a
 * thruster flare, and leaves it alive. AnimateFundsTransfer counts the shown amount down to zero,
 * and ScaleDownRobot shrinks it onto the player and destroys it. Each method does its work in the
 * callback it passes to HelperFunctions.Fade_.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Threading.Tasks;

public class RobotController : MonoBehaviour
{
    //Distance between centre of robot to foot
    [Tooltip("Distance between centre of robot to foot")]
    [SerializeField] private float _distLegToCentre = 10f;

    [Space]
    [Header("Animation and Timing")]

    [SerializeField] private float _flyDur = 5f;
    //By this time, the fire alpha would be zero. Must be between 0 and 1
    [Tooltip("By this time, the fire alpha would be zero. Must be between 0 and 1")]
    [SerializeField] private float _fireTime = 0.15f;
    [SerializeField] private float _thrusterFlareTime = 0.95f;
    [SerializeField] private float _thrusterFlareSize = 1.75f;
    [SerializeField] private float _transformTime = 0.15f;
    [SerializeField] private float _textScaleIncrOnAmountTransfer = 0.5f;

    [Header("Thruster & Fire Images")]

    //Fire image
    [SerializeField] private Image _fire;

    //Thruster images
    [SerializeField] private Image _thruster1;
    [SerializeField] private Image _thruster2;
    [SerializeField] private Image _thruster3;
    [SerializeField] private Image _thruster4;

    [Header("UI References")]

    //Values amount
    [SerializeField] private TMP_Text _displayText;

    //Time taken to animate transfer of funds to player
    [Tooltip("Time taken to animate transfer of funds to player")]
    [SerializeField] private float _transferFundsToPlayerDur = 1f;

    //Time taken to animate scaling down of the player after completion
    [Tooltip("Time taken to animate scaling down of the player after completion")]
    [SerializeField] private float _scaleDownDur = 0.5f;

    [Tooltip("Robot would be scaled based on the ratio of the current screen width to this variable")]
    [SerializeField] float _screenWidthRef = 1920f;

    private Animator _animator;

    private float _start;
    private float _startOffset;
    private float _end;
    private float _endOffset;


    //Whether robot transformed or not
    private bool _transformed;

    private RectTransform _rect;

    //Cubic curve. Generates undulating robot fly path.
    private C1CubicCurve _curve;

    private void Awake()
    {
        // The curve is created once here; each flight sets its coefficients with
        // CalculateCoefficients before moving.
        _curve = new C1CubicCurve(_start, _startOffset, _end, _endOffset);
        _rect = GetComponent<RectTransform>();
        _animator = GetComponent<Animator>();
    }

    private void Update()
    {
    }


    //Makes the robot fly into the background
    public async void RunRobot(RobotData data, Vector2 minMaxScale)
    {
        // RobotData is a struct passed by value, so this scaling changes only the local copy. With
        // a 1920 reference on a 960-pixel-wide screen the factor is 2, so an X1 of 100 becomes
        // 200.
        data.X1 *= _screenWidthRef / Screen.width;
        data.X2 *= _screenWidthRef / Screen.width;
        data.Y1 *= _screenWidthRef / Screen.width;
        _displayText.text = data.Amount.ToString("0.00");
        _curve.CalculateCoefficients(data.Y1, data.D1, data.Y2, data.D2);
        await HelperFunctions.Fade_(0f, 1f, _flyDur,
        new FadeTemplate((t) =>
        {
            _rect.anchoredPosition = new Vector2(Mathf.Lerp(data.X1, data.X2, t), _curve.GetValAt(t));
            // Scale grows as t * 4 within the given bounds. With bounds of 0.35 and 1 it holds at
            // 0.35 until t = 0.0875 and reaches 1 at t = 0.25.
            _rect.localScale = Vector3.one * Mathf.Clamp(t * 4, minMaxScale.x, minMaxScale.y);
            // _transformed is never cleared, so the animator's transform flag is set only once per
            // robot.
            if (t > _transformTime && !_transformed)
            {
                _animator.SetBool("transform", true);
                _transformed = true;
            }
            if (t < _fireTime)
            {
                Color col = _fire.color;
                // Alpha falls from 1 at t = 0 toward 0 at _fireTime; with a _fireTime of 0.15, t =
                // 0.075 gives 0.5. After _fireTime the alpha is no longer written.
                col.a = (_fireTime - t) / _fireTime;
                _fire.color = col;
            }
        })
       );

        Destroy(gameObject);
    }

    //Makes the robot fly to the player
    public async Task FlyRobot(RobotData data, Player player)
    {
        var regAudio = AudioManager.instance.CreateRegisteredAudioSource(this.gameObject, SoundClips.Thrusters, true);
        regAudio.AudioSource.Play();

        // Raises the target by the centre-to-foot distance so that the feet, not the centre, end
        // at Y2.
        data.Y2 += _distLegToCentre;
        data.X1 *= _screenWidthRef / Screen.width;
        data.X2 *= _screenWidthRef / Screen.width;
        data.Y1 *= _screenWidthRef / Screen.width;
        _displayText.text = data.Amount.ToString("0.00");
        _curve.CalculateCoefficients(data.Y1, data.D1, data.Y2, data.D2);
        await HelperFunctions.Fade_(0f, 1f, _flyDur,
        new FadeTemplate((t) =>
        {
            // The end x is read from the player on every call, so the path follows a player who
            // moves during the flight.
            _rect.anchoredPosition = new Vector2(Mathf.Lerp(data.X1, player.PlayerUI.Rect.anchoredPosition.x, t), _curve.GetValAt(t));
            _rect.localScale = Vector3.one * Mathf.Clamp(t * 4, 0.35f, 1f);
            if (t > _transformTime && !_transformed)
            {
                _animator.SetBool("transform", true);
                _transformed = true;
            }
            // Both values ramp as t goes from _transformTime + 0.17 to _transformTime + 0.3. With
            // 0.15 that is 0.32 to 0.45, and t = 0.385 gives a volume of 0.5 and a pitch of 1.5.
            // InverseLerp clamps its result, so pitch stays between 1 and 2.
            regAudio.Volume = Mathf.InverseLerp(_transformTime + 0.17f, _transformTime + 0.3f, t);
            regAudio.AudioSource.pitch = 1f + Mathf.InverseLerp(_transformTime + 0.17f, _transformTime + 0.3f, t);

            if (t < _fireTime)
            {
                Color col = _fire.color;
                col.a = (_fireTime - t) / _fireTime;
                _fire.color = col;
            }
            if (t > _thrusterFlareTime)
            {
                // A half sine over the last stretch of t. With a flare time of 0.95 and a size of
                // 1.75, the scale is 0 at 0.95, 1.75 at 0.975 and 0 again at 1. The volume is set
                // after the ramp above, so here it follows the flare.
                Vector3 scaleIncr = Mathf.Sin((t - _thrusterFlareTime) / (1f - _thrusterFlareTime) * Mathf.PI) * _thrusterFlareSize * Vector3.one;
                _thruster1.rectTransform.localScale = scaleIncr;
                _thruster2.rectTransform.localScale = scaleIncr;
                _thruster3.rectTransform.localScale = scaleIncr;
                _thruster4.rectTransform.localScale = scaleIncr;
                regAudio.Volume = scaleIncr.x;
            }
        })
       );

        _fire.gameObject.SetActive(false);
        _thruster1.gameObject.SetActive(false);
        _thruster2.gameObject.SetActive(false);
        _thruster3.gameObject.SetActive(false);
        _thruster4.gameObject.SetActive(false);
        regAudio.Volume = 0f;
    }

    public async Task AnimateFundsTransfer(float amount)
    {
        var regAudio = AudioManager.instance.CreateRegisteredAudioSource(this.gameObject, SoundClips.MoneyCount, true);
        regAudio.AudioSource.Play();
        await HelperFunctions.Fade_(0f, 1f, _transferFundsToPlayerDur,
        new FadeTemplate((t) =>
        {
            // Text scale is 1 + sin(t * pi) * increment; with an increment of 0.5 it peaks at 1.5
            // when t = 0.5 and is back to 1 at the end.
            _displayText.rectTransform.localScale = Mathf.Sin(t * Mathf.PI) * _textScaleIncrOnAmountTransfer * Vector3.one + Vector3.one;
            // The shown value counts down from amount to zero, formatted to two decimals.
            _displayText.text = Mathf.Lerp(amount, 0f, t).ToString("0.00");
        })
       );

        regAudio.AudioSource.Stop();
    }


    //Animation for scale down after finish
    public async Task ScaleDownRobot(PlayerDetailsUI playerUI)
    {
        // Starts one centre-to-foot distance above PlayerTopPos and sinks to PlayerTopPos as the
        // scale falls from 1 to 0, with x following the player.
        float ypos = playerUI.PlayerTopPos + _distLegToCentre;

        await HelperFunctions.Fade_(0f, 1f, _scaleDownDur,
        new FadeTemplate((t) =>
        {
            _rect.localScale = Mathf.Lerp(1f, 0f, t) * Vector3.one;
            var anchor = new Vector2(playerUI.Rect.anchoredPosition.x, ypos);
            anchor.y = Mathf.Lerp(ypos, playerUI.PlayerTopPos, t);
            _rect.anchoredPosition = anchor;
        })
       );

        Destroy(gameObject);
    }

}
