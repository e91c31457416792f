/*
 * Animates the last-man-standing award. A container opens showing the amount, then a straw is
 * stretched from the container to the winner's panel. The water drains while the displayed amount
 * counts down, and the award is applied to the player. TriggerLastManStanding stores the player
 * and amount that TransferWater later reads, so it must run first. The material's _fill and
 * _WaterLevel values drive both the opening and the water.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Threading.Tasks;

public class LastManStandingManager : MonoBehaviour
{
    [Header("Object References")]
    [SerializeField] private Animator _animator;
    [SerializeField] private Material _material;
    [SerializeField] private GameObject _lMSContainer;
    [SerializeField] private GameObject _lMSAnimParentObj;
    [SerializeField] private Image _generalBckGrnd;
    [SerializeField] private TMP_Text _amountText;
    [SerializeField] private RectTransform _rectTransform;
    [SerializeField] private RectTransform _straw;
    [Space]
    [SerializeField] private Image _strawWater;
    [SerializeField] private Image _strawBody;
    [Header("Parameters")]
    [SerializeField] private float _containerAnimDur = 0.7f;
    [SerializeField] private float _waterFillDur = 0.4f;
    [SerializeField] private float _filledWaterLevel = 0.76f;
    [SerializeField] private float _strawSiphonDur = 0.4f;
    [SerializeField] private float _strawPosOffset;
    private Player _currentPlayer;
    private float _currentAmount;

    private void OnEnable()
    {
        PlayerManager.OnLastManStanding += TriggerLastManStanding;
    }

    private void OnDisable()
    {
        PlayerManager.OnLastManStanding -= TriggerLastManStanding;
    }

    private void Start()
    {

    }

    private void Update()
    {

    }

    private async void TriggerLastManStanding(Player lastMan, float amount)
    {
        AudioManager.instance.PlaySfx(SoundClips.LastManStanding);
        _currentPlayer = lastMan;
        _currentAmount = amount;
        // Every trigger starts with empty water, so a previous round's level never shows.
        _material.SetFloat("_WaterLevel", 0f);
        _amountText.text = _currentAmount.ToString("0.00");
        _lMSContainer.SetActive(true);
        // _fill goes from 0.5 to 0 here, and FinishLastManStanding runs it back from 0 to 0.5.
        await HelperFunctions.Fade_
        (
            0.5f, 0,
            _containerAnimDur,
            new FadeTemplate((t) =>
            {
                _material.SetFloat("_fill", t);
            })
        );
        _lMSAnimParentObj.SetActive(true);
        // The animator is triggered only after the container's fade has finished.
        _animator.SetTrigger("trigger");
    }

    private void FillWater()
    {
        // Raises _WaterLevel from 0 to _filledWaterLevel without awaiting it; the drain in
        // TransferWater starts from that same level.
        HelperFunctions.Fade
        (
            0, _filledWaterLevel,
            _waterFillDur,
            new FadeTemplate((t) =>
            {
                _material.SetFloat("_WaterLevel", t);
            })
        );
    }

    public async void FinishLastManStanding()
    {
        await HelperFunctions.Fade_
        (
            0, 0.5f, 
            _containerAnimDur, 
            new FadeTemplate((t) =>
            {
                _material.SetFloat("_fill", t);
            })
        );
        _lMSAnimParentObj?.SetActive(false);
        _lMSContainer?.SetActive(false);
    }

    private async void TransferWater()
    {
        _straw.gameObject.SetActive(true);
        Vector3 playerPoint =  _currentPlayer.PlayerUI.Rect.position;
        // The target point sits above the panel's position by PlayerTopPos plus half the panel
        // height, both scaled by ScreenWidthScale.
        playerPoint.y += _currentPlayer.PlayerUI.PlayerTopPos + _currentPlayer.PlayerUI.Rect.rect.height * HelperFunctions.ScreenWidthScale() / 2f;
        Vector3 strawPoint = _rectTransform.position + new Vector3(0, _strawPosOffset * HelperFunctions.ScreenWidthScale(), 0);
        Vector3 diff = playerPoint - strawPoint;
        // The straw is centred midway between the two ends and stretched to the full distance.
        Vector3 midPoint = (strawPoint + playerPoint) / 2f;
        float magnitude = diff.magnitude;
        // The length is the world distance converted back with InvScreenWidthScale, while the
        // straw keeps its own height.
        _straw.sizeDelta = new Vector2(magnitude * HelperFunctions.InvScreenWidthScale(), _straw.rect.height);
        _straw.position = midPoint;
        // Takes the signed angle from the x axis to diff about z, so the straw's length points
        // from the container toward the player.
        float angle = Vector3.SignedAngle(Vector3.right, diff, Vector3.forward);
        _straw.eulerAngles = new Vector3(0, 0, angle);
        _strawBody.fillOrigin = 0;
        _strawWater.fillOrigin = 0;
        // For t from -1 to 0 the body fills while the water stays empty; for t from 0 to 1 the
        // water fills inside a full body.
        await HelperFunctions.Fade_
        (
            -1, 1,
            _strawSiphonDur,
            new FadeTemplate((t) =>
            {
                _strawBody.fillAmount = Mathf.Clamp01(t + 1);
                _strawWater.fillAmount = Mathf.Clamp01(t);
            })
        );
        await Task.Delay(200);

        // The award is applied after the straw fills and a 200 ms pause, before the container
        // drains.
        _currentPlayer.ProcessLastManStanding(diff, _currentAmount, 1);

        await HelperFunctions.Fade_
        (
            _filledWaterLevel, 0,
            1, 
            new FadeTemplate((t) =>
            {
                _material.SetFloat("_WaterLevel", t);
                // The displayed amount scales with the level: at _filledWaterLevel it shows the
                // full amount, at half that level half the amount, and at 0 it shows zero.
                _amountText.text = (_currentAmount * t / _filledWaterLevel).ToString("0.00");
            })
        );

        // With the water's fill origin flipped and t running from 1 to -1, the water empties from
        // the other end first, then the body empties.
        _strawWater.fillOrigin = 1;
        await HelperFunctions.Fade_
        (
            1, -1,
            _strawSiphonDur,
            new FadeTemplate((t) =>
            {
                _strawBody.fillAmount = Mathf.Clamp01(t + 1);
                _strawWater.fillAmount = Mathf.Clamp01(t);
            })
        );
        _straw.gameObject.SetActive(false);
    }
}
