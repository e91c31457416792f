/*
 * Holds the scene-wide references and settings other managers reach through its singleton, picks
 * staging or production service addresses from one serialized flag, and turns each Crash update
 * into events and round state changes. Awake finds the player, jet free-bet and history managers
 * and creates the cancellation token that AuthManager's polling loops check; quitting cancels it.
 * Currency, device id and cashier id come from AuthManager.Data and stay default until
 * authentication answers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoSingleton<GameManager>
{
    public DataLogger EventLogger { get; private set; } = null;
    public PlayerManager PlayerManager { get; private set; } = null;
    public JetFreeBetManager JetFreeBetManager { get; private set; } = null;
    public HistoryManager HistoryManager { get; private set; } = null;
    public GameState State { get; private set; } = GameState.WaitingForSession;
    public string Currency => AuthManager.Data.currency;
    public Crash Crash { get; private set; } = null;

    public static string DeviceId => AuthManager.Data.id;
    public static string CashierId => AuthManager.Data.cashierId;
    /// <summary>
    /// Gates ErrorManager's on-screen errors and is flipped through ToggleDebugMode.
    /// </summary>
    public static bool DebugMode { get; private set; } = false;
    public static int PlayLevelSteps { get; private set; } = 20;
    public static string GameType { get; private set; } = "aviatax";
    public static string FullScreenKey { get; private set; } = "fullscreen";
    public static string ResKey { get; private set; } = "resolution";
    static string FirstSetup = "firstSetup";
    public static float EmitTimeout { get; private set; } = 3f;

    /// <summary>
    /// Chooses every endpoint below: true gives the production addresses, false the staging ones.
    /// </summary>
    [Header("Build Options")]
    [SerializeField] bool _productionBuild = false;
    private float _maxGain = 0;

    #region Actions
    public static event Action<GameState> OnStateChange;
    public static event Action<float[]> PastOddsUpdate;
    public static event Action<float> GainsUpdate;
    public static event Action<FundPlayer> FundPlayer;
    public static event Action<Jackpot> JackpotDrop;
    public static event Action<float[], float[]> Jackpots;
    public static event Action<float> CountDownUpdate;
    public static event Action<List<Bets>> RoundBetsUpdate;
    public static event Action<FreeBet> FreeBetReceived;
    #endregion

    /// <summary>
    /// Stays CancellationToken.None until Awake replaces it, so loops started earlier are not
    /// stopped by quitting.
    /// </summary>
    public static CancellationToken OnQuitCancellationToken { get; private set; } = CancellationToken.None;
    CancellationTokenSource OnQuitCancellationSource;

    #region Build Sites
    static string _stagingWebsocket = "https://shootout.websocket.staging.gamehost.example";
    static string _stagingApi = "https://auth-service2.staging.gamehost.example/v1/";
    static string _stagingCashierApi = "https://cashier-service.staging.gamehost.example/cashier/v1/";

    static string _productionWebsocket = "https://aviatax.websocket.gamehost.example";
    static string _productionApi = "https://auth-service.gamehost.example/v1/";
    static string _productionCashierApi = "https://cashier-service.gamehost.example/cashier/v1/";
    #endregion

    static string _authApiPath = "auth/device-auth";
    static string _playerApiPath = "player";
    static string _lastmanApiPath = "game/lastman";
    static string _freebetApiPath = "game/freebet";
    static string _jackAgentContributionApiPath = "game/jackpot/agentContribution";
    static string _jackpotApiPath = "game/jackpot";
    static string _jackpotDropApiPath = "game/jackpot/dropJackpot";

    /// <summary>
    /// Each endpoint joins a base address ending in a slash with a path; auth and player use the
    /// auth base, the last-man, free-bet and jackpot ones the cashier base.
    /// </summary>
    public string PlayerApi
    {
        get
        {
            if (_productionBuild)
                return _productionApi + _playerApiPath;
            else
                return _stagingApi + _playerApiPath;
        }

    }

    public string AuthApi
    {
        get
        {
            if (_productionBuild)
                return _productionApi + _authApiPath;
            else
                return _stagingApi + _authApiPath;
        }

    }

    public string SocketApi
    {
        get
        {
            if (_productionBuild)
                return _productionWebsocket;
            else
                return _stagingWebsocket;
        }
    }

    public string LastManStandingApi
    {
        get
        {
            if (_productionBuild)
                return _productionCashierApi + _lastmanApiPath;
            else
                return _stagingCashierApi + _lastmanApiPath;
        }
    }

    public string FreeBetApi
    {
        get
        {
            if (_productionBuild)
                return _productionCashierApi + _freebetApiPath;
            else
                return _stagingCashierApi + _freebetApiPath;
        }
    }

    public string JackpotAgentContributionApi
    {
        get
        {
            if (_productionBuild)
                return _productionCashierApi + _jackAgentContributionApiPath;
            else
                return _stagingCashierApi + _jackAgentContributionApiPath;
        }
    }

    public string JackpotApi
    {
        get
        {
            if (_productionBuild)
                return _productionCashierApi + _jackpotApiPath;
            else
                return _stagingCashierApi + _jackpotApiPath;
        }
    }

    public string JackpotDropApi
    {
        get
        {
            if (_productionBuild)
                return _productionCashierApi + _jackpotDropApiPath;
            else
                return _stagingCashierApi + _jackpotDropApiPath;
        }
    }

    private void Awake()
    {
        Resolutions.LoadResolutionSettings(FirstSetup);
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        // Keeps the game updating while the window is unfocused.
        Application.runInBackground = true;

        OnQuitCancellationSource = new CancellationTokenSource();
        OnQuitCancellationToken = OnQuitCancellationSource.Token;

        EventLogger = GetComponent<DataLogger>();

        PlayerManager = FindFirstObjectByType<PlayerManager>();
        JetFreeBetManager = FindFirstObjectByType<JetFreeBetManager>();
        HistoryManager = FindFirstObjectByType<HistoryManager>();

        // Silences Unity's logger, so the Debug.Log calls elsewhere print nothing; EventLogger
        // calls still run.
        Debug.unityLogger.logEnabled = false;
    }

    private void OnApplicationQuit()
    {
        // Cancelling lets pending request loops in AuthManager return.
        OnQuitCancellationSource?.Cancel();
        OnQuitCancellationSource.Dispose();
    }

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    // State already starts as waiting, so its event is raised here for the round display to set up.
    private void Start()
    {
        OnStateChange?.Invoke(State);
    }

    // Update is called once per frame
    void Update()
    {

    }

    void ChangeState(GameState newState)
    {
        // Repeated states are ignored, so OnStateChange fires only on transitions even though
        // CrashUpdate asks on every update.
        if (newState == State)
            return;

        State = newState;

        OnStateChange?.Invoke(newState);
    }

    public void CrashUpdate(Crash crash)
    {
        Crash = crash;
        PastOddsUpdate?.Invoke(Crash.pastOdds);
        // The shown gain stays between 1 and the generated odds: with generatedOdds 2.5,
        // currentOdds 0.8 shows 1 and 3.0 shows 2.5.
        GainsUpdate?.Invoke(Mathf.Clamp(Crash.currentOdds, 1, crash.generatedOdds));
        CountDownUpdate?.Invoke(Crash.timerCountdown);
        RoundBetsUpdate?.Invoke(crash.roundBets);

        // The checks run in order against the updated State, so one update can pass several
        // states: waiting with countdown 0, wait time 5 and current odds at the generated odds
        // becomes running, then ended. A roundWaitTime of 0 or less returns any other state to
        // waiting.
        if (Crash.timerCountdown <= 0 && State == GameState.WaitingForSession && Crash.roundWaitTime > 0)
            ChangeState(GameState.RunningSession);
        if (Crash.currentOdds >= Crash.generatedOdds && State == GameState.RunningSession)
            ChangeState(GameState.EndedSession);
        if (Crash.roundWaitTime <= 0 && State != GameState.WaitingForSession)
            ChangeState(GameState.WaitingForSession);
    }

    public void FundPlayers(FundPlayer fund)
    {
        FundPlayer?.Invoke(fund);
    }

    public void DropJackpot(Jackpot jackpot)
    {
        JackpotDrop?.Invoke(jackpot);
    }

    public void BroadcastFreeBet(FreeBet freeBet)
    {
        FreeBetReceived?.Invoke(freeBet);
    }

    public void ToggleDebugMode(Image img)
    {
        // The image is shown while debug mode is on.
        DebugMode = !DebugMode;
        img.enabled = DebugMode;
        EventLogger.LogData("Debug Mode Toggled", DebugMode.ToString(), DataLogger.LogType.General);
    }

    public void ChangeStateToRunning()
    {
        // Does nothing if already running.
        ChangeState(GameState.RunningSession);
    }
}
