/*
 * Draws a curve from a fixed start point to an offset target by stretching this sprite over the
 * box between the two points and passing a cubic's coefficients to its material. The curve is
 * redrawn each frame while waiting or running. When a round ends it is hidden, and when the next
 * wait begins it is redrawn toward the plane's parent before it is shown.
 */
using UnityEngine;

public class GainsTrajectory : MonoBehaviour
{
    [SerializeField] private Vector3 _startPosition;
    [SerializeField] private Transform _endPositionTarget;
    [SerializeField] private Vector3 _endPosOffset;
    [SerializeField] private Vector3 _startDir;
    [SerializeField] private Vector3 _endDir;

    private C1CubicCurve _c1Curve;
    private Material _material;
    private Camera _cam;
    private SpriteRenderer _spriteRenderer;

    private void OnEnable()
    {
        GameManager.OnStateChange += OnGameStateChanged;
    }
    private void OnDisable()
    {
        GameManager.OnStateChange -= OnGameStateChanged;
    }
    // Awake, since GameManager's Start already raises the waiting state that redraws the curve.
    private void Awake()
    {
        _c1Curve = new();
        _spriteRenderer = GetComponent<SpriteRenderer>();
        // Reading material gives this renderer its own instance, so the coefficients set below
        // affect only this sprite.
        _material = _spriteRenderer.material;
        _cam = FindFirstObjectByType<Camera>();
    }

    private void Update()
    {
        if (GameManager.instance.State != GameState.RunningSession && GameManager.instance.State != GameState.WaitingForSession) return;

        Vector3 ep = _endPositionTarget.position + _endPosOffset;
        Vector3 sp = _startPosition;
        UpdateTrajectory(sp, ep);
    }

    private void UpdateTrajectory(Vector3 startPos, Vector3 endPos)
    {
        Vector3 screenBot = _cam.ScreenToWorldPoint(new Vector3(0, 0, _cam.nearClipPlane));

        // A coordinate that lies past the bottom-left screen corner is moved to that corner's.
        if (startPos.x < screenBot.x)
            startPos.x = screenBot.x;
        if (startPos.y < screenBot.y)
            startPos.y = screenBot.y;

        // Setting the scale to the end-minus-start vector and centring the sprite on their
        // midpoint makes it cover the box between the points. A target left of or below the start
        // gives a negative scale and a mirrored sprite.
        transform.localScale = endPos - startPos;
        transform.position = (endPos + startPos) / 2;

        // The curve runs t from 0 to 1 across the sprite, so the slopes are scaled by its height.
        // With a height of 2 and a start direction y of 0.5, the start slope is 1.
        _c1Curve.CalculateCoefficients(startPos.y, _startDir.y * transform.localScale.y, endPos.y, _endDir.y * transform.localScale.y);

        _material.SetFloat("_a", _c1Curve.A);
        _material.SetFloat("_b", _c1Curve.B);
        _material.SetFloat("_c", _c1Curve.C);
        _material.SetFloat("_d", _c1Curve.D);
    }

    private void OnGameStateChanged(GameState state)
    {
        if(state == GameState.EndedSession)
        {
            _spriteRenderer.enabled = false;
            UpdateTrajectory(_startPosition, PlaneController.Transform.parent.position + _endPosOffset);
        }
        else if(state == GameState.WaitingForSession)
        {
            UpdateTrajectory(_startPosition, PlaneController.Transform.parent.position + _endPosOffset);
            _spriteRenderer.enabled = true;
        }
    }
}
