/*
 * Turns mouse clicks from raw input devices into seated players and keeps the seats matched to
 * connected devices. A left click from an unseen device either takes over the most recently
 * disconnected seat or, after fetching the server's virtual players, creates a new seat from that
 * list or through the cashier socket call. _waitingList stops one device from starting two
 * creations at once. Device changes move players whose handle has vanished into
 * _disconnectedPlayers. The class also routes free bets to their player and counts stakes and
 * cash-outs each session to trigger the last-man-standing award. Every frame it ticks each
 * connected player and then runs the queued callbacks.
 */
using System.Collections.Generic;
using UnityEngine;
using RawInput_dll;
using UnityEngine.Networking;
using System.Linq;
using SocketIOClient;
using System;

public class PlayerManager : MonoBehaviour
{
    public static event Action<Player, FreeBet> OnFreeBet;
    public static event Action<Player, float> OnLastManStanding;
    public static event Action PostPlayersChanged;

    /// <summary>
    /// Callbacks queued during the frame; Update runs them once after all players have updated,
    /// then clears them.
    /// </summary>
    private Action _postFunctions;

    [SerializeField] private GameObject _playerUIPrefab;
    [SerializeField] private RobotManager _chuteManager;

    public RectTransform Rect { get; private set; }
    public List<Player> Players { get; private set; } = new List<Player>();
    /// <summary>
    /// Seats whose device vanished; they keep their state and are handed to the next new device
    /// that clicks.
    /// </summary>
    private List<Player> _disconnectedPlayers = new List<Player>();
    /// <summary>
    /// Device handles with a seat creation in flight; each is removed once its request returns,
    /// whatever the outcome.
    /// </summary>
    private List<nint> _waitingList = new List<nint>();
    
    private Vector3 _playerUISeedColor;
    /// <summary>
    /// Counts of bets and cash-outs since the last WaitingForSession; when the two are equal, that
    /// cash-out is the session's last.
    /// </summary>
    private int _stakedPlayers;
    private int _cashedPlayers;

    private void OnEnable()
    {
        InputRedirector.OnRawInputMessage += CreateNewPlayer;
        InputRedirector.OnDeviceChange += RevalidateConnectedDevices;
        PlayTester.Click += ProcessCreateNewPlayer;
        PlayTestManager.PlayTestersDisabled += RevalidateConnectedDevices;
        GameManager.FreeBetReceived += OnFreeBetReceived;
        GameManager.OnStateChange += OnGameStateChanged;
        Player.OnPlaceBet += OnPlaceBet;
        Player.OnCashOut += OnCashOut;
        PlayerDetailsUI.PlayerUIToggled += OnPlayerUIToggled;
        // The seats' handlers are static, so they stop and start again with their manager.
        foreach (Player player in Players.Concat(_disconnectedPlayers)) player.SubscribeToInput();
    }

    private void OnDisable()
    {
        InputRedirector.OnRawInputMessage -= CreateNewPlayer;
        InputRedirector.OnDeviceChange -= RevalidateConnectedDevices;
        PlayTester.Click -= ProcessCreateNewPlayer;
        PlayTestManager.PlayTestersDisabled -= RevalidateConnectedDevices;
        GameManager.FreeBetReceived -= OnFreeBetReceived;
        GameManager.OnStateChange -= OnGameStateChanged;
        Player.OnPlaceBet -= OnPlaceBet;
        Player.OnCashOut -= OnCashOut;
        PlayerDetailsUI.PlayerUIToggled -= OnPlayerUIToggled;
        foreach (Player player in Players.Concat(_disconnectedPlayers)) player.DeSubscripeToInput();
    }

    private void Start()
    {
        Rect = GetComponent<RectTransform>();
        // Random offsets drawn once per run and passed, with the seat index, to RandomColorGen for
        // each new seat's colour.
        _playerUISeedColor = new Vector3(UnityEngine.Random.Range(0f, 2000f), UnityEngine.Random.Range(0f, 2000f), UnityEngine.Random.Range(0f, 2000f));
    }

    void Update()
    {
        foreach(Player player in Players)
        {
            player.Update();
        }
        // Runs after every player has updated; two UI toggles in one frame queue two lambdas and
        // so raise PostPlayersChanged twice.
        _postFunctions?.Invoke();
        _postFunctions = null;
    }

    private void OnPlayerUIToggled()
    {
        _postFunctions += () => { PostPlayersChanged?.Invoke(); };
    }

    private void OnFreeBetReceived(FreeBet freeBet)
    {
        // Matches Tag against the bet's playerId, searching only connected seats.
        Player player = Players.Find(x => x.Tag == freeBet.playerId);
        OnFreeBet?.Invoke(player, freeBet);
    }

    private void RevalidateConnectedDevices()
    {
        GameManager.instance.EventLogger.LogData("Connected Devices Changed", "", DataLogger.LogType.General);
        Rawinputdevicelist[] devices = RawInputHelperFunctions.GetListOfDevices();

        // Walks backwards so that RemoveAt does not shift an unvisited player into the current
        // index.
        for(int i = Players.Count - 1; i >= 0; i--)
        {
            bool found = false;
            for(int j = 0; j < devices.Length; j++)
            {
                if(Players[i].HDevice == devices[j].hDevice)
                {
                    found = true;
                    break;
                }
            }

            // Players on a zero handle are never moved, whatever the device list holds.
            if(!found && Players[i].HDevice != IntPtr.Zero)
            {
                Players[i].PlayerUI.UpdateDisconnected(true);
                // Setting -1 stops the seat from matching its old handle. If that device clicks
                // again it counts as new and takes the last disconnected seat, which need not be
                // its old one.
                Players[i].HDevice = -1;
                _disconnectedPlayers.Add(Players[i]);
                Players.RemoveAt(i);
            }
        }
    }

    private void CreateNewPlayer(nint lParam)
    {
        ProcessCreateNewPlayer(RawInputHelperFunctions.GetRawInputData(lParam));
    }

    private void ProcessCreateNewPlayer(InputData data)
    {
        // Left and right button-down events are both logged, but only a left button-down goes on
        // to seat creation.
        if(data.header.dwType == (uint)RawInput_dll.InputType.RIM_TYPEMOUSE)
        {
            switch(data.data.mouse.usButtonFlags)
            {
                case ((ushort)RawInput_dll.MOUSE.MOUSE_LEFT_BUTTON_DOWN):
                    GameManager.instance.EventLogger.LogData("Left Click", data.header.hDevice.ToString(), DataLogger.LogType.General);
                    break;
                case ((ushort)RawInput_dll.MOUSE.MOUSE_RIGHT_BUTTON_DOWN):
                    GameManager.instance.EventLogger.LogData("Right Click", data.header.hDevice.ToString(), DataLogger.LogType.General);
                    break;
            }
        }

        if(data.header.dwType != (uint)RawInput_dll.InputType.RIM_TYPEMOUSE || data.data.mouse.usButtonFlags != ((ushort)RawInput_dll.MOUSE.MOUSE_LEFT_BUTTON_DOWN)) return;

        if(AuthManager.AuthCompleted == false) return;
        // A device that is already seated or has a creation pending is ignored, so repeated clicks
        // start at most one creation.
        if(Players.Find(x => x.HDevice == data.header.hDevice) != null) return;
        if(_waitingList.Contains(data.header.hDevice)) return;
        _waitingList.Add(data.header.hDevice);

        //first check if there's a disconnected player available
        if(_disconnectedPlayers.Count > 0)
        {
            int lastIndex = _disconnectedPlayers.Count - 1;
            _disconnectedPlayers[lastIndex].HDevice = data.header.hDevice;
            _disconnectedPlayers[lastIndex].PlayerUI.UpdateDisconnected(false);
            Players.Add(_disconnectedPlayers[lastIndex]);
            _disconnectedPlayers.RemoveAt(lastIndex);
            _waitingList.Remove(data.header.hDevice);
        }
        else
        {
            AuthManager.GetPlayers((HttpResponse response, List<VirtualPlayer> players) =>
            {
                _waitingList.Remove(data.header.hDevice);
                if(players == null) return;
                
                // Tag is computed when the reply arrives. With two seats and five virtual players
                // it is 3 and picks players[2]; with five seats it is 6 and goes to the cashier
                // instead.
                int tag = Players.Count + 1;
                if(tag <= players.Count)
                {
                    CreatePlayerObject(data, players[tag - 1]);
                }
                else
                {
                    //Ask Server for a new player instead of continuing if tag is more than players
                    CreatePlayerThroughCashier(data, tag);
                }
            });
        }
    }

    private void CreatePlayerObject(InputData data, VirtualPlayer vplayer)
    {
        PlayerDetailsUI newPlayerUI = GameObject.Instantiate(_playerUIPrefab, transform).GetComponent<PlayerDetailsUI>();
        newPlayerUI.ParentRect = Rect;
        // The colour index is the seat count before this player is added, so the first seat uses
        // index 0.
        Color scaleDownColor = HelperFunctions.ScaleColorDown(HelperFunctions.RandomColorGen(Players.Count, _playerUISeedColor));
        Players.Add(new Player(
            vplayer.playerId, 
            newPlayerUI, scaleDownColor, data.header.hDevice, 
            vplayer.wallet, 
            vplayer.playLevel, 
            vplayer.id, 
            vplayer.cashierId,
            vplayer.agentId,
            _chuteManager
        ));
    }

    public static string GetDeviceCode(nint hDevice)
    {
        if(hDevice == IntPtr.Zero) 
        {
            return "default";
        }

        // Drops the first four characters of the device name, splits it on '#' and returns the
        // first segment holding both VID and PID; a name with no such segment gives null.
        string[] wholeString = RawInputHelperFunctions.GetRawDeviceName(hDevice).Substring(4).Split('#');
        for(int i = 0; i < wholeString.Length; i++)
        {
            if(wholeString[i].Contains("VID") && wholeString[i].Contains("PID"))
            {
                return wholeString[i];
            }
        }

        return null;
    }

    private async void CreatePlayerThroughCashier(InputData data, int tag)
    {
        CreateNewPlayerData newPlayerData = new CreateNewPlayerData()
        {
            cashierId = GameManager.CashierId,
            deviceId = GameManager.DeviceId,
            playerId = tag
        };

        Debug.Log("createPlayerData sent: " + JsonUtility.ToJson(newPlayerData));
        // The send time is kept so the response time in seconds can be logged when the ack
        // arrives.
        float sendTime = Time.time;
        await SocketManager.instance.EmitAsyncWithAckNTimeout("createNewPlayer", (res) => 
        {
            _waitingList.Remove(data.header.hDevice);
            // A null ack is treated as a timeout: the error is shown and no seat is created.
            if(res == null) 
            {
                ErrorManager.instance.DisplayError(ErrorManager.CheckInternet);
                GameManager.instance.EventLogger.LogData("CreatePlayer Timeout", "Server Timeout", DataLogger.LogType.Network);
                return;
            }
            try
            {
                string result = res.GetValue<string>();
                Debug.Log("createPlayerData result: " + result);
                GameManager.instance.EventLogger.LogData("CreatePlayer", $"Response Time: {Time.time - sendTime}, Response: {result}", DataLogger.LogType.Network);
                CreateNewPlayerResponse newPlayerResponse = JsonUtility.FromJson<CreateNewPlayerResponse>(result);
                // Only the status "ok" creates the seat from the returned data; any other status,
                // or a parse exception, shows the connectivity error.
                if(newPlayerResponse.status.Equals("ok"))
                {
                    CreatePlayerObject(data, newPlayerResponse.data);
                }
                else
                {
                    ErrorManager.instance.DisplayError(ErrorManager.CheckInternet);
                    GameManager.instance.EventLogger.LogData("CreatePlayer Status Not OK", "response: " + result, DataLogger.LogType.Network);
                }
                Debug.Log(result);
            }
            catch(Exception e)
            {
                ErrorManager.instance.DisplayError(ErrorManager.CheckInternet);
                GameManager.instance.EventLogger.LogData("PlaceBet Failed", e.Message, DataLogger.LogType.Network);
            }

        }, GameManager.EmitTimeout, JsonUtility.ToJson(newPlayerData));
    }

    private void OnPlaceBet(string tag, float amount)
    {
        // Counted once per bet event, so these counts track bets rather than distinct players.
        _stakedPlayers++;
    }

    private void OnCashOut(string tag, float amount, float winnings)
    {
        _cashedPlayers++;
        // The check passes only on the cash-out that makes both counts equal with at least three.
        // With four bets, the first three cash-outs return here and the fourth gets through.
        if(_stakedPlayers != _cashedPlayers) return;
        if(_cashedPlayers < 3) return;

        AuthManager.GetLastmanDetails((HttpResponse httpRes, LastManCashierResponse lastmanRes) =>
        {
            // A default response means there is no last-man setting, so nothing is sent.
            if(lastmanRes.Equals(default(LastManCashierResponse))) return;
            // The closing cash-out's amount must reach minStakeToWin for the award to go ahead.
            if(amount < lastmanRes.minStakeToWin)
            {
                Debug.Log("lastman stake less than required: stake: " + amount + ", minStake: " + lastmanRes.minStakeToWin);
                return;
            }

            // A player who unplugged since the cash-out still holds the seat and gets the award.
            Player player = Players.Concat(_disconnectedPlayers).FirstOrDefault(x => x.Tag.ToString() == tag);
            // The count passed on is _cashedPlayers as read when this callback runs, not at the
            // time of the cash-out.
            EmitLastManStanding(lastmanRes, player, _cashedPlayers, winnings);
        });
    }

    private async void EmitLastManStanding(LastManCashierResponse lmsCashierResponse, Player player, int playerCount, float winnings)
    {
        LastManStanding lms = new LastManStanding()
        {
            lastmanId = lmsCashierResponse._id,
            deviceId = GameManager.DeviceId,
            playerId = player.Tag,
            numberOfPlayers = playerCount
        };

        Debug.Log("lms emit: " + JsonUtility.ToJson(lms));
        await SocketManager.instance.EmitAsyncWithAckNTimeout("dropLastman", (response) => 
        {
            if(response == null)
            {
                ErrorManager.instance.DisplayError(ErrorManager.CheckInternet);
                GameManager.instance.EventLogger.LogData("DropLastman Timeout", "Server Timeout", DataLogger.LogType.Network);
                return;
            }
            string result = response.GetValue<string>();
            Debug.Log("lms result: " + result);
            float winAmount = 0;
            // The percentage tier depends on player count: 8 or more, 5 to 7, or 3 to 4, and fewer
            // gives 0. For 6 players with a fivePlayersPercentage of 0.1 and winnings of 200, the
            // award is 20.
            if(playerCount >= 8)
            {
                winAmount = lmsCashierResponse.eightPlayersPercentage * winnings;
            }
            else if(playerCount >= 5)
            {
                winAmount = lmsCashierResponse.fivePlayersPercentage * winnings;
            }
            else if(playerCount >= 3)
            {
                winAmount = lmsCashierResponse.threePlayersPercentage * winnings;
            }
            // The event is raised for any non-null ack; the result string is only logged.
            OnLastManStanding?.Invoke(player, winAmount);
        }, GameManager.EmitTimeout, JsonUtility.ToJson(lms));
    }

    private void OnGameStateChanged(GameState state)
    {
        if(state == GameState.WaitingForSession)
        {
            // Resetting both counters while the next session is awaited keeps one session's bets
            // from pairing with another's cash-outs.
            _stakedPlayers = 0;
            _cashedPlayers = 0;
        }
    }
}
