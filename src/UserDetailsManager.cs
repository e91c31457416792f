/*
 * Shows one row per betting player and a player count. Bets from Player and BotPlayer each create
 * a row from the prefab under this transform, keyed by id, and cash-outs from either animate that
 * id's row. On EndedSession the bet and cash-out labels get the current currency appended. On
 * WaitingForSession all rows are destroyed and the count goes back to zero. The displayed count is
 * not the number of rows: each bet adds a random 30 to 64.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class UserDetailsManager : MonoBehaviour
{
    [SerializeField] private GameObject _userDetailsPrefab;
    
    [SerializeField] private List<Sprite> _userImages;
    
    //Replace these word as needed 
    [Header("Labels")]
    [SerializeField] private TMP_Text _betText;
    /// <summary>
    /// A prefix only; the currency is appended when a session ends.
    /// </summary>
    private string _betString = "Bet ";
    [SerializeField] private TMP_Text _cashoutText;
    private string _cashoutString = "Cash out ";
    
    //Here Starts The Things About Player Count
    [Header("Player Count")] 
    [SerializeField] private TMP_Text _playerCountText;
    private int _playerCount = 0;
    
    
    private Dictionary<string, UserDetailsUI> _users = new Dictionary<string, UserDetailsUI>();

    private void OnEnable()
    {
        GameManager.OnStateChange += OnGameStateChanged;
        
        Player.OnPlaceBet += OnPlaceBet;
        BotPlayer.PlaceBet += OnPlaceBet;
        
        Player.OnCashOut+= OnCashOut;
        BotPlayer.Cashout += OnCashOut;
    }

    private void OnDisable()
    {
        GameManager.OnStateChange -= OnGameStateChanged;
        Player.OnPlaceBet -= OnPlaceBet;
        BotPlayer.PlaceBet -= OnPlaceBet;
        
        Player.OnCashOut-= OnCashOut;
        BotPlayer.Cashout -= OnCashOut;
    }

    private void OnGameStateChanged(GameState state)
    {
        switch (state)
        {
            case GameState.EndedSession:
                _betText.text = _betString + GameManager.instance.Currency;
                _cashoutText.text = _cashoutString + GameManager.instance.Currency;
                break;
            case GameState.WaitingForSession:
                foreach (var userUI in _users)
                {
                    Destroy(userUI.Value.gameObject);
                }
                // The dictionary is cleared after the loop, because removing entries inside the
                // foreach would throw.
                _users.Clear();
                
                //Here To Reset Player Count
                _playerCount = 0;
                _playerCountText.text = _playerCount.ToString();

                break;
        }
    }

    private void OnPlaceBet(string id, float stake)
    {
        var userUI = Instantiate(_userDetailsPrefab, transform).GetComponent<UserDetailsUI>();
        // The int overload of Random.Range excludes the maximum, so any sprite index can be
        // picked; _userImages needs at least one sprite, or the indexer throws.
        userUI.Icon.sprite = _userImages[Random.Range(0, _userImages.Count)];
        userUI.Balance.text = stake.ToString();
        userUI.ID.text = id;

        // A second bet with the same id replaces the stored row, and the earlier row is destroyed.
        if (_users.TryGetValue(id, out var oldUserUI))
            Destroy(oldUserUI.gameObject);
        _users[id] = userUI;
        
        //Here To Restablish Player Count
        _playerCount += Random.Range(30, 65);
        _playerCountText.text = _playerCount.ToString();
    }

    private void OnCashOut(string id, float stake, float winnings)
    {
        // Cash-outs for ids with no row, such as after the waiting-state reset, are ignored.
        if(_users.ContainsKey(id) == false)
            return;
        
        // The second argument is the multiplier: a stake of 10 winning 25 passes 2.5. A zero stake
        // gives an infinite or NaN float.
        _users[id].AnimateWin(winnings, winnings/ stake);
    }
}
