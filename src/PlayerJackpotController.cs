/*
 * Colours and labels a player's jackpot win by tier, copies that colour to the texts, particle
 * start colour and images, then fires the winJackpot animator trigger. Two parameterless public
 * methods play the particle burst and the win sound separately.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerJackpotController : MonoBehaviour
{

    [SerializeField] private Animator _jackpotAnimator;
    [SerializeField] private ParticleSystem _jackpotPS;
    [SerializeField] private TMP_Text _jackpotTypeText, _jackpotAmountText;
    [SerializeField] private Image[] _winJackpotImages;

    [Header("Colors")]
    [SerializeField] private Color _bronze;
    [SerializeField] private Color _silver, _gold;

    [Header("Jackpot Texts")]
    [SerializeField] private string _bronzeText;
    [SerializeField] private string _silverText, _goldText;



    public void RunJackpotAnim(float amount, string type)
    {
        Color color = Color.white;
        // Lower-casing makes the match case-insensitive. An unrecognised type keeps white and
        // leaves the type text as it was, so Platinum would show the previous label in white.
        switch (type.ToLower())
        {
            case ("bronze"):
                color = _bronze;
                _jackpotTypeText.text = _bronzeText;
                break;
            case ("silver"):
                color = _silver;
                _jackpotTypeText.text = _silverText;
                break;
            case ("gold"):
                color = _gold;
                _jackpotTypeText.text = _goldText;
                break;
        }
        _jackpotTypeText.color = color;
     
        _jackpotAmountText.text = GameManager.instance.Currency + " " + amount.ToString("0.00");
        _jackpotAmountText.color = color;
        // MainModule is a struct, but its setters write through to the particle system, so no
        // reassignment is needed.
        ParticleSystem.MainModule psColor = _jackpotPS.main;
        psColor.startColor = color;

        for(int i = 0; i < _winJackpotImages.Length; i++)
        {
            _winJackpotImages[i].color = color;
        }

        _jackpotAnimator.SetTrigger("winJackpot");
    }

    public void TriggerParticle()
    {
        _jackpotPS.Play();
    }

    public void PlayAudio()
    {
        AudioManager.instance.PlaySfx(SoundClips.JackpotWin);
    }
}
