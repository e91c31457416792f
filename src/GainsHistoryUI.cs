using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GainsHistoryUI : MonoBehaviour
{
    [SerializeField] private TMP_Text _text;
    [SerializeField] private Image _image;

    public Color Color => _text.color;

    //To store the state at Gainshistory letter when an timer running is in progress and gains history string hasn't yet reset
    public string Text => _text.text;

    private void OnEnable()
    {
    }


    public void SetColor(Color color)
    {
        // Only the text is recoloured, and Color reports the text colour.
        _text.color = color;
    }

    public void SetText(string text)
    {
        _text.text = text;
    }
}
