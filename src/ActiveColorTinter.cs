/*
 * Flashes an Image to a tinted colour and fades it back to OriginalColor over _returnTime seconds
 * in a coroutine. A Tint call during a running fade restarts that fade from the new colour instead
 * of starting a second coroutine, because the running loop rereads _returnState and _newColor on
 * every frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ActiveColorTinter : MonoBehaviour
{
    [SerializeField] float _returnTime = 1f;
    public Color TintColor;
    public Color OriginalColor;
    private Image image;
    private float _returnState;
    private Color _newColor;


    private void Awake()
    {
        image = GetComponent<Image>();
    }

    private void OnEnable()
    {
        // Starts past _returnTime so the first Tint after enabling takes the branch that starts
        // the coroutine.
        _returnState = _returnTime + 1;
    }

    public void Tint()
    {
        // The colours are multiplied component by component: a white OriginalColor times a
        // TintColor of (0.5, 0.5, 0.5, 1) gives mid grey.
        _newColor = OriginalColor * TintColor;
        ReturnToOriginal();
    }

    public void Tint(Color color, float val)
    {
        _newColor = Color.Lerp(OriginalColor, color, val);
        ReturnToOriginal();
    }

    private void ReturnToOriginal()
    {
        if (_returnState >= _returnTime)
        {
            StartCoroutine(ReturnToOrigninalCor());
        }
        else
        {
            _returnState = 0f;
        }
    }

    private IEnumerator ReturnToOrigninalCor()
    {
        _returnState = 0f;
        while (_returnState < _returnTime)
        {
            // Elapsed seconds over _returnTime, so the colour reaches the original as the fade ends.
            image.color = Color.Lerp(_newColor, OriginalColor, _returnState / _returnTime);
            _returnState += Time.deltaTime;
            yield return null;
        }
        image.color = OriginalColor;
    }


}
