/*
 * Settings hooks for play testing that toggle the test manager together with a tick mark and cycle
 * its tester count.
 */
using TMPro;
using UnityEngine;

public class PlayTesterSettings : MonoBehaviour
{
    [SerializeField] PlayTestManager _playTesterMan;
    public void Toggle(GameObject tick)
    {
        bool enabled = _playTesterMan.enabled;
        _playTesterMan.enabled = !enabled;
        tick.SetActive(!enabled);
    }

    private int _playerCount = 1;
    //1 based index
    public void SetPlayerNo(TMP_Text text)
    {
        _playerCount++;
        // Successive presses give 2, 3, and so on up to 12, then wrap back to 1.
        if (_playerCount > 12)
            _playerCount = 1;
        _playTesterMan.NoOfTesters = _playerCount;
        text.text = _playerCount.ToString();
    }

    private void OnDisable()
    {
        if( _playTesterMan.enabled )
       {
        // Besides the manager's own Start, this is the only place a changed count rebuilds the
        // tester list.
        _playTesterMan.RefreshTestPlayers();
       }
    }

}
