/*
 * Instantiates robot controllers from a prefab under this object and exposes its RectTransform
 * once Awake has run.
 */
using UnityEngine;

public class RobotManager : MonoBehaviour
{
    [SerializeField] private GameObject _robotPrefab;
    public RectTransform Rect { get; private set; }

    private void Awake()
    {
        Rect = GetComponent<RectTransform>();
    }

    public RobotController CreateRobot()
    {
        return Instantiate(_robotPrefab, transform).GetComponent<RobotController>();
    }
}
