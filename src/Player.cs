/*
 * Drives one seat at a shared crash-betting table from its own mouse: raw input and the test
 * clicker both go through one device filter to clicks, wheel and holds, which place bets, cash
 * out, change the stake level or toggle automatic play. Bets and cashouts go to the server over
 * the socket with an acknowledgement timeout, and a single network-status field keeps only one
 * request open at a time. Game-state, gains, funding and jackpot events from static sources update
 * the card, and wallet data pulled from AuthManager refreshes balance, bonus and base level. The
 * robot animation blocks wallet refreshes until its balance animation ends, so the shown balance
 * does not jump mid-flight.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Coffee.UIExtensions;
using RawInput_dll;
using UnityEngine;
using UnityEngine.EventSystems;

public class Player
{
    #region Events

    /// <summary>
    /// Raised after the server accepts a bet, with the seat tag as text and the stake sent.
    /// </summary>
    public static event Action<string, float> OnPlaceBet;
    /// <summary>
    /// Raised on an accepted cashout with seat tag, stake, and winnings computed as the returned
    /// wallet minus the balance held before the update.
    /// </summary>
    public static event Action<string, float, float> OnCashOut;

    #endregion

    #region Properties

    public int Tag { get; private set; }
    public PlayerDetailsUI PlayerUI { get; private set; }
    public PlayerState State { get; private set; }
    public bool FreebetActive { get; private set; }

    /// <summary>
    /// Raw input device handle; only mouse reports whose header carries this handle drive this
    /// seat.
    /// </summary>
    public nint HDevice;

    private bool _receivingInput;

    private float _balance;

    /// <summary>
    /// The setter also redraws the balance text, so PlayerUI must be set before any assignment.
    /// </summary>
    public float Balance
    {
        get => _balance;
        private set
        {
            _balance = value;
            PlayerUI.UpdateBalanceText(_balance);
        }
    }

    private float _basePlayLevel;

    /// <summary>
    /// The setter redraws the stake display, which multiplies this value by PlayLevel.
    /// </summary>
    public float BasePlayLevel
    {
        get => _basePlayLevel;
        private set
        {
            _basePlayLevel = value;
            UpdatePlayLevelDisplay();
        }
    }

    private float _bonus;

    public float Bonus
    {
        get => _bonus;
        private set
        {
            _bonus = value;
            PlayerUI.UpdateBonusWalletBalance(_bonus);
        }
    }

    /// <summary>
    /// While true, wheel and right clicks leave PlayLevel unchanged; the middle button flips it.
    /// </summary>
    private bool _playLevelLocked = false;
    /// <summary>
    /// Set for the length of the robot payout animation; ExtractPlayerData returns nothing while it
    /// holds.
    /// </summary>
    private bool _robotAnimating = false;
    public int PlayLevel { get; private set; } = 1;
    private float _currentFreeBetAmount;
    private string _playerID, _cashierID, _agentID;

    /// <summary>
    /// Gate for server requests: PlaceBet and CashoutBet return early unless this is Idle, and each
    /// acknowledgement callback resets it first.
    /// </summary>
    private PlayerNetworkStatus _networkStatus = PlayerNetworkStatus.Idle;
    private PlaceBetResponseData _currentBetDetails;
    private RobotManager _chuteManager;

    private float _rightClickTime;
    private bool _autoPlayer;
    /// <summary>
    /// Per-frame action run from Update; set to the hold timer on right-button down and cleared on
    /// release or when the hold completes.
    /// </summary>
    private Action _rightClickUpdate;
    /// <summary>
    /// Odds at which automatic play cashes out, drawn when it bets.
    /// </summary>
    private float _autoCashoutOdds;
    const string _checkConnectionError = "Check Connection and Try again";

    #endregion

    #region MonoBehaviour

    /// <summary>
    /// PlayerUI is assigned before BasePlayLevel and Balance because their setters call into it;
    /// the BasePlayLevel setter also reads GameManager.instance, which must already exist.
    /// </summary>
    public Player(int tag, PlayerDetailsUI playerUI, Color color, nint hDevice, float balance, float basePlayLevel, string playerID, string cashierID, string agentID, RobotManager robotManager)
    {
        Tag = tag;
        PlayerUI = playerUI;
        HDevice = hDevice;
        ChangePlayerState(PlayerState.idle);
        _playerID = playerID;
        _cashierID = cashierID;
        _agentID = agentID;
        BasePlayLevel = basePlayLevel;
        PlayerUI.SetupDetails(Tag, color, BasePlayLevel * PlayLevel);
        Balance = balance;
        _chuteManager = robotManager;
        SubscribeToInput();
    }

    /// <summary>
    /// Detaches every static event handler through the guarded unsubscribe when the object is
    /// finalized.
    /// </summary>
    ~Player()
    {
        DeSubscripeToInput();
    }

    #endregion

    #region MouseInput

    private void OnRawInput(nint lParam)
    {
        ProcessOnRawInput(RawInputHelperFunctions.GetRawInputData(lParam));
    }

    private void ProcessOnRawInput(InputData data)
    {
        // Keyboard and other device reports, and mice other than HDevice, are ignored. Flags are
        // compared whole, so a report carrying two button transitions at once matches no case.
        if (data.header.dwType == NativeConstants.RIM_TYPEMOUSE && data.header.hDevice == HDevice)
        {
            ushort buttonFlags = data.data.mouse.usButtonFlags;
            switch (buttonFlags)
            {
                case NativeConstants.RI_MOUSE_LEFT_BUTTON_DOWN:
                    ProcessLeftClick();
                    break;
                case NativeConstants.RI_MOUSE_RIGHT_BUTTON_DOWN:
                    PlayerUI.AnimateOutlineBlink();
                    ProcessRightClick(1);
                    _rightClickTime = 0;
                    // Right-button down steps the level up at once and starts the hold timer; a
                    // hold of one second toggles automatic play instead.
                    _rightClickUpdate = ProcessRightHold;
                    break;
                case NativeConstants.RI_MOUSE_RIGHT_BUTTON_UP:
                    _rightClickUpdate = null;
                    break;
                case NativeConstants.RI_MOUSE_MIDDLE_BUTTON_DOWN:
                    _playLevelLocked = !_playLevelLocked;
                    PlayerUI.TogglePlayLevelLockedUI(_playLevelLocked);
                    break;
                case NativeConstants.RI_MOUSE_WHEEL:
                    // The wheel delta is signed, so a forward notch of 120 clamps to 1 and a
                    // backward one to -1, stepping the level by one either way.
                    ProcessRightClick(Mathf.Clamp((short)data.data.mouse.usButtonData, -1, 1));
                    break;
                default:
                    break;
            }
        }
    }

    private void ProcessLeftClick()
    {
        PlayerUI.AnimateOutlineBlink();

        switch (State)
        {
            case PlayerState.idle:
                // Bets are accepted only while betting is open with more than 1.5 seconds left on
                // the countdown.
                if (GameManager.instance.Crash.canPlaceBet && (GameManager.instance.Crash.timerCountdown > 1.5f))
                {
                    // Example: level 3 with base 0.5 gives a stake of 1.5; a balance of 1 plus a
                    // bonus of 0.25 is 1.25, so the warning shows and nothing is sent.
                    var stake = PlayLevel * BasePlayLevel;
                    if (stake > (Balance + Bonus))
                    {
                        PlayerUI.ShowWarningTemp("Insufficient Funds");
                        break;
                    }
                    PlaceBet(stake);
                }
                break;
            case PlayerState.ready:
            case PlayerState.ready_Freebet:
                // Cashing out needs betting closed and the round running; clicks at other times
                // are ignored.
                if (!GameManager.instance.Crash.canPlaceBet
                    && GameManager.instance.State == GameState.RunningSession)
                {
                    CashoutBet();
                }
                break;
            case PlayerState.freebet:
                if (GameManager.instance.Crash.canPlaceBet && (GameManager.instance.Crash.timerCountdown > 1.5f))
                {
                    // A free bet sends the granted free-bet amount rather than the level-based
                    // stake.
                    PlaceBet(_currentFreeBetAmount);
                }
                break;
            case PlayerState.win:
                break;
            case PlayerState.lose:
                break;
            default:
                break;
        }
    }

    private void ProcessRightClick(int dir)
    {
        if (!_playLevelLocked)
            if (State == PlayerState.idle)
            {
                // Levels run from 1 to PlayLevelSteps and wrap. With 5 steps, 5 plus 1 gives 6,
                // mod 5 gives 1; 1 minus 1 gives 0, which becomes 5.
                PlayLevel += dir;
                PlayLevel %= GameManager.PlayLevelSteps;
                if (PlayLevel == 0) PlayLevel = GameManager.PlayLevelSteps;
                UpdatePlayLevelDisplay();
            }
    }

    private void UpdatePlayLevelDisplay()
    {
        PlayerUI.UpdatePlayLevelText(PlayLevel * BasePlayLevel);
        BonusEligibilityCheck(PlayLevel * BasePlayLevel);

        // The amount line shows the stake only before a round, while idle; during a round it shows
        // gains instead.
        if (State == PlayerState.idle && GameManager.instance.State == GameState.WaitingForSession)
            PlayerUI.UpdateAmountText(PlayLevel * BasePlayLevel);
    }

    private void ProcessRightHold()
    {
        // Accumulates frame time, so Update must be called once per frame for the hold to reach
        // one second.
        _rightClickTime += Time.deltaTime;

        if (_rightClickTime >= 1)
        {
            _autoPlayer = !_autoPlayer;
            PlayerUI.SwitchAutoBet(_autoPlayer);
            // Undoes the step up made on button down, if the level is still unlocked and idle.
            ProcessRightClick(-1);
            _rightClickUpdate = null;
        }
    }

    public void Update()
    {
        _rightClickUpdate?.Invoke();

        // Automatic play clicks on the seat's behalf through the same ProcessLeftClick path as a
        // real click.
        if (!_autoPlayer) return;
        switch (GameManager.instance.State)
        {
            case GameState.WaitingForSession:
                // Triggers at 3.5 seconds or less; ProcessLeftClick bets only above 1.5, so
                // automatic bets land in that window, and a failed attempt is retried on later
                // frames while the status is Idle.
                if ((State == PlayerState.idle || State == PlayerState.freebet)
                    && _networkStatus == PlayerNetworkStatus.Idle
                    && GameManager.instance.Crash.timerCountdown <= 3.5f)
                {
                    ProcessLeftClick();
                    // The cashout target is drawn anew on each bet attempt, between 1 and 4000.
                    _autoCashoutOdds = UnityEngine.Random.Range(1f, 4000f);
                }
                break;
            case GameState.RunningSession:
                if ((State == PlayerState.ready || State == PlayerState.ready_Freebet)
                 && _networkStatus == PlayerNetworkStatus.Idle
                    && GameManager.instance.Crash.currentOdds >= _autoCashoutOdds)
                {
                    ProcessLeftClick();
                }
                break;
        }
    }

    private void BonusEligibilityCheck(float stake)
    {
        // The bonus wallet shows only when the stake needs more than the main balance and some
        // bonus is available.
        if (stake > Balance && Bonus > 0)
        {
            PlayerUI.ShowBonusWallet();
        }
        else
        {
            PlayerUI.HideBonusWallet();
        }
    }

    private void RefreshPlayerData()
    {
        // Balance and Bonus are set directly without animation; only a change of base level is
        // animated.
        AuthManager.GetPlayers(((response, players) =>
        {
            if (players == null)
            {
                return;
            }

            var player = ExtractPlayerData(players);

            if (!player.Equals(default(VirtualPlayer)))
            {
                Balance = player.wallet;
                Bonus = player.bonus;
                if (BasePlayLevel != player.playLevel) RefreshPlayLevelWithStyle(player.playLevel);
            }
        }));
    }

    private VirtualPlayer ExtractPlayerData(List<VirtualPlayer> players)
    {
        // Returning the default makes every caller skip its update, so server values cannot
        // overwrite the balance while the payout animation runs.
        if (_robotAnimating) return default;
        // Find yields the default value when no entry has this seat's id; that case is logged and
        // passed on as the default.
        VirtualPlayer player = players.Find(x => x.id == _playerID);
        if (player.Equals(default(VirtualPlayer)))
        {
            GameManager.instance.EventLogger.LogData("Get Player Details Failed",
                    "Empty player details, Source: ExtractPlayerData - Player.cs",
                    DataLogger.LogType.General);
            return default;
        }

        return player;
    }

    private void RefreshDetailsWithStyle(VirtualPlayer player)
    {
        if (player.Equals(default(VirtualPlayer))) return;

        // Each changed field animates on its own; the async calls run side by side and each value
        // is stored only after its animation ends.
        if (Balance != player.wallet) RefreshBalanceWithStyle(player.wallet);
        if (BasePlayLevel != player.playLevel) RefreshPlayLevelWithStyle(player.playLevel);
        if (Bonus != player.bonus) RefreshBonusWithStyle(player.bonus);
    }

    private async void RefreshBalanceWithStyle(float amount)
    {
        await PlayerUI.RefreshBalance(amount);
        Balance = amount;
    }

    private async void RefreshPlayLevelWithStyle(float amount)
    {
        // The UI shows the total stake, so the new base is multiplied by the current level, e.g.
        // level 2 at base 0.5 shows 1.
        await PlayerUI.RefreshPlayLevel(PlayLevel * amount);
        BasePlayLevel = amount;
    }

    private async void RefreshBonusWithStyle(float amount)
    {
        await PlayerUI.RefreshBonus(amount);
        Bonus = amount;
    }

    #endregion

    #region Gameplay

    private async void PlaceBet(float stake)
    {
        // Bets are dropped silently when the socket is down or another request for this seat is
        // still open.
        if (!SocketManager.instance.Connected) return;
        if (_networkStatus != PlayerNetworkStatus.Idle)
        {
            Debug.Log($"Placebet already processing");
            return;
        }

        // Set before the await so a second click during the round trip is rejected.
        _networkStatus = PlayerNetworkStatus.PlacingBet;

        var data = new PlaceBetData
        {
            stake = Math.Round(Convert.ToDecimal(stake), 4),
            roundId = GameManager.instance.Crash.roundId,
            deviceId = GameManager.DeviceId,
            cashierId = GameManager.CashierId,
            playerId = Tag.ToString(),
            gameType = GameManager.GameType
        };
        // The card shows Ready before the reply arrives; timeout, rejection and parse failure each
        // put it back to Waiting.
        PlayerUI.SwitchStatusState(PlayerDetailsUI.StatusStates.Ready);
        Debug.Log($"place bet data Sent: {JsonSerializer.Serialize(data)}");
        GameManager.instance.EventLogger.LogData("PlaceBet Request Sent: ", JsonSerializer.Serialize(data), DataLogger.LogType.Network);

        float sendPlaceBetTime = Time.time;
        await SocketManager.instance.EmitAsyncWithAckNTimeout("placeBet",
            (res) =>
            {
                _networkStatus = PlayerNetworkStatus.Idle;

                // A null acknowledgement means the timeout passed; the state stays unchanged, so
                // the seat can bet again.
                if (res == null)
                {
                    if (GameManager.DebugMode) PlayerUI.ShowWarningTemp(_checkConnectionError);
                    GameManager.instance.EventLogger.LogData("PlaceBet Timeout", "Server Timeout", DataLogger.LogType.Network);
                    PlayerUI.SwitchStatusState(PlayerDetailsUI.StatusStates.Waiting);
                    return;
                }

                try
                {
                    var result = res.GetValue<string>();
                    Debug.Log("place bet result: " + result);
                    GameManager.instance.EventLogger.LogData("PlaceBet Response Received: "
                    , $"Response Time: {Time.time - sendPlaceBetTime}, Response: {result}"
                    , DataLogger.LogType.Network);

                    var data = JsonUtility.FromJson<PlaceBetResponse>(result);

                    if (data.status.Equals("ok"))
                    {
                        // The stored reply supplies the ticket id for CashoutBet and the stake for
                        // gains and payout.
                        _currentBetDetails = data.data;
                        // From the freebet state this ends the free bet first, inside
                        // ChangePlayerState.
                        ChangePlayerState(PlayerState.ready);
                        OnPlaceBet?.Invoke(Tag.ToString(), stake);
                        RefreshPlayerData();
                    }
                    else
                    {
                        if (GameManager.DebugMode) PlayerUI.ShowWarningTemp(_checkConnectionError);
                        PlayerUI.SwitchStatusState(PlayerDetailsUI.StatusStates.Waiting);
                    }
                }
                catch (Exception e)
                {
                    ErrorManager.instance.DisplayError(ErrorManager.CheckInternet);
                    GameManager.instance.EventLogger.LogData("PlaceBet Failed", $"{e.Message}", DataLogger.LogType.Network);
                    PlayerUI.SwitchStatusState(PlayerDetailsUI.StatusStates.Waiting);
                }
            }, GameManager.EmitTimeout, JsonSerializer.Serialize(data));
    }

    private async void CashoutBet()
    {
        if (!SocketManager.instance.Connected) return;
        // No cashout is sent until a bet reply has been stored.
        if (_currentBetDetails.Equals(default(PlaceBetResponseData))) return;
        if (_networkStatus != PlayerNetworkStatus.Idle)
        {
            Debug.Log($"Cashout already processing");
            return;
        }

        _networkStatus = PlayerNetworkStatus.CashingOut;

        var cashoutData = new CashoutData
        {
            deviceId = GameManager.DeviceId,
            ticketId = _currentBetDetails.id,
            odd = GameManager.instance.Crash.currentOdds
        };
        GameManager.instance.EventLogger.LogData("Cashout request sent: ", JsonUtility.ToJson(cashoutData), DataLogger.LogType.Network);

        var sendTime = Time.time;
        await SocketManager.instance.EmitAsyncWithAckNTimeout("cashoutBet",
            (res) =>
            {
                _networkStatus = PlayerNetworkStatus.Idle;

                if (res == null)
                {
                    if (GameManager.DebugMode) PlayerUI.ShowWarningTemp(_checkConnectionError);
                    GameManager.instance.EventLogger.LogData("Cashout Timeout", "Server Timeout", DataLogger.LogType.Network);
                    // On timeout the state stays ready, so a later click can retry the cashout.
                    return;
                }

                try
                {
                    var result = res.GetValue<string>();
                    GameManager.instance.EventLogger.LogData("Cashout Response Received: "
                    , $"Response Time: {Time.time - sendTime}, Response: {result}"
                    , DataLogger.LogType.Network);

                    var data = JsonUtility.FromJson<CashoutResponse>(result);
                    if (data.status.Equals("ok"))
                    {
                        ChangePlayerState(PlayerState.win);
                        PlayerUI.SwitchStatusState(PlayerDetailsUI.StatusStates.Win);
                        // Example: odds 2.5 on a stake of 4 shows 10.
                        PlayerUI.UpdateAmountText(cashoutData.odd * _currentBetDetails.stake);
                        // Winnings are the returned wallet minus the balance not yet updated; the
                        // robot animation later adds them to Balance.
                        OnCashOut?.Invoke(Tag.ToString(), _currentBetDetails.stake, data.data.wallet - Balance);
                        DoRobotAnimation(data.data.wallet - Balance);
                    }
                    else
                    {
                        if (GameManager.DebugMode) PlayerUI.ShowWarningTemp(_checkConnectionError);
                    }
                }
                catch (Exception e)
                {
                    ErrorManager.instance.DisplayError(ErrorManager.CheckInternet);
                    GameManager.instance.EventLogger.LogData("Cashout Failed", $"{e.Message}", DataLogger.LogType.Network);
                }
            }, GameManager.EmitTimeout, JsonUtility.ToJson(cashoutData));
    }

    private async void DoRobotAnimation(float winnings)
    {
        // Cleared in AnimateAndSetBalance, which then refreshes from the server.
        _robotAnimating = true;

        var startScreenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, PlaneController.Transform.position);
        // The start point is moved down by the card height and sideways by the player manager's
        // offset, both scaled from a 1920-wide layout, then capped to the screen bounds.
        startScreenPos.y -= PlayerUI.Rect.rect.height * HelperFunctions.ScreenWidthScale(1920f);
        startScreenPos.x -= GameManager.instance.PlayerManager.Rect.position.x -
        HelperFunctions.ScreenWidthScale(1920f) * GameManager.instance.PlayerManager.Rect.rect.width / 2;

        var data = new RobotData
        (
            Mathf.Min(startScreenPos.y, Screen.height),//Start Y
            -500f,//Start Orientation
            PlayerUI.PlayerTopPos, //End Y
            -400f,//End Orientatation
            Mathf.Min(startScreenPos.x, Screen.width),//Start X
            PlayerUI.Rect.anchoredPosition.x,// End X
            winnings,//Value
            false //Background
        );

        var robot = _chuteManager.CreateRobot();
        await robot.FlyRobot(data, this);
        // Not awaited, so the balance count-up runs alongside the funds-transfer animation before
        // the robot scales down.
        AnimateAndSetBalance(Balance + winnings);
        await robot.AnimateFundsTransfer(winnings);
        await robot.ScaleDownRobot(PlayerUI);
    }

    private async void AnimateAndSetBalance(float newBalance)
    {
        // Animates from the current Balance to the new total; the flag is cleared only after this
        // finishes.
        await PlayerUI.AnimateBalanceText(Balance, newBalance);
        _robotAnimating = false;
        RefreshPlayerData();
    }

    /// <summary>
    /// Handles GainsUpdate, where the value is the running multiplier; only a seat holding a bet
    /// shows multiplier times stake.
    /// </summary>
    private void UpdateAmountText(float gains)
    {
        if (State == PlayerState.ready || State == PlayerState.ready_Freebet)
            PlayerUI.UpdateAmountText(gains * _currentBetDetails.stake);
    }

    private void FundPlayer(FundPlayer fund)
    {
        Debug.Log("fund stake: " + fund.amount);
        // Funding events match the stored player id, while jackpot events match the numeric seat
        // tag.
        if (fund.playerId != _playerID) return;

        AudioManager.instance.PlaySfx(SoundClips.Cash);
        PlayerUI.CashIn(fund.amount);
        RefreshPlayerData();
    }

    private void OnJackpotDrop(Jackpot jackpot)
    {
        if (jackpot.playerId != Tag) return;

        PlayerUI.JackpotWon(jackpot.jackpotAmount, jackpot.jackpotType);
        RefreshPlayerData();
    }

    private void OnGameStateChanged(GameState state)
    {
        switch (state)
        {
            case GameState.RunningSession:
                if (State == PlayerState.ready || State == PlayerState.ready_Freebet)
                    PlayerUI.SwitchStatusState(PlayerDetailsUI.StatusStates.Playing);

                if (State == PlayerState.idle || State == PlayerState.freebet)
                    PlayerUI.SwitchStatusState(PlayerDetailsUI.StatusStates.Idle);

                break;
            case GameState.WaitingForSession:
                PlayerUI.SwitchStatusState(PlayerDetailsUI.StatusStates.Waiting);
                PlayerUI.FreeBetGoldImage.gameObject.SetActive(false);

                // Uses the cached player list rather than a new request, animating whatever
                // changed since the last round.
                var player = ExtractPlayerData(AuthManager.Players);
                RefreshDetailsWithStyle(player);
                BonusEligibilityCheck(PlayLevel * BasePlayLevel);
                // Win, lose and ready reset to idle for the new round; a pending free bet keeps
                // its state and shows its amount.
                if (State != PlayerState.freebet) ChangePlayerState(PlayerState.idle);
                UpdatePlayLevelDisplay();
                if (State == PlayerState.freebet) PlayerUI.UpdateAmountText(_currentFreeBetAmount);
                break;
            case GameState.EndedSession:
                // Only seats still holding a bet when the round ends are shown as lost; their
                // state resets at the next waiting phase.
                if (State == PlayerState.ready || State == PlayerState.ready_Freebet)
                    PlayerUI.SwitchStatusState(PlayerDetailsUI.StatusStates.Lose);
                break;
        }
    }

    #endregion

    #region Bonus

    private void ChangePlayerState(PlayerState state)
    {
        if (state == State)
            return;

        // Leaving the freebet state for any other ends the free bet.
        if (State == PlayerState.freebet)
            EndFreeBet();

        // A free bet granted while a bet was live is kept: leaving ready_Freebet always lands in
        // freebet, whatever was requested, so after a cashout the seat goes to freebet instead of
        // win.
        if (State == PlayerState.ready_Freebet)
            State = PlayerState.freebet;
        else
            State = state;
    }

    public void ProcessFreeBet(FreeBet freeBet)
    {
        FreebetActive = true;
        _currentFreeBetAmount = freeBet.freebetAmount;

        // A grant during a live bet is held as ready_Freebet until that bet resolves.
        if (State == PlayerState.ready)
            ChangePlayerState(PlayerState.ready_Freebet);
        else
            ChangePlayerState(PlayerState.freebet);

        PlayerUI.StartFreeBetReceivedAnim(freeBet.freebetAmount);
    }

    public void EndFreeBet()
    {
        // Re-running the Balance setter redraws the balance text.
        Balance = Balance;
        PlayLevel = PlayLevel;
        PlayerUI.FinishFreeBetAnim();
        ResetFreebetAfterTime();
    }

    /// <summary>
    /// FreebetActive stays true for 1.5 seconds after the free bet ends.
    /// </summary>
    private async void ResetFreebetAfterTime()
    {
        await Task.Delay(1500);
        FreebetActive = false;
    }

    #endregion

    #region LastManStanding

    public async void ProcessLastManStanding(Vector2 fluidDir, float amount, float fillDur)
    {
        // The fill animation and the finish both use the balance as it stands, and the refresh
        // comes last so the new wallet appears after the animation.
        await PlayerUI.StartLMSAnim(fluidDir, Balance, amount, fillDur);
        await Task.Delay(700);
        PlayerUI.FinishLMSAnim(Balance, amount);
        RefreshPlayerData();
    }

    #endregion

    public void SubscribeToInput()
    {
        // The flag prevents double subscription, which would make every click and event run twice.
        if (!_receivingInput)
        {
            InputRedirector.OnRawInputMessage += OnRawInput;
            GameManager.OnStateChange += OnGameStateChanged;
            GameManager.GainsUpdate += UpdateAmountText;
            GameManager.FundPlayer += FundPlayer;
            GameManager.JackpotDrop += OnJackpotDrop;
            ResolutionSettings.playerCardRatioBehaviourChanged += SetPlayerRatio;
            // Test clicks take the same path as device input, so they must carry this seat's
            // device handle to have effect.
            PlayTester.Click += ProcessOnRawInput;
            _receivingInput = true;
        }
    }

    public void DeSubscripeToInput()
    {
        if (_receivingInput)
        {
            InputRedirector.OnRawInputMessage -= OnRawInput;
            GameManager.OnStateChange -= OnGameStateChanged;
            GameManager.GainsUpdate -= UpdateAmountText;
            GameManager.FundPlayer -= FundPlayer;
            GameManager.JackpotDrop -= OnJackpotDrop;
            ResolutionSettings.playerCardRatioBehaviourChanged -= SetPlayerRatio;
            PlayTester.Click -= ProcessOnRawInput;
            _receivingInput = false;
        }
    }

    private void SetPlayerRatio(bool constantRatio)
    {
        // Both fitters follow the setting together, keeping the card and bonus panel in the same
        // layout mode.
        PlayerUI.PlayerCardAspectRatioFitter.enabled = constantRatio;
        PlayerUI.BonusAspectRatioFitter.enabled = constantRatio;
    }
}
