/*
 * Moves the plane toward a target picked by the game state. While a session runs, it eases toward
 * a fixed point plus a random x/y offset that is re-rolled every few seconds; while waiting, it
 * eases toward a runway point. GameManager state changes reset its local position, set the
 * animator's gear flag, and at session end push it along an up-and-forward line. The static
 * Transform exposes its transform to other code once Awake has run.
 */
using System;
using UnityEngine;

public class PlaneController : MonoBehaviour
{
    [SerializeField] private Vector3 _desiredPos;
    [SerializeField] private float _lerpSpeed;

    [SerializeField] private Vector2 _minOffset;
    [SerializeField] private Vector2 _maxOffset;
    
    //When Waiting For Session
    [Header("Runway During Waiting")]
    [SerializeField] private Vector3 _runwayPos;
    [SerializeField] private float _runwayLerpSpeed;
    [SerializeField] private Animator _animator;
    
    [Header("Randomize Movement When FLying")]
    [SerializeField] private float _timeToChangePos = 4;
    
    //Shoot Ball At Session End
    [Space, Header("Shoot Ball At Session End")]
    [SerializeField] private float _lerpDistanceAtEnd = 4;
    
    private Vector3 _posOffset = Vector3.zero;
    private float _timer;
    public static Transform Transform;

    private void Awake()
    {
        // Each instance overwrites the static, so with several planes the last one to wake is the
        // one exposed.
        Transform = transform;
    }

    private void OnEnable()
    {
        GameManager.OnStateChange += OnGameStateChanged;
    }

    private void OnDisable()
    {
        GameManager.OnStateChange -= OnGameStateChanged;
    }

    private void Start()
    {
        // The offset stays zero until the first countdown of _timeToChangePos seconds runs out.
        _timer = _timeToChangePos;
    }

    private void Update()
    {
        if (GameManager.instance.State == GameState.RunningSession)
        {
            // A factor of speed times deltaTime covers that fraction of the remaining gap each
            // frame, so the plane slows as it nears the target. For example, speed 2 at 60 fps
            // closes about 3.3% of the gap per frame. Vector3.Lerp clamps the factor to 1, so a
            // large speed or frame time snaps straight to the target.
            transform.position = Vector3.Lerp(transform.position, _desiredPos + _posOffset, _lerpSpeed * Time.deltaTime);
        }
        else if(GameManager.instance.State == GameState.WaitingForSession)
        {
            transform.position = Vector3.Lerp(transform.position, _runwayPos, _runwayLerpSpeed * Time.deltaTime);
        }

        // The countdown runs in every state, so the offset keeps changing while waiting too, but
        // it only affects the RunningSession target.
        if (_timer < 0)
        {
            _timer = _timeToChangePos;
            // The offset moves only x and y; z stays at the desired position's.
            _posOffset = new Vector3(UnityEngine.Random.Range(_minOffset.x, _maxOffset.x), UnityEngine.Random.Range(_minOffset.y, _maxOffset.y), 0f);
        }
        else
        {
            _timer -= Time.deltaTime;
        }
    }

    private void OnGameStateChanged(GameState state)
    {
        switch (state)
        {
            case GameState.WaitingForSession:
                // Zero local position puts the plane back on its parent's origin before the runway
                // lerp takes over.
                transform.localPosition = Vector3.zero;
                break;
            case GameState.RunningSession:
                _animator.SetBool("HideGear", true);
                break;
            case GameState.EndedSession:
                // In EndedSession neither branch of Update moves the plane, so only the fade
                // started here moves it.
                ShootBallOnSessionEnd();
                _animator.SetBool("HideGear", false);
                break;
        }
    }

    private void ShootBallOnSessionEnd()
    {
        // The direction is not normalised, so the plane travels about 1.04 times
        // _lerpDistanceAtEnd. With 4, lerpTo is the current position plus (4, 1.2, 0). The target
        // is captured once and stays fixed while the plane moves.
        Vector3 lerpTo = transform.position + new Vector3(1, 0.3f, 0) * _lerpDistanceAtEnd;
        HelperFunctions.Fade(0, 1, 0.5f, new FadeTemplate((t) =>
        {
            transform.position = Vector3.Lerp(transform.position, lerpTo, t);
        }));
    }
}
