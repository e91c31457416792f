/*
 * Shows the socket connection state by recolouring and rewording a status label and toggling a
 * disconnected panel. On a long disconnection it also pops in a maintenance screen. The handlers
 * are attached to SocketManager's static events only while this component is enabled.
 */
using UnityEngine;
using TMPro;

public class ConnectionStatusController : MonoBehaviour
{
    [SerializeField] TMP_Text _connectionStatus;
    [SerializeField] string _connectedStatement;
    [SerializeField] string _disconnectedStatement;
    [SerializeField] Color _connectedColor;
    [SerializeField] Color _disconnectedColor;
    [SerializeField] GameObject _connectionPanel;
    [SerializeField] RectTransform _maintenanceScreen;
    [SerializeField] AnimationCurve _maintAnimCurve;
    private float _maintScaleAdd = 0.1f;


    private void OnEnable()
    {
        SocketManager.OnConnection += OnConnection;
        SocketManager.DisconnectedForLong += ShowMaintenanceScreen;
    }

    /// <summary>
    /// A static event keeps a reference to each subscriber, so without this removal a destroyed
    /// controller would still receive calls.
    /// </summary>
    private void OnDisable()
    {
        SocketManager.OnConnection -= OnConnection;
        SocketManager.DisconnectedForLong -= ShowMaintenanceScreen;
    }

    private void OnConnection(bool status)
    {
        if (status)
        {
            _connectionStatus.color = _connectedColor;
            _connectionStatus.text = _connectedStatement;
            _connectionPanel.SetActive(false);
            _maintenanceScreen.gameObject.SetActive(false);
        }
        else
        {
            _connectionStatus.color = _disconnectedColor;
            _connectionStatus.text = _disconnectedStatement;
            // The maintenance screen is left as it is here; only a reconnection hides it.
            _connectionPanel.SetActive(true);
        }
    }

    private void ShowMaintenanceScreen()
    {
        _maintenanceScreen.gameObject.SetActive(true);
        HelperFunctions.Fade(0f, 1f, 0.5f, new FadeTemplate((t) =>
        {
            // Scale follows the curve's value at the fade's t, so the curve sets the shape of the
            // pop-in.
            _maintenanceScreen.localScale = Vector3.one * _maintAnimCurve.Evaluate(t);
        }));
    }
}
