/*
 * Shows a timed error banner that fades in and out, but only while debug mode is on, and logs each
 * shown prompt with the current stack trace. A new prompt stops the running fade coroutine and
 * restarts the timing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ErrorManager : MonoSingleton<ErrorManager>
{
    public static string CheckInternet { get; private set; } = "Check internet connection";

    [SerializeField] float _displayDuration = 5f;
    [SerializeField] float _fadeCoefficient = 5f;
    [SerializeField] Image _background;
    [SerializeField] TMP_Text _text;
    [SerializeField] Color _warningColor;
    [SerializeField] Color _errorColor;

    Coroutine _showPromptCor = null;

    public void DisplayError(string error)
    {
        // Outside debug mode nothing is shown or logged, since the logging happens in ShowPrompt.
        if (!GameManager.DebugMode)
            return;

        _background.color = _errorColor;
        ShowPrompt($"Error: {error}");
    }

    void ShowPrompt(string prompt)
    {
        GameManager.instance.EventLogger.LogData("Error Manager called", $"{prompt} {GetStackTrace()}", DataLogger.LogType.General);

        _background.gameObject.SetActive(true);
        _text.text = prompt;
        Color col = _background.color;

        if (_showPromptCor != null)
            StopCoroutine(_showPromptCor);

        _showPromptCor = StartCoroutine(HelperFunctions.Fade_c(0, 1, _displayDuration, t =>
        {
            // For t between 0 and 1, sin(πt) peaks at t = 0.5; times 5 and clamped, alpha is full
            // once sin(πt) reaches 0.2, from about t = 0.064 to 0.936, so the banner fades only
            // near the ends.
            float fade = Mathf.Clamp01(Mathf.Sin(Mathf.PI * t) * _fadeCoefficient);
            _text.alpha = fade;
            col.a = fade;
            _background.color = col;
        }, () =>
        {
            _background.gameObject.SetActive(false);
        }));
    }

    public string GetStackTrace()
    {
        System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(true);
        string stackTrace = "";

        for (int i = 0; i < st.FrameCount; i++)
        {
            System.Diagnostics.StackFrame sf = st.GetFrame(i);
            stackTrace += "<--["; // This signifies the end of a FUNCTION CALL

            stackTrace += $" Method: {sf.GetMethod()}";
            stackTrace += $" in ";
            stackTrace += $" File: {sf.GetMethod()?.DeclaringType.Name}";
            stackTrace += $" at ";
            stackTrace += $" Line Number: {sf.GetFileLineNumber()}";

            stackTrace += "]"; // This signifies the start of a FUNCTION CALL
        }

        return stackTrace;
    }

    private void OnApplicationQuit()
    {
        // Deactivating the object also stops a running fade coroutine.
        gameObject.SetActive(false);
    }
}
