/*
 * Shows one jackpot entry, tinting label and amount alike; 12.5 displays "12.50".
 */
using TMPro;
using UnityEngine;

public class JackpotUI : MonoBehaviour
{
    public TMP_Text Label;
    public TMP_Text Amount;

    public void SetDetails(string label, float amount, Color color)
    {
        Label.text = label;
        Amount.text = amount.ToString("0.00");
        Label.color = color;
        Amount.color = color;
    }
}
