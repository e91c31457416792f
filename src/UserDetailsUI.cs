/*
 * Holds a user entry's UI references and plays its win animation: it shows the outline, the odds
 * and the win labels, starts the particles, and pulses the win label's scale.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UserDetailsUI : MonoBehaviour
{
    [SerializeField]
    private float _winScaleAnimDuration = 1.0f;
    [SerializeField]
    private float _scaleAddition = 0.5f;

    public Image Icon;
    public Image Outline;
    public TMP_Text ID;
    public TMP_Text Balance;

    public TMP_Text wins;
    public TMP_Text odds;

    [Header("Win Aniamtion")]
    [SerializeField]
    private ParticleSystem _winsParticle;

    public void AnimateWin(float win, float odd)
    {
        Outline.gameObject.SetActive(true);

        odds.transform.parent.gameObject.SetActive(true);
        odds.color = GameManager.instance.HistoryManager.GetGainColor(odd);
        // Two decimals plus an X suffix, so an odd of 2.5 shows as "2.50X".
        odds.text = odd.ToString("0.00") + "X";

        wins.gameObject.SetActive(true);
        wins.text = win.ToString("0.00");
        _winsParticle.Play();
        // For t running from 0 to 1, Sin(PI*t) rises from 0 to 1 and back to 0. With the default
        // 0.5, the scale grows from 1 to 1.5 at the midpoint and returns to 1.
        HelperFunctions.Fade(0f, 1f, _winScaleAnimDuration, (float t) => {
            wins.rectTransform.localScale = Mathf.Sin(Mathf.PI * t) *
                _scaleAddition * Vector3.one + Vector3.one;
        });
    }
}
