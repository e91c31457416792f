/*
 * Spins the attached RectTransform around Z by _rotateSpeed degrees per second, scaled by frame
 * time.
 */
using UnityEngine;

public class SpinRect : MonoBehaviour
{
    [SerializeField]
    private float _rotateSpeed = 5.0f;

    private RectTransform _transform;

    private void Start()
    {
        _transform = GetComponent<RectTransform>();
    }

    private void Update()
    {
        _transform.eulerAngles += new Vector3(0, 0, _rotateSpeed * Time.deltaTime);
    }
}
