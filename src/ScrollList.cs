/*
 * Positions a RectTransform so that a chosen element of an evenly divided list sits at its centre,
 * either at once or eased a step per call. SetListVariables sets the axis and element count and
 * makes the required ContentSizeFitter grow along that axis.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ContentSizeFitter))]
public class ScrollList : MonoBehaviour
{
    [SerializeField] private int _elementCount;
    [SerializeField] private float _scrollSpeed = 5;
    [SerializeField] private ScrollListAxis _axis;

    private RectTransform _scrollRect;


    private void Awake()
    {
        _scrollRect = GetComponent<RectTransform>();
    }

    public void ScrollToElement(int index)
    {
        Vector2 pos = GetTargetPos(index);
        _scrollRect.anchoredPosition = pos;
    }

    /// <summary>
    /// Each call moves _scrollSpeed * deltaTime of the remaining gap, e.g. 5 * 0.016 = 0.08, so
    /// repeated calls ease toward the target.
    /// </summary>
    public void ScrollToElement_Update(int index)
    {
        Vector2 pos = GetTargetPos(index);

        _scrollRect.anchoredPosition = Vector2.Lerp(_scrollRect.anchoredPosition, pos, _scrollSpeed * Time.deltaTime);
    }

    public void ScrollToElement_Update(int index, int ElementCount)
    {
        _elementCount = ElementCount;
        ScrollToElement_Update(index);
    }

    /// <summary>
    /// Divides the current size evenly by _elementCount, which must be positive. Horizontal
    /// example: width 400, 4 elements, index 1 gives 200 - 150 = 50. Vertical with height 400 gives
    /// 150 - 200 = -50. The other coordinate is kept.
    /// </summary>
    private Vector2 GetTargetPos(int index)
    {
        Vector2 goalPos = Vector2.zero;
        switch (_axis)
        {
            case ScrollListAxis.Horizontal:
                {
                    //incase width is changed during runtime, we recalculate every time
                    float width = _scrollRect.rect.width;
                    float elementwidth = width / _elementCount;
                    goalPos = new Vector2((width / 2) - (index * elementwidth + (elementwidth / 2)), _scrollRect.anchoredPosition.y);
                }
                break;
            case ScrollListAxis.Vertical:
                {
                    //incase height is changed during runtime, we recalculate every time
                    float height = _scrollRect.rect.height;
                    float elementHeight = height / _elementCount;
                    goalPos = new Vector2(_scrollRect.anchoredPosition.x, (index * elementHeight + (elementHeight / 2)) - (height / 2));
                }
                break;
        }

        return goalPos;
    }

    /// <summary>
    /// The fitter uses MinSize only along the scrolling axis.
    /// </summary>
    public void SetListVariables(ScrollListAxis axis, int elementCount)
    {
        _axis = axis;
        _elementCount = elementCount;
        ContentSizeFitter sizeFitter = GetComponent<ContentSizeFitter>();
        switch (_axis)
        {
            case ScrollListAxis.Vertical:
                {
                    sizeFitter.verticalFit = ContentSizeFitter.FitMode.MinSize;
                    sizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                }
                break;
            case ScrollListAxis.Horizontal:
                {
                    sizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
                    sizeFitter.horizontalFit = ContentSizeFitter.FitMode.MinSize;
                }
                break;
        }
    }
}
