/*
 * Scrolls a material by writing an accumulated time value, easing its speed toward _finalSpeed
 * while waiting for a session and stopping it when one ends.
 */
using UnityEngine;

public class HorizontalGraphCord: MonoBehaviour
{
    [SerializeField] Material _material;
    [SerializeField] float _finalSpeed;
    [SerializeField] float _acc;
    float _time = 0;
    float _speed = 0;
    
    void Start()
    {
    }

    void OnEnable()
    {
        GameManager.OnStateChange += OnGameStateChanged;
    }

    void OnDisable()
    {
        GameManager.OnStateChange -= OnGameStateChanged;
    }

    void Update()
    {
        _time += _speed * Time.deltaTime;
        _material.SetFloat("_time", _time);
        if (GameManager.instance.State == GameState.WaitingForSession)
        {
            // Each frame closes the gap by _acc times deltaTime, so speed approaches _finalSpeed.
            _speed = Mathf.Lerp(_speed, _finalSpeed, _acc * Time.deltaTime);
        }
    }

    void OnGameStateChanged(GameState state)
    {
        if (state == GameState.EndedSession)
        {
            _speed = 0;
            // Wrapping into 0..π keeps the accumulated time from growing across sessions.
            _time %= Mathf.PI;
        }
    }
}
