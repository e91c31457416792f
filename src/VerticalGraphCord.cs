/*
 * Feeds an accumulating time value into the material's "_time" shader property. The speed eases up
 * while a session runs, drops to zero when the session ends, and the time resets while waiting for
 * the next session. It follows GameManager state changes only while enabled.
 */
using UnityEngine;

public class VerticalGraphCord : MonoBehaviour
{
    [SerializeField]
    private Material _material;
    [SerializeField]
    private float _finalSpeed, _acc;

    private float _time, _speed;

    private void Start()
    {
        
    }

    private void OnEnable()
    {
        GameManager.OnStateChange += OnGameStateChanged;
    }

    private void OnDisable()
    {
        GameManager.OnStateChange -= OnGameStateChanged;
    }

    private void Update()
    {
        // Time is accumulated rather than taken from the clock, so when _speed drops to 0 the
        // shader value freezes instead of jumping.
        _time += _speed * Time.deltaTime;
        _material.SetFloat("_time", _time);

        // While the plane flies, speed eases toward _finalSpeed at a rate set by _acc rather than
        // jumping.
        if (GameManager.instance.State == GameState.RunningSession)
        {
            _speed = Mathf.Lerp(_speed, _finalSpeed, _acc * Time.deltaTime);
        }
    }

    private void OnGameStateChanged(GameState state)
    {
        switch(state)
        {
            case GameState.EndedSession:
                _speed = 0.0f;
                break;
            case GameState.WaitingForSession:
                // _speed is not touched here, so it stays at 0 from the end of a session until the
                // next session starts running.
                _time = 1.0f;
                break;
        } 
    }
}
