/*
 * Authenticates the device, then loads its virtual players and checks them for pending free bets.
 * Start runs GetAuthStatus as a coroutine, which stores the reply in the static Data and then
 * either shows the registration token or joins the room and calls GetPlayers. The socket's ReAuth
 * event repeats this without raising SetupConnection. The static request helpers poll their web
 * requests with Task.Yield and stop when GameManager's quit token is cancelled. Each ended session
 * triggers another GetPlayers, which refreshes Players and may start one free-bet lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class AuthManager : MonoBehaviour
{
    [SerializeField] private TMP_Text _deviceIdText;
    [SerializeField] private TMP_Text _authTokenText;
    [SerializeField] private TMP_Text _loadingText;
    [SerializeField] private GameObject _authPanel;
    [SerializeField] private GameObject _loadingUI;
    [SerializeField] private GameObject _authUI;

    /// <summary>
    /// Stays default until the first auth response arrives; the cashier calls check against default
    /// and return early, the free-bet call with a default callback, the others without one.
    /// </summary>
    public static AuthResponse Data { get; private set; } = default;
    public static List<VirtualPlayer> Players { get; private set;} = new List<VirtualPlayer> ();

    /// <summary>
    /// Set only in the registered path of HandleAuthResult, once GetPlayers has called back; a
    /// GetPlayers cut short by quitting leaves it false.
    /// </summary>
    public static bool AuthCompleted = false;

    private HttpListener _listener;
    /// <summary>
    /// Shared by every CheckForFreeBet pass so at most one free-bet lookup is in flight; only the
    /// GetFreeBetDetails callback clears it.
    /// </summary>
    static bool _processingFreeBet = false;

    public static event Action SetupConnection;

    private void OnEnable()
    {
        SocketManager.ReAuth += Reauth;

        GameManager.OnStateChange += OnGameStateChanged;
    }

    private void OnDisable()
    {
        SocketManager.ReAuth -= Reauth;

        GameManager.OnStateChange -= OnGameStateChanged;
    }

    private void Start()
    {
        _loadingText.text = "Waiting for Authentication service";
        StartCoroutine(GetAuthStatus());
    }

    public void Reauth()
    {
        // Passing false refreshes Data and the UI without raising SetupConnection again.
        StartCoroutine(GetAuthStatus(false));
    }

    #region HTTP Functions
    /// <summary>
    /// The body is UTF-8 encoded and the reply is buffered so callers can read downloadHandler.text
    /// once done; the caller disposes the request, as each caller here does with using.
    /// </summary>
    public static UnityWebRequest CreateRequest(string url, string data, string type)
    {
        UnityWebRequest request = new UnityWebRequest(url, type)
        {
            uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(data)),
            downloadHandler = new DownloadHandlerBuffer(),
        };

        request.SetRequestHeader("Content-Type", "application/json");
        return request;
    }

    private IEnumerator GetAuthStatus(bool startConnection = true)
    {
        AuthData authData = new AuthData
        {
            deviceId = SystemInfo.deviceUniqueIdentifier,
        };

        using UnityWebRequest request = CreateRequest(GameManager.instance.AuthApi, JsonUtility.ToJson(authData), "POST");

        // The lines below run once the request finishes, whatever its result; an unparseable reply
        // throws in FromJson and lands in the catch.
        yield return request.SendWebRequest();

        Debug.Log("device Auth result: " + request.downloadHandler.text);
        GameManager.instance.EventLogger.LogData("Auth", $"Sent: {JsonUtility.ToJson(authData)} -- Received: {request.downloadHandler.text}", DataLogger.LogType.Network);

        // HandleAuthResult is inside the try, so an exception there shows the same connection
        // error as a bad reply; ErrorManager shows it only in debug mode, but the log entry is
        // written either way.
        try
        {
            AuthResponse result = JsonUtility.FromJson<AuthResponse>(request.downloadHandler.text);

            HandleAuthResult(result, startConnection);
        }
        catch (Exception ex)
        {
            ErrorManager.instance.DisplayError(ErrorManager.CheckInternet);
            GameManager.instance.EventLogger.LogData("Get Auth Failed", ex.Message, DataLogger.LogType.Network);
        }                  
    }

    private void HandleAuthResult(AuthResponse result, bool startConnection)
    {
        _deviceIdText.text = SystemInfo.deviceUniqueIdentifier;

        // Assigned before SetupConnection fires, so subscribers already read the new id, cashier
        // id and currency through GameManager.
        Data = result;

        if (startConnection)
            SetupConnection?.Invoke();

        // An unregistered device shows its token and stops here; players are fetched only after a
        // later auth reports it registered.
        if (!result.registered)
        {
            _authPanel.SetActive(true);
            _authUI.SetActive(true);
            _loadingUI.SetActive(false);
            _authTokenText.text = result.token.ToString();
        }
        else
        {
            _authUI.SetActive(false);
            _loadingUI.SetActive(true);

            _loadingText.text = "Getting player data";
            if (SocketManager.instance.Connected)
                SocketManager.instance.JoinRoom();

            // The panel is hidden and AuthCompleted set when the player request returns, even if
            // its body failed to parse.
            GetPlayers((response, players) =>
            {
                _authPanel.SetActive(false);
                AuthCompleted = true;
            });
        }    
    }

    /// <summary>
    /// Async void, so callers cannot await it and get the result only through callback. The body
    /// sends Data.id, the authenticated id, in the deviceId field rather than the hardware
    /// identifier.
    /// </summary>
    public static async void GetPlayers(Action<HttpResponse, List<VirtualPlayer>> callback)
    {
        AuthData authData = new AuthData
        {
            deviceId = Data.id,
        };

        using UnityWebRequest request = CreateRequest(GameManager.instance.PlayerApi, JsonUtility.ToJson(authData), "GET");
        request.SendWebRequest();

        // On quit it returns without invoking callback, so whoever waits on it never hears back.
        while (!request.isDone)
        {
            if(GameManager.OnQuitCancellationToken.IsCancellationRequested)
                return;

            await Task.Yield();
        }

        Debug.Log("players Api data: " + request.downloadHandler.text);

        HttpResponse httpResponse = default;
        List<VirtualPlayer> players = null;

        // The same body is parsed twice: as the status envelope, whose failure is ignored, and as
        // the player list; a null list keeps the previous Players.
        try
        {
            httpResponse = JsonUtility.FromJson<HttpResponse>(request.downloadHandler.text);
        }
        catch { }

        try
        {
            players = Wrapper<VirtualPlayer>.DeserializeRawJsonList(request.downloadHandler.text);

            if (players is not null)
                Players = players;
        }
        catch (Exception ex)
        {
            ErrorManager.instance.DisplayError(ErrorManager.CheckInternet);
            GameManager.instance.EventLogger.LogData("Get Players Failed", ex.Message, DataLogger.LogType.Network);
        }

        // Runs even after a failed parse; CheckForFreeBet ignores a null list, and the callback
        // may receive null players.
        CheckForFreeBet(players);

        callback.Invoke(httpResponse, players);
    }

    /// <summary>
    /// A lookup starts for a flagged player only when no jet free bet is current, a local Player
    /// with that Tag exists without an active free bet, and no lookup is in flight. The first such
    /// player sets the guard, so later flagged players in the same pass wait for a later
    /// GetPlayers.
    /// </summary>
    static void CheckForFreeBet(List<VirtualPlayer> players)
    {
        if (players == null)
            return;

        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].freebet)
            {
                FreeBet currentFreeBet = GameManager.instance.JetFreeBetManager.CurrentFreeBet;

                if (currentFreeBet.Equals(default(FreeBet)))
                {
                    Player player = GameManager.instance.PlayerManager.Players.Find(x => x.Tag == players[i].playerId);

                    if (player != null)
                    {
                        if (player.FreebetActive)
                        {
                            Debug.Log("Freebet has been awarded");
                        }
                        else
                        {
                            Debug.Log("Freebet has not been awarded");

                            if (!_processingFreeBet)
                            {
                                _processingFreeBet = true;

                                // The for loop's i is a single variable, so the id is copied
                                // before the lambda captures it; reading players[i] in the
                                // callback would see i's value after the loop.
                                int id = players[i].playerId;

                                GetFreeBetDetails((response, fbData) =>
                                {
                                    _processingFreeBet = false;

                                    // A default reply, from an early return or a failed parse,
                                    // broadcasts nothing.
                                    if (fbData.Equals(default(FreeBetCashierResponse)))
                                        return;

                                    FreeBet freeBet = new FreeBet
                                    {
                                        playerId = id,
                                        freebetAmount = fbData.dropAmount,
                                    };

                                    Debug.Log("fb broadcast: " + id);

                                    GameManager.instance.BroadcastFreeBet(freeBet);
                                });
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns without calling callback when no auth reply has arrived or the app is quitting.
    /// </summary>
    public static async void GetLastmanDetails(Action<HttpResponse, LastManCashierResponse> callback)
    {
        if (Data.Equals(default(AuthResponse))) return;

        LastManCashierRequest request = new LastManCashierRequest
        {
            agentId = Data.agentId,
            gameType = GameManager.GameType
        };

        using var webRequest = CreateRequest(GameManager.instance.LastManStandingApi, JsonUtility.ToJson(request), "POST");
        webRequest.SendWebRequest();

        while (!webRequest.isDone)
        {
            if(GameManager.OnQuitCancellationToken.IsCancellationRequested)
                return;

            await Task.Yield();
        }

        Debug.Log("lastmanDetails: " + webRequest.downloadHandler.text);

        HttpResponse httpResponse = default;
        LastManCashierResponse lmData = default;

        try
        {
            httpResponse = JsonUtility.FromJson<HttpResponse>(webRequest.downloadHandler.text);
        }
        catch { }

        // Only a failed parse of the details shows the connection error; the callback still runs,
        // with lmData left default.
        try
        {
            lmData = JsonUtility.FromJson<LastManCashierResponse>(webRequest.downloadHandler.text);
        }
        catch (Exception ex)
        {
            ErrorManager.instance.DisplayError(ErrorManager.CheckInternet);
            GameManager.instance.EventLogger.LogData("Failed getting Lastman Details", ex.Message, DataLogger.LogType.Network);
            Debug.Log("lastman details failed" + ex);
        }

        callback.Invoke(httpResponse, lmData);
    }

    public static async void GetFreeBetDetails(Action<HttpResponse, FreeBetCashierResponse> callback)
    {
        // Calls back with defaults when it returns early, so the caller's guard is always cleared.
        if (Data.Equals(default(AuthResponse)))
        {
            callback.Invoke(default, default);
            return;
        }

        LastManCashierRequest request = new LastManCashierRequest
        {
            agentId = Data.agentId,
            gameType = GameManager.GameType
        };

        using var webRequest = CreateRequest(GameManager.instance.FreeBetApi, JsonUtility.ToJson(request), "POST");
        webRequest.SendWebRequest();

        while (!webRequest.isDone)
        {
            if(GameManager.OnQuitCancellationToken.IsCancellationRequested)
            {
                callback.Invoke(default, default);
                return;
            }

            await Task.Yield();
        }

        Debug.Log("freebetDetails: " + webRequest.downloadHandler.text);

        HttpResponse httpResponse = default;
        FreeBetCashierResponse fbData = default;

        try
        {
            httpResponse = JsonUtility.FromJson<HttpResponse>(webRequest.downloadHandler.text);
        }
        catch { }

        try
        {
            fbData = JsonUtility.FromJson<FreeBetCashierResponse>(webRequest.downloadHandler.text);
        }
        catch (Exception ex)
        {
            ErrorManager.instance.DisplayError(ErrorManager.CheckInternet);
            GameManager.instance.EventLogger.LogData("Failed getting Freebet Details", ex.Message, DataLogger.LogType.Network);
            Debug.Log("freebet details failed" + ex);
        }

        callback.Invoke(httpResponse, fbData);
    }
    #endregion

    /// <summary>
    /// Refreshing at session end updates Players and lets CheckForFreeBet award a free bet between
    /// rounds; nothing waits on the empty callback.
    /// </summary>
    private void OnGameStateChanged(GameState state)
    {
        if (state == GameState.EndedSession)
        {
            GetPlayers((response, players) =>
            {
            });
        }
    }
}
