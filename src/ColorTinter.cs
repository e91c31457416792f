/*
 * Tints an Image relative to the colour it had in Awake and restores that colour with UnTint,
 * writing image.color at once with no fade.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ColorTinter : MonoBehaviour
{
    public Color TintColor;
    [HideInInspector] public Color OriginalColor;
    private Image image;


    private void Awake()
    {
        image = GetComponent<Image>();
        OriginalColor = image.color;
    }

    public void Tint()
    {
        image.color = OriginalColor * TintColor;
    }

    public void UnTint()
    {
        image.color = OriginalColor;
    }

    public void Tint(Color color, float val)
    {
        // Color.Lerp clamps val to 0..1, so a val of 0.25 moves a quarter of the way toward color.
        image.color = Color.Lerp(OriginalColor, color, val);
    }


}
