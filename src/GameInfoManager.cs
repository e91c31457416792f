/*
 * Drives the game's on-screen info panel from GameManager's static events: state changes set the
 * status, countdown and bonus texts, gains updates resize and recolor the multiplier text, and
 * countdown ticks recolor the timer. Both state handlers share the background highlight, whose
 * alpha lives in _workingBckHighlightAlpha and is moved only by the fades started on state
 * changes, so each gains update reuses whatever alpha the latest fade has reached.
 */
using System;
using TMPro;
using UnityEngine;

public class GameInfoManager : MonoBehaviour
{
    [Header("TextFields")]
    [SerializeField] TMP_Text _statusText;
    [SerializeField] TMP_Text _gainsText;
    [SerializeField] TMP_Text _finalBonusText;
    [SerializeField] string _finalBonusLabel = "FINAL BONUS ";
    [SerializeField] float _minTextSize;
    [SerializeField] float _maxTextSize;
    [SerializeField] float _valueAtMinTextSize;
    [SerializeField] float _valueAtMaxTextSize;
    
    [Space]
    [Header("Display for Game states")]
    [SerializeField] string _waitingText;
    [SerializeField] string _runningText;
    [SerializeField] string _endedText;
    
    [Header("Countdown Variables")]
    [SerializeField] TMP_Text _countDownLabel;
    [SerializeField] TMP_Text _countDownText;
    [SerializeField] float _startFade;
    [SerializeField] float _endFade;
    [SerializeField] Color _startColor;
    [SerializeField] Color _endColor;
    
    [Header("Background Highlight")]
    [SerializeField] SpriteRenderer _backgroundHiglight;
    [SerializeField] float _backgroundHighlightLerpVal = 0.5f;
    [SerializeField] float _backgroundHighlightAlpha = 0.2823f;
    float _workingBckHighlightAlpha;
    
    [Header("LastManStanding Info")]
    [SerializeField] TMP_Text _lastManStandingText;
    [SerializeField] string _lastManStandingLabel = "LAST MAN STANDING BONUS: ";
    
    void OnEnable()
    {
        // Multicast handlers run in subscription order, so UpdateTextStatuses sees each state
        // before OnGameStateChanged.
        GameManager.OnStateChange += UpdateTextStatuses;
        GameManager.OnStateChange += OnGameStateChanged;
        GameManager.GainsUpdate += UpdateGains;
        GameManager.CountDownUpdate += UpdateCountDownTimer;
    }

    void OnDisable()
    {
        GameManager.OnStateChange -= UpdateTextStatuses;
        GameManager.OnStateChange -= OnGameStateChanged;
        GameManager.GainsUpdate -= UpdateGains;
        GameManager.CountDownUpdate -= UpdateCountDownTimer;
    }

    void UpdateGains(float gains)
    {
        // Gains events are ignored outside a running session, so late updates cannot resize the
        // text after it ends.
        if (GameManager.instance.State == GameState.RunningSession)
        {
            _gainsText.text = gains.RoundFloatToString(2) + "x";
            ScaleGainsFont(gains);
            UpdateBackgroundHighlightColor(gains);
        }
    }

    void UpdateTextStatuses(GameState state)
    {
        switch (state)
        {
            case GameState.WaitingForSession:
                _statusText.text = _waitingText;
                _gainsText.gameObject.SetActive(false);
                _countDownText.text = "...";
                _countDownText.color = _startColor;
                _countDownText.gameObject.SetActive(true);
                _countDownLabel.gameObject.SetActive(true);
                break;
            case GameState.RunningSession:
                _statusText.text = _runningText;
                _gainsText.gameObject.SetActive(true);
                _countDownText.gameObject.SetActive(false);
                _countDownLabel.gameObject.SetActive(false);
                break;
            case GameState.EndedSession:
                _statusText.text = _endedText;
                // The bonus is shown as a raw percentage, for example setBonus 15 gives "FINAL
                // BONUS 15%" with the default label.
                _finalBonusText.text = _finalBonusLabel + AuthManager.Data.setBonus.ToString() + "%";
                break;
        }
    }

    void ScaleGainsFont(float gains)
    {
        // Clamping keeps the lerp factor in 0..1; for example with bounds 1 and 10 and sizes 36
        // and 72, gains 5.5 gives t = 0.5 and size 54.
        gains = Mathf.Clamp(gains, _valueAtMinTextSize, _valueAtMaxTextSize);
        _gainsText.fontSize = Mathf.Lerp(_minTextSize, _maxTextSize, (gains-_valueAtMinTextSize) / (_valueAtMaxTextSize - _valueAtMinTextSize));
    }

    void UpdateBackgroundHighlightColor(float gains)
    {
        // _backgroundHighlightLerpVal 0.5 mixes white and the gain color halfway; the color's
        // alpha is then replaced by the working alpha.
        Color c = Color.Lerp(Color.white, GameManager.instance.HistoryManager.GetGainColor(gains), _backgroundHighlightLerpVal);
        c.a = _workingBckHighlightAlpha;
        _backgroundHiglight.color = c;
    }

    void OnGameStateChanged(GameState state)
    {
        switch (state)
        {
            case GameState.WaitingForSession:
                _gainsText.text = "1.00x";
                // Zero is clamped to _valueAtMinTextSize when that bound is positive, so the text
                // starts at _minTextSize.
                ScaleGainsFont(0);

                AuthManager.GetLastmanDetails(new((_,lms) =>
                {
                    // A response equal to the struct's default value leaves the previous text
                    // unchanged; otherwise 0.25 displays as "25%".
                    if (!lms.Equals(default(LastManCashierResponse)))
                    {
                        _lastManStandingText.text = _lastManStandingLabel + (lms.eightPlayersPercentage * 100).ToString() + "%";
                    }
                }));
                
                UpdateBackgroundHighlightColor(1);
                break;
            case GameState.EndedSession:
                // The crash odds are read once, so the fading highlight keeps the final color
                // while its alpha runs from _backgroundHighlightAlpha to 0.
                var finalOdds = GameManager.instance.Crash.generatedOdds;
                HelperFunctions.Fade(0,1,1, new((t) =>
                {
                    _workingBckHighlightAlpha = Mathf.Lerp(_backgroundHighlightAlpha, 0f, t);
                    UpdateBackgroundHighlightColor(finalOdds);
                }));
                
                break;
            case GameState.RunningSession:
                // Alpha is zeroed first so the highlight fades in from invisible, recolored each
                // step with the live odds.
                _workingBckHighlightAlpha = 0;
                HelperFunctions.Fade(0,1,1, new((t) =>
                {
                    _workingBckHighlightAlpha = Mathf.Lerp(0f, _backgroundHighlightAlpha, t);
                    UpdateBackgroundHighlightColor(GameManager.instance.Crash.currentOdds);
                }));
                break;
        }
    }

    void UpdateCountDownTimer(float time)
    {
        // The cast truncates, so 4.7 seconds shows "4s".
        _countDownText.text = ((int)time) + "s";
        // The factor is 1 at _startFade and 0 at _endFade, clamped beyond them; with 10 and 3,
        // time 6.5 gives a color halfway between.
        _countDownText.color = Color.Lerp(_endColor, _startColor, Mathf.InverseLerp(_endFade, _startFade, time));
    }
}
