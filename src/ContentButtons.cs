/*
 * Caches its required ColorTinter on Start and invokes an inspector-assigned UnityEvent whenever
 * DoOnClickEvent is called.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(ColorTinter))]
public class ContentButtons : MonoBehaviour
{
    public ColorTinter ColorTinter { get; private set; }

    [SerializeField] private UnityEvent _onClick;
    private void Start()
    {
        ColorTinter = GetComponent<ColorTinter>();
    }

    public void DoOnClickEvent()
    {
        _onClick?.Invoke();
    }
}
