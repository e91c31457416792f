/*
 * Owns the Socket.IO connection. It is built when AuthManager raises SetupConnection, which
 * registers handlers for connect, disconnect and server events. Every handler is queued instead of
 * running on the socket's thread, and Update drains that queue on the main thread, so GameManager
 * and Unity calls happen there. Server payloads are parsed with JsonUtility, with the "crash"
 * string first passed through Crypto.Decrypt, and handed to GameManager. While disconnected,
 * Update also drives a timer that probes the network every five seconds and raises
 * DisconnectedForLong after 30 seconds.
 */
using System;
using System.Collections.Generic;
using SocketIOClient;
using SocketIOClient.Messages;
using UnityEngine;
using System.Threading.Tasks;
using UnityEngine.Networking;


public class SocketManager : MonoSingleton<SocketManager>
{
    public SocketIOClient.SocketIO socket { get; private set; }

    /// <summary>
    /// A multicast delegate used as the queue: += appends, so queued callbacks run in the order
    /// they arrived.
    /// </summary>
    private Action _callbacks;
    private readonly object _callbacksLock = new object();
    private float _disconnectedTime;
    /// <summary>
    /// Set to TrackDisconnectedTime on disconnect and cleared on connect or once the 30-second
    /// limit fires; Update invokes it only while it is set.
    /// </summary>
    private Action _countDisconnectedTime;
    
    /// <summary>
    /// socket is null until StartSocket has run, so this must not be read before then.
    /// </summary>
    public bool Connected => socket.Connected;
    
    public static event Action ReAuth;
    public static event Action<bool> OnConnection;
    public static event Action DisconnectedForLong;
    
    void OnEnable() => AuthManager.SetupConnection += StartSocket;
    void OnDisable() => AuthManager.SetupConnection -= StartSocket;
    
    void Update()
    {
        // Callbacks queued by socket threads are taken under the lock and run once here; anything
        // queued during the invoke waits for the next frame.
        Action callbacks;
        lock (_callbacksLock)
        {
            callbacks = _callbacks;
            _callbacks = null;
        }
        callbacks?.Invoke();
        _countDisconnectedTime?.Invoke();
    }

    private Crash _debugCrash = new Crash
    {
        timerCountdown = 0,
        roundWaitTime = 5,
        generatedOdds = 1500,
        pastOdds = new float[] { 2, 12, 3, 4 }
    };
    
    private void DebugFlight()
    {
        _debugCrash.currentOdds += Time.deltaTime * 20;
        GameManager.instance.CrashUpdate(_debugCrash);
    }

    void StartSocket()
    {
        // Handlers are registered before ConnectAsync so the first connected event is caught.
        SetupConnection();
        socket.ConnectAsync();
    }

    /// <summary>
    /// The null check covers quitting before StartSocket ever ran.
    /// </summary>
    void OnApplicationQuit() => socket?.DisconnectAsync();
    
    public void JoinRoom()
    {
        var joinData = new JoinData { deviceId = AuthManager.Data.id, agentId = AuthManager.Data.agentId};
        socket.EmitAsync("join", JsonUtility.ToJson(joinData));
        Debug.Log("join: " + JsonUtility.ToJson(joinData));
        
        GameManager.instance.EventLogger.LogData("Join room", JsonUtility.ToJson(joinData), DataLogger.LogType.Network);
    }

    void SetupConnection()
    {
        socket = new SocketIOClient.SocketIO(GameManager.instance.SocketApi);
        
        // JoinRoom runs on every connected event, so a reconnect rejoins the room with the current
        // AuthManager data.
        SubscribeToOnConnected((s, e) =>
        {
            GameManager.instance.EventLogger.LogData("Connected", "Connected to socket", DataLogger.LogType.Network);
            JoinRoom();
            OnConnection?.Invoke(true);
            _countDisconnectedTime = null;
        });
        SubscribeToOnDisconnected((s, e) => 
        {
            OnConnection?.Invoke(false);
            GameManager.instance.EventLogger.LogData("Disconnected", e, DataLogger.LogType.Network);
            // The count restarts from zero on each disconnect, so the 30-second limit applies to
            // each outage separately.
            _disconnectedTime = 0;
            _countDisconnectedTime = TrackDisconnectedTime;
        });
        
        SubscribeEventToSocket("crash", (res) => 
        {
            // The payload's first argument is read as a string and decrypted before being parsed
            // as Crash.
            var decrypt =  Crypto.Decrypt(res.GetValue<string>(0));

            Crash crash = JsonUtility.FromJson<Crash>(decrypt);

            GameManager.instance.CrashUpdate(crash);
        });

        SubscribeEventToSocket("fund-player", res =>
        {
            var result = res.GetValue<string>(0);
            
            FundPlayer fundPlayer = JsonUtility.FromJson<FundPlayer>(result);
            GameManager.instance.FundPlayers(fundPlayer);
            
                
            GameManager.instance.EventLogger.LogData("fund-player", result, DataLogger.LogType.Network);
        });

        SubscribeEventToSocket("drop-jackpot", res =>
        {
            var result = res.GetValue<string>(0);
            Debug.Log("jackpot drop: " + result);
            Jackpot jackpot = JsonUtility.FromJson<Jackpot>(result);
            GameManager.instance.DropJackpot(jackpot);
            
            GameManager.instance.EventLogger.LogData("drop-jackpot", result, DataLogger.LogType.Network);
        });

        SubscribeEventToSocket("re-auth", (res) => {
            Debug.Log("Re Auth");
            ReAuth?.Invoke();
            
            GameManager.instance.EventLogger.LogData("Reauth", "", DataLogger.LogType.Network);
        });
        
        SubscribeEventToSocket("drop-freebet", res => {

            var result = res.GetValue<string>(0);
        
            FreeBet freeBet = JsonUtility.FromJson<FreeBet>(result);
        
            GameManager.instance.BroadcastFreeBet(freeBet);
        
            Debug.Log($"Freebet received: {result}");
        });
        
    }

    public void SubscribeToOnConnected(Action<object, EventArgs> callback)
    {
        // The wrapper only queues the call, so callback runs on the main thread during the next
        // Update, not at once.
        socket.OnConnected += (s, e) =>
            QueueCallback(() => callback(
                s,
                e));
    }

    public void SubscribeToOnDisconnected(Action<object, string> callback)
    {
        socket.OnDisconnected += (s, e) =>
            QueueCallback(() => callback(
                s,
                e));
    }
    
    public void SubscribeEventToSocket(string eventName, Action<SocketIOResponse> callback)
    {
        socket.On(
            eventName,
            res => QueueCallback(() => callback(res)));
    }

    /// <summary>
    /// Socket threads add to the queue under the lock that Update takes it with.
    /// </summary>
    private void QueueCallback(Action callback)
    {
        // += under the lock keeps concurrent socket threads from losing each other's additions.
        lock (_callbacksLock) _callbacks += callback;
    }

    /// <summary>
    /// Emit to socket and wait for ack
    /// </summary>
    /// <param name="eventName"></param>
    /// <param name="callback"></param>
    /// <param name="timeout"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public async Task EmitAsyncWithAckNTimeout(string eventName, Action<SocketIOResponse> callback, float timeout,
        params object[] data)
    {
        // Ignore if the socket is not connected.
        if (!socket.Connected)
        {
            ErrorManager.instance.DisplayError(ErrorManager.CheckInternet);
            GameManager.instance.EventLogger.LogData("Socket not Connected", "Attempted Emit: " + eventName, DataLogger.LogType.Network);
            return;
        }
          

        // Store the acknowledgement data here.
        SocketIOResponse response = null;

        // Emit the event and save the acknowledgement data.
        await socket.EmitAsync(eventName, socketResponse => response = socketResponse, data);

        // Wait until we received an acknowledgement or the timeout was surpassed.
        while (timeout > 0 && response == null)
        {
            // Unscaled time keeps the timeout in real seconds regardless of Time.timeScale.
            timeout -= Time.unscaledDeltaTime;
            
            if(GameManager.OnQuitCancellationToken.IsCancellationRequested)
                return;
            
            await Task.Yield();
        }

        // Runs with null if the timeout passed with no ack. On quit cancellation, and when not
        // connected, callback is never called.
        callback(response);
    }

    private void TrackDisconnectedTime()
    {
        // The probe fires when the seconds' remainder crosses a 5-second boundary. For example, at
        // 4.99 s with deltaTime 0.02, floatMod floors to 4 and (5.01 % 5) floors to 0, so
        // GetPlayers is called at about 5, 10, 15 seconds and so on.
        var floatMod = _disconnectedTime % 5;
        var floatModNext = (_disconnectedTime + Time.deltaTime) % 5;
 
        // Check when the float modulo wraps around (every 5 seconds)
        if (MathF.Floor(floatMod) == 4 && MathF.Floor(floatModNext) == 0)
        {
            AuthManager.GetPlayers((HttpResponse response, List<VirtualPlayer> players) =>
            {
                // A null player list resets the count, pushing DisconnectedForLong back another 30
                // seconds.
                if(players == null)
                {
                    Debug.Log("no network");
                    _disconnectedTime = 0;
                }
            });
        }

        _disconnectedTime += Time.deltaTime;

        if (_disconnectedTime > 30)
        {
            DisconnectedForLong?.Invoke();
            // Clearing the delegate stops tracking, so DisconnectedForLong is raised at most once
            // per disconnect.
            _countDisconnectedTime = null;
        }
    }
}
