/*
 * Drives one player's card UI: id, colour, balance, play level, status badge, warnings, bonus
 * wallet, free bet, last-man-standing, cash-in, jackpot and the auto-bet switch. Most animations
 * pass a per-step callback to HelperFunctions.Fade or Fade_ and write scale, fill, alpha or text
 * from its t, and the awaited Fade_ versions then set exact end values. Money amounts are shown as
 * GameManager.instance.Currency, a space and two decimals. Persistent warnings live in _warnings
 * and are redrawn after any temporary warning, and while enabled the card re-places its auto-bet
 * switch whenever PlayerManager raises PostPlayersChanged.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PlayerDetailsUI : MonoBehaviour
{
    [SerializeField] private float 
        _freeBetPopAnimationDur = 1,
        _freeBetPopScaleIncrement = 0.4f,
        _warningPanelDuration = 2,
        _bonusAppearAnimDur = 0.7f,
        _bonusAppearAnimScaleIncr = 0.5f,
        _switchTime = 0.3f;

    public enum StatusStates {Waiting, Ready, Playing, Win, Lose, Idle }

    /// <summary>
    /// One config per StatusStates value, looked up by casting the state to int, so entries must
    /// follow the enum order; the initializer sizes the array to the enum's six names.
    /// </summary>
    [SerializeField] private StatusStateConfig[] _statusStateConfigs = new StatusStateConfig[Enum.GetNames(typeof(StatusStates)).Length];

    [Space, Header("Display Texts")]
    [Tooltip("what to display on Status Text when player has placed bets")] 
    [SerializeField] private string _readyText = "READY";
    [Tooltip("what to display on Status Text when player has placed bets, and game has started")]
    [SerializeField] private string _playText = "PLAY";
    [Tooltip("what to display on Status Text when player has won")]
    [SerializeField] private string _winText = "WIN";
    [Tooltip("what to display on Status Text when player loses")]
    [SerializeField] private string _loseText = "LOSE";

    [Space, Header("Animation & Timing Parameters")]
    [Tooltip("How much the Status Text scales up during animation when the game starts")]
    [SerializeField] private float _playScaleUpIncr = 0.3f;
    [SerializeField] private float _outlineBlinkDur = 0.7f,
        _animateWinTextDur = 1,
        _animateBalanceTextDur = 1,
        _animateBalanceTextScale = 1.3f,
        _animateStatusReadyTextDur = 0.5f,
        _updateStatusTextToAmountDur = 1,
        _loseTextFadeInDur = 2.5f;

    /// <summary>
    /// Persistent warnings; only the last one added is shown, and the panel hides when the list is
    /// empty.
    /// </summary>
    private System.Collections.Generic.List<string> _warnings = new();

    /// <summary>
    /// Static, so it fires on every enable and disable of any card instance.
    /// </summary>
    public static event Action PlayerUIToggled;

    [Header("References")]
    public RectTransform Rect;
    public RectTransform PlayerCardRect;
    public TMP_Text TagNo;
    public TMP_Text Balance;
    public TMP_Text PlayLevel;
    public TMP_Text StatusText;
    public TMP_Text AmountText;
    public Image SquareBackground, NumberBackground, statusBackground, EffectBackground;
    public Color ReadyColor, WinColor, LoseColor;
    public GameObject PlayLevelLockedUI;
    public AspectRatioFitter PlayerCardAspectRatioFitter;
    [HideInInspector]
    public RectTransform ParentRect;

    [Header("Cashin / Cashout params")]
    public Color CashinColor;
    public Color CashoutColor;
    public string CashInLabel;
    public string CashOutLabel;
    public TMP_Text FundPlayerLabelText;
    public TMP_Text FundPlayerAmountText;
    [SerializeField] private Animator _cashInAnimator;


    [Header("Jackpot params")]
    [SerializeField] private PlayerJackpotController _jackpotController;
    public Color BronzeJackpotColor;
    public Color SilverJackpotColor;
    public Color GoldJackpotColor;
    public TMP_Text JackpotTypeText;
    public TMP_Text JackpotAmountText;
    [SerializeField] private Animator _jackpotEffectAnimator;

    [SerializeField] private ParticleSystem _jackpotParticleSystem;

    [Header("FreeBet Params")]
    public RectTransform FreeBetAmountRect;
    public TMP_Text FreeBetAmountText, FreeBetPlayLevelText;
    public Image FreeBetGoldImage;

    [Header("Last Man Standing Params")]
    public CanvasGroup LMSCanvasGroup;
    public TMP_Text LMSAmount;
    public Material _lMSWaterFillMat;

    [Header("Warning UI params")]
    public TMP_Text WarningText;
    public GameObject WarningPanel;

    [Header("Bonus Wallet References")] 
    public RectTransform BonusWallet;
    public Image BonusOutlineImage;
    public Image BonusShadedImage;
    public TMP_Text BonusBalance;
    public AspectRatioFitter BonusAspectRatioFitter;
    [SerializeField] private ParticleSystem _bonusAppearParticle, _bonusRefreshParticle;

    [Header("Details Refresh")]
    [SerializeField] private ParticleSystem _playLevelRefreshParticle;
    [SerializeField] private ParticleSystem _balanceRefreshParticle;

    [Header("Auto Bet")]
    public RectTransform AutoBetSwitch;
    public RectTransform AutoSwitchParent;
    [SerializeField] private float _switchLeftPos;
    [SerializeField] private float _switchRightPos;

    [Header("Status References")]
    public CanvasGroup LeftClickPrompt;
    public Image StatusBck;
    public Image StatusBckMain;
    public TMP_Text StatusLabel;

    /// <summary>
    /// How far the card plus any visible bonus wallet and free-bet rect overhang ParentRect's
    /// height, else 0. Example: card 200, bonus wallet 60 shown, free bet hidden, parent 240 gives
    /// pos 260, so 20 is returned. With both extras hidden it returns 0 even if the card alone is
    /// taller than the parent.
    /// </summary>
    public float PlayerTopPos
    {
        get
        {
            float pos = 0;
            pos += PlayerCardRect.rect.height;
            if (BonusWallet.gameObject.activeSelf)
            {
                pos += BonusWallet.rect.height;
            }

            if (FreeBetAmountRect.gameObject.activeSelf)
            {
                pos += FreeBetAmountRect.rect.height;
            }

            if ((BonusWallet.gameObject.activeSelf || FreeBetAmountRect.gameObject.activeSelf) && pos > ParentRect.rect.height)
            {
                return pos - ParentRect.rect.height;
            }
            return 0;
        } 
    }



    /// <summary>
    /// Last colour given to SetMainColor, re-applied by ResetUI.
    /// </summary>
    private Color _color;

    private void OnEnable()
    {
        // Paired with the removal in OnDisable, so only enabled cards react to player changes.
        PlayerManager.PostPlayersChanged += OnPlayersChanged;
        PlayerUIToggled?.Invoke();
    }

    private void OnDisable()
    {
        PlayerManager.PostPlayersChanged -= OnPlayersChanged;
        PlayerUIToggled?.Invoke();
    }

    public void SetupDetails(int id, Color color, float playLevel)
    {
        TagNo.text = id.ToString();
        SetMainColor(color);
        UpdatePlayLevelText(playLevel);
        WarningPanel.gameObject.SetActive(false);
    }

    public void SetMainColor(Color color)
    {
        _color = color;
        NumberBackground.color = color;
    }

    public async Task FillReadyImage()
    {
        await HelperFunctions.Fade_(0, 1, 0.5f, ((t) =>
        {
            statusBackground.fillAmount = t;
        })); 
        // Pins the fill at exactly 1 after the fade, whatever the last t was.
        statusBackground.fillAmount = 1;
    }

    /// <summary>
    /// The old background colour moves to StatusBckMain underneath, while StatusBck takes the new
    /// state's colour and refills from 0 over the state's SwitchDuration.
    /// </summary>
    public void SwitchStatusState(StatusStates sState)
    {
        int intState = (int) sState;
        StatusLabel.text = _statusStateConfigs[intState].Text;
        StatusLabel.alpha = 0;
        Vector3 incr = Vector3.one * 0.15f;
        Color start = StatusBck.color; 
        AmountText.gameObject.SetActive(_statusStateConfigs[intState].ShowAmountText);
        LeftClickPrompt.gameObject.SetActive(_statusStateConfigs[intState].ShowClickPrompt);
        // Resizes the label's width to its new text before the animation starts.
        StatusLabel.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
        StatusBckMain.color = StatusBck.color;
        StatusBck.color = _statusStateConfigs[intState].Color;
        StatusBck.fillAmount = 0;
        HelperFunctions.Fade(0, 1, _statusStateConfigs[intState].SwitchDuration, ((t) =>
        {
            // Damped wobble: sin(4 pi t)/(1+t) swells the label by up to 15% and settles as t
            // reaches 1.
            StatusLabel.rectTransform.localScale = Vector3.one + (1f / (1 + t)) * Mathf.Sin(4 * Mathf.PI * t) * incr;
            // Alpha is full at t = 0.25 and the background fill is full at t = 0.5.
            StatusLabel.alpha = Mathf.Clamp01(t * 4);
            StatusBck.fillAmount = Mathf.Clamp01(t * 2f);
        }));
    }

    /// <summary>
    /// Example: 12.5 becomes the currency, a space and 12.50.
    /// </summary>
    public void UpdateAmountText(float amount)
    {
        AmountText.text = GameManager.instance.Currency + " " + amount.ToString("0.00");
    }

    public void UpdateBalanceText(float amount)
    {
        Balance.text = GameManager.instance.Currency + " " + amount.ToString("0.00");   
    }

    public void UpdatePlayLevelText(float level)
    {
        PlayLevel.text = HelperFunctions.RoundFloatToString(level, 2);
    }

    /// <summary>
    /// Counts the text from CurrentAmount to newAmount while it swells by sin(pi t), peaking at t =
    /// 0.5 at _animateBalanceTextScale, which is 1.3 by default.
    /// </summary>
    public async Task AnimateBalanceText(float CurrentAmount, float newAmount)
    {
        Vector3 diff = (_animateBalanceTextScale - 1) * Vector3.one;
        await HelperFunctions.Fade_(0, 1, _animateBalanceTextDur, ((t) =>
        {
            Balance.rectTransform.localScale = Vector3.one + Mathf.Sin(t * Mathf.PI) * diff;
            Balance.text = GameManager.instance.Currency + " " + HelperFunctions.RoundFloatToString(Mathf.Lerp(CurrentAmount, newAmount, t), 2);
        }));
        // Resets scale and text to exact end values once the fade finishes.
        Balance.rectTransform.localScale = Vector3.one;
        Balance.text = GameManager.instance.Currency + " " + HelperFunctions.RoundFloatToString(newAmount, 2);
    }

    /// <summary>
    /// cos(7 pi t), clamped to 0..1, peaks at t = 0, 2/7, 4/7 and 6/7, giving four pulses toward
    /// dark grey, and holds the original colour wherever the cosine is negative.
    /// </summary>
    public async void AnimateOutlineBlink()
    {
        Color col = SquareBackground.color;
        Color blinkCol = new(0.3f, 0.3f, 0.3f, 1);
        await HelperFunctions.Fade_(0, 1, _outlineBlinkDur, ((t) =>
        {
            float cosine = Mathf.Clamp01(Mathf.Cos(7 * Mathf.PI * t));
            SquareBackground.color = Color.Lerp(col, blinkCol, cosine);
        }));
        // Restores the starting colour with full alpha.
        col.a = 1;
        SquareBackground.color = col;
    }

    /// <summary>
    /// Returns the card to its pre-round look: status fill hidden, status text at normal size and
    /// opaque, amount text active but transparent, gold free-bet image hidden.
    /// </summary>
    public void ResetUI()
    {
        SetMainColor(_color);
        statusBackground.gameObject.SetActive(false);
        StatusText.rectTransform.localScale = Vector3.one;
        StatusText.alpha = 1;
        AmountText.gameObject.SetActive(true);
        AmountText.alpha = 0;
        FreeBetGoldImage.gameObject.SetActive(false);
    }

    public void JackpotWon(float amount, string type)
    {
        _jackpotController.RunJackpotAnim(amount, type);
    }

    public void CashIn(float amount)
    {
        // Zero counts as a cash in; a negative amount keeps its minus sign, e.g. -5 shows as
        // -5.00.
        if (amount >= 0)
        {
            FundPlayerLabelText.text = CashInLabel;
            FundPlayerAmountText.color = CashinColor;
        }
        else
        {
            FundPlayerLabelText.text = CashOutLabel;
            FundPlayerAmountText.color = CashoutColor;
        }
        FundPlayerAmountText.text = amount.ToString("0.00");
        // The cashIn trigger must exist on _cashInAnimator's controller.
        _cashInAnimator.SetTrigger("cashIn");
    }

    /// <summary>
    /// Each fitter is flipped twice, so both end in the state they started in; only the disable and
    /// re-enable within this call has effect, making them run again for the new dimensions.
    /// </summary>
    private void OnRectTransformDimensionsChange()
    {
        PlayerCardAspectRatioFitter.enabled = !PlayerCardAspectRatioFitter.enabled;
        BonusAspectRatioFitter.enabled = !BonusAspectRatioFitter.enabled;
        PlayerCardAspectRatioFitter.enabled = !PlayerCardAspectRatioFitter.enabled;
        BonusAspectRatioFitter.enabled = !BonusAspectRatioFitter.enabled;
    }

    void OnPlayersChanged()
    {
        // A positive x means the switch sits on the auto side; re-sending that side re-centres it
        // at a quarter of the parent's current width.
        SwitchAutoBet(AutoBetSwitch.anchoredPosition.x > 0);
    }

    /// <summary>
    /// Shows text for _warningPanelDuration seconds (2 gives 2000 ms), then hides the panel and
    /// redraws _warnings so a persistent warning such as Disconnected reappears. Overlapping calls
    /// each hide the panel when their own delay ends.
    /// </summary>
    public async void ShowWarningTemp(string text)
    {
        WarningText.text = text;
        WarningPanel.gameObject.SetActive(true);
        await Task.Delay((int) (_warningPanelDuration * 1000));
        WarningPanel.gameObject.SetActive(false);
        RenderWarnings();
    }

    public void UpdateDisconnected(bool disconected)
    {
        string disconectedText = "Disconnected";
        if (disconected)
        {
            // A second true call adds a second copy, and each false call removes only one, so
            // calls must be balanced for the warning to clear.
            _warnings.Add(disconectedText);
        }
        else
        {
            _warnings.Remove(disconectedText);
        }

        RenderWarnings();
    }

    void RenderWarnings()
    {
        if (_warnings.Count <= 0)
            WarningPanel.gameObject.SetActive(false);
        else
        {
            // Index from the end: the most recently added warning is shown.
            WarningText.text = _warnings[^1];
            WarningPanel.gameObject.SetActive(true);
        }
    }

    public void TogglePlayLevelLockedUI(bool toggle)
    {
        PlayLevelLockedUI.SetActive(toggle);
    }


    /// <summary>
    /// Flattens the label with a fade called from 1 to 0, swaps the text while it is flat, then
    /// restores its height with a fade from 0 to 1, each half taking 0.5 s. The text is formatted
    /// with 0.00 here rather than RoundFloatToString.
    /// </summary>
    public async Task RefreshPlayLevel(float playLevel)
    {
        _playLevelRefreshParticle.Play();
        await HelperFunctions.Fade_(1, 0, 0.5f, ((t) =>
        {
            PlayLevel.rectTransform.localScale = new Vector3(1, t, 1);
        }));
        PlayLevel.text = playLevel.ToString("0.00");

        await HelperFunctions.Fade_(0, 1, 0.5f, ((t) =>
        {
            PlayLevel.rectTransform.localScale = new Vector3(1, t, 1);
        }));
    }

    /// <summary>
    /// Same flatten, swap and restore sequence as RefreshPlayLevel, for the balance with its
    /// currency prefix.
    /// </summary>
    public async Task RefreshBalance(float amount)
    {
        _balanceRefreshParticle.Play();
        await HelperFunctions.Fade_(1, 0, 0.5f, ((t) =>
        {
            Balance.rectTransform.localScale = new Vector3(1, t, 1);
        }));
        Balance.text = GameManager.instance.Currency + " " + amount.ToString("0.00");

        await HelperFunctions.Fade_(0, 1, 0.5f, ((t) =>
        {
            Balance.rectTransform.localScale = new Vector3(1, t, 1);
        }));
    }

    /// <summary>
    /// Same sequence again for the bonus balance.
    /// </summary>
    public async Task RefreshBonus(float amount)
    {
        _bonusRefreshParticle.Play();
        await HelperFunctions.Fade_(1, 0, 0.5f, ((t) =>
        {
            BonusBalance.rectTransform.localScale = new Vector3(1, t, 1);
        }));
        BonusBalance.text = GameManager.instance.Currency + " " + amount.ToString("0.00");

        await HelperFunctions.Fade_(0, 1, 0.5f, ((t) =>
        {
            BonusBalance.rectTransform.localScale = new Vector3(1, t, 1);
        }));
    }

    public void UpdateBonusWalletBalance(float amount)
    {
        BonusBalance.text = GameManager.instance.Currency + " " + amount.ToString("0.00");
    }

    public void ShowBonusWallet()
    {
        // This early return keeps an already visible wallet from replaying its particle and pop.
        if (BonusWallet.gameObject.activeSelf)
        {
            return;
        }

        BonusWallet.gameObject.SetActive(true);
        _bonusAppearParticle.Play();
        HelperFunctions.Fade(0, 1, _bonusAppearAnimDur, ((t) =>
        {
            // With the default 0.5 increment the wallet reaches 1.5 times its size at t = 0.5 and
            // is back to 1 at t = 1.
            BonusWallet.localScale = Mathf.Sin(Mathf.PI * t) * _bonusAppearAnimScaleIncr * Vector3.one + Vector3.one;
        }));
    }

    public void HideBonusWallet()
    {
        if (!BonusWallet.gameObject.activeSelf)
        {
            return;
        }

        BonusWallet.gameObject.SetActive(false);
    }

    /// <summary>
    /// Fills the effect background over 0.7 s, then swaps the play level for the free-bet level and
    /// pops in the free-bet amount. Being async void, callers cannot await it.
    /// </summary>
    public async void StartFreeBetReceivedAnim(float amount)
    {
        AudioManager.instance.PlaySfx(SoundClips.FreeBetPlayerFill);
        await HelperFunctions.Fade_(0, 1, 0.7f, ((t) =>
        {
            EffectBackground.fillAmount = t;

        }));
        PlayLevel.transform.parent.gameObject.SetActive(false);
        FreeBetPlayLevelText.transform.parent.gameObject.SetActive(true);
        FreeBetAmountRect.gameObject.SetActive(true);
        FreeBetAmountText.text = GameManager.instance.Currency + " " + amount.ToString("0.00");
        FreeBetPlayLevelText.text = amount.ToString("0.00");
        HelperFunctions.Fade(0, 1, _freeBetPopAnimationDur, ((t) =>
        {
            // sin(pi t) * 0.6 + t grows from 0, overshoots to 1.1 at t = 0.5 and settles at 1.
            FreeBetAmountRect.localScale = ((Mathf.Sin(Mathf.PI * t) * 0.6f) + t) * Vector3.one;
            // With the default 0.4 increment the free-bet level box pulses to 1.4 times its size.
            FreeBetPlayLevelText.transform.parent.localScale = Mathf.Sin(Mathf.PI * t) * _freeBetPopScaleIncrement * Vector3.one + Vector3.one;
        }));
    }

    /// <summary>
    /// Undoes the free-bet swap, then shrinks the amount rect and empties the effect fill, then
    /// fills the gold image over 0.5 s.
    /// </summary>
    public async void FinishFreeBetAnim()
    {
        PlayLevel.transform.parent.gameObject.SetActive(true);
        FreeBetPlayLevelText.transform.parent.gameObject.SetActive(false);
        await HelperFunctions.Fade_(1, 0, 0.5f, ((t) =>
        {
            EffectBackground.fillAmount = t;
            // Called from 1 to 0, sin(pi t) + t starts at 1, bulges to 1.5 at t = 0.5 and ends at
            // 0.
            FreeBetAmountRect.localScale = (Mathf.Sin(Mathf.PI * t) + t) * Vector3.one;
        }));
        FreeBetAmountRect.gameObject.SetActive(false);
        FreeBetGoldImage.gameObject.SetActive(true);
        await HelperFunctions.Fade_(0, 1, 0.5f, ((t) =>
        {
            FreeBetGoldImage.fillAmount = t;
        }));
    }

    /// <summary>
    /// Before the group is shown, _ShowStream is set, _PipeDir takes fluidDir and _WaterLevel is
    /// reset to 0, so the fill starts empty. LMSAmount shows only amount, while Balance counts from
    /// currentAmount to currentAmount + amount over lMSFillDur.
    /// </summary>
    public async Task StartLMSAnim(Vector2 fluidDir, float currentAmount, float amount, float lMSFillDur)
    {
        _lMSWaterFillMat.SetFloat("_ShowStream", 1);
        _lMSWaterFillMat.SetVector("_PipeDir", fluidDir);
        _lMSWaterFillMat.SetFloat("_WaterLevel", 0);
        LMSAmount.text = GameManager.instance.Currency + " " + amount.ToString("0.00");
        LMSCanvasGroup.alpha = 0;
        LMSCanvasGroup.gameObject.SetActive(true);
        Vector3 balanceScaleDiff = (_animateBalanceTextScale - 1) * Vector3.one;
        float newAmount = currentAmount + amount;
        await HelperFunctions.Fade_(0, 1, lMSFillDur, ((t) =>
        {
            _lMSWaterFillMat.SetFloat("_WaterLevel", t);
            // Group alpha is full by t = 1/3, and the amount's scale overshoots to 1.5 at t = 0.5
            // before ending at 1.
            LMSCanvasGroup.alpha = Mathf.Clamp01(t * 3);
            LMSAmount.rectTransform.localScale = (Mathf.Sin(Mathf.PI * t) + t) * Vector3.one;
            Balance.rectTransform.localScale = Vector3.one + Mathf.Sin(t * Mathf.PI) * balanceScaleDiff;
            Balance.text = GameManager.instance.Currency + " " + Mathf.Lerp(currentAmount, newAmount, t).ToString("0.00");
        }));

    }

    /// <summary>
    /// Over 1 s, clamped cos(pi t) shrinks the amount from 1 to 0 by t = 0.5 while the group fades
    /// linearly; the group is then deactivated.
    /// </summary>
    public async void FinishLMSAnim(float currentAmount, float amount)
    {
        await HelperFunctions.Fade_(0, 1, 1, ((t) =>
        {
            LMSAmount.rectTransform.localScale = Mathf.Clamp01(Mathf.Cos(Mathf.PI * t)) * Vector3.one;

            LMSCanvasGroup.alpha = (1 - t);
        }));
        LMSCanvasGroup.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each step lerps from the switch's current position toward plus or minus a quarter of
    /// AutoSwitchParent's width, recomputed every step. For example, width 200 gives x = 50 for
    /// auto and -50 otherwise, and at t = 1 the switch lands on that target.
    /// </summary>
    public void SwitchAutoBet(bool auto)
    {
        HelperFunctions.Fade(0, 1, _switchTime, ((t) =>
        {
            float posMagnitude = AutoSwitchParent.rect.width/4;
            float targetX = auto ? posMagnitude : -posMagnitude;
            Vector2 pos = AutoBetSwitch.anchoredPosition;
            Vector2 targetPos = new(targetX, pos.y);
            AutoBetSwitch.anchoredPosition = Vector2.Lerp(pos, targetPos, t);
        }));
    }
}

/// <summary>
/// Inspector data for one status state; SwitchDuration is the transition length passed to
/// HelperFunctions.Fade.
/// </summary>
[Serializable]
public class StatusStateConfig
{
    public string Text;
    public Color Color;
    public bool ShowClickPrompt;
    public bool ShowAmountText;
    public float SwitchDuration = 1f;
}
