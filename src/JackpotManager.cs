/*
 * Fetches jackpot settings and per-agent contribution totals from the server when a session ends,
 * then shows three jackpot panels. For each jackpot whose contribution has passed its low limit,
 * it asks the server to drop that jackpot to a randomly drawn bettor. Bet tags gathered from
 * Player.OnPlaceBet between passes form the draw pool, which is cleared after a completed pass.
 * The three static fetchers share one shape: they return a null or default result when auth data
 * is missing, poll the request until it is done or the quit token fires, then parse the body.
 * MonitorJackpots calls them in order, jackpots first and contributions second, and continues only
 * when both are non-null.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Networking;
using System;

public class JackpotManager : MonoBehaviour
{
    [SerializeField] private GameObject _jackpotPrefab;
    [SerializeField] private Color[] _colors;

    /// <summary>
    /// Panels are created once and then reused; indexes 0, 1 and 2 are labelled bronze, silver and
    /// gold.
    /// </summary>
    private List<JackpotUI> _jackpots = new List<JackpotUI>();
    /// <summary>
    /// Holds one entry per placed bet with duplicates kept, so a player who bet twice is twice as
    /// likely to be drawn.
    /// </summary>
    private List<string> _playerTags = new List<string>();

    private void OnEnable()
    {
        GameManager.OnStateChange += OnGameStateChange;
        Player.OnPlaceBet += OnPlaceBet;
    }

    private void OnDisable()
    {
        GameManager.OnStateChange -= OnGameStateChange;
        Player.OnPlaceBet -= OnPlaceBet;
    }

    private void UpdateJackpots(float[] value, float[] min)
    {
        // Tops the panel list up to three: the first call creates three and later calls create
        // none. With more than three panels the count is negative and the loop is skipped.
        int requiredJackpots = 3 - _jackpots.Count;
        for(int i = 0; i < requiredJackpots; i++)
        {
            JackpotUI jackpot = GameObject.Instantiate(_jackpotPrefab, this.transform).GetComponent<JackpotUI>();
            _jackpots.Add(jackpot);
        }

        // Each panel shows the larger of its contribution and its minimum display amount; a value
        // of 120 with a minimum of 500 shows 500. Both arrays and _colors need at least three
        // entries.
        _jackpots[0].SetDetails("Bronze Jackpot", value[0] < min[0] ? min[0] : value[0], _colors[0]);
        _jackpots[1].SetDetails("Silver Jackpot", value[1] < min[1] ? min[1] : value[1], _colors[1]);
        _jackpots[2].SetDetails("Gold Jackpot", value[2] < min[2] ? min[2] : value[2], _colors[2]);
    }

    private void OnPlaceBet(string tag, float stake)
    {
        _playerTags.Add(tag);
    }

    public static async Task<List<JackpotAgentContribution>> GetJackpotAgentContribution()
    {
        AuthResponse data = AuthManager.Data;
        // A default-valued AuthResponse means there is no login, so no request is sent.
        if(data.Equals(default(AuthResponse)))
        {
            return null;
        }

        JackpotAgentContributionRequest jackpotData = new JackpotAgentContributionRequest()
        {
            deviceId = GameManager.DeviceId,
            gameType = GameManager.GameType
        };
        using UnityWebRequest request = AuthManager.CreateRequest(GameManager.instance.JackpotAgentContributionApi, JsonUtility.ToJson(jackpotData), "POST");
        // The request is polled, yielding between checks, and the using declaration disposes it on
        // every return path, including the early quit.
        request.SendWebRequest();
        while(!request.isDone)
        {
            // Cancellation is checked before each yield, so a quit stops the wait without the body
            // ever being read.
            if(GameManager.OnQuitCancellationToken.IsCancellationRequested) return null;
            await Task.Yield();
        }
        Debug.Log("JackpotAgentContribution: " + request.downloadHandler.text);

        List<JackpotAgentContribution> jackpotList = null;
        try
        {
            // On a parse failure null is returned, so the caller skips the pass as it does without
            // auth.
            jackpotList = Wrapper<JackpotAgentContribution>.DeserializeRawJsonList(request.downloadHandler.text);
        }
        catch (Exception e)
        {
            // The catch covers only the parse; besides logging, it shows the connectivity error to
            // the user.
            ErrorManager.instance.DisplayError(ErrorManager.CheckInternet);
            GameManager.instance.EventLogger.LogData("Failed getting Jackpot Agent Contribution", e.Message, DataLogger.LogType.Network);
            Debug.Log("Jackpot Agent Contribution failed" + e);
        }

        return jackpotList;
    }

    public static async Task<List<ApiJackpot>> GetJackpots()
    {
        AuthResponse data = AuthManager.Data;
        if(data.Equals(default(AuthResponse)))
        {
            return null;
        }

        // Unlike the contribution request, this one is keyed by the logged-in agent rather than by
        // the device.
        JackpotRequest jackpotData = new JackpotRequest()
        {
            agentId = AuthManager.Data.agentId,
            gameType = GameManager.GameType
        };
        using UnityWebRequest request = AuthManager.CreateRequest(GameManager.instance.JackpotApi, JsonUtility.ToJson(jackpotData), "POST");
        request.SendWebRequest();
        while(!request.isDone)
        {
            if(GameManager.OnQuitCancellationToken.IsCancellationRequested) return null;
            await Task.Yield();
        }
        Debug.Log("JackpotRequest: " + request.downloadHandler.text);

        List<ApiJackpot> jackpotList = null;
        try
        {
            jackpotList = Wrapper<ApiJackpot>.DeserializeRawJsonList(request.downloadHandler.text);
        }
        catch (Exception e)
        {
            ErrorManager.instance.DisplayError(ErrorManager.CheckInternet);
            GameManager.instance.EventLogger.LogData("Failed getting Jackpots", e.Message, DataLogger.LogType.Network);
            Debug.Log("Jackpot Api failed" + e);
        }

        return jackpotList;
    }

    public static async Task<JackpotDropResult> GetJackpotDrop(string jackpotID, int playerID, float amount)
    {
        AuthResponse data = AuthManager.Data;
        if(data.Equals(default(AuthResponse)))
        {
            // Without auth a default result is returned, which SendDropJackpot reads as a failed
            // drop and does not log.
            return default(JackpotDropResult);
        }

        JackpotDropRequest jackpotDropData = new JackpotDropRequest()
        {
            jackpotId = jackpotID,
            deviceId = GameManager.DeviceId,
            playerId = playerID,
            jackpotAmount = amount
        };
        using UnityWebRequest request = AuthManager.CreateRequest(GameManager.instance.JackpotDropApi, JsonUtility.ToJson(jackpotDropData), "POST");
        request.SendWebRequest();
        while(!request.isDone)
        {
            if(GameManager.OnQuitCancellationToken.IsCancellationRequested) return default(JackpotDropResult);
            await Task.Yield();
        }
        Debug.Log("Jackpot drop: " + request.downloadHandler.text);

        JackpotDropResult jackpotResult = default(JackpotDropResult);
        try
        {
            // A parse failure leaves jackpotResult at its default, so the caller sees the same
            // value as it does for no auth or a quit.
            jackpotResult = JsonUtility.FromJson<JackpotDropResult>(request.downloadHandler.text);
        }
        catch (Exception e)
        {
            ErrorManager.instance.DisplayError(ErrorManager.CheckInternet);
            GameManager.instance.EventLogger.LogData("Failed sending DropJackpot", e.Message, DataLogger.LogType.Network);
            Debug.Log("Drop Jackpot failed" + e);
        }

        return jackpotResult;
    }

    private void OnGameStateChange (GameState state)
    {
        // Only the end of a session starts a jackpot pass; every other state is ignored.
        if(state == GameState.EndedSession) 
        {
            MonitorJackpots();
        }
    }

    /// <summary>
    /// Started without being awaited by the state handler; the two fetches run one after the other,
    /// not in parallel.
    /// </summary>
    private async void MonitorJackpots()
    {
        List<ApiJackpot> jackpots = await GetJackpots();
        // Null means no auth, a failed request or the app is quitting; either way the pass is
        // skipped and the bet tags are kept for the next one.
        if(jackpots == null) return;

        List<JackpotAgentContribution> jackpotContributions = await GetJackpotAgentContribution();
        if(jackpotContributions == null) return;

        int jackpotsSize = 3;
        // Element i of each list feeds the panel at index i, so both lists need at least three
        // items.
        float[] values = new float[jackpotsSize];
        float[] mins = new float[jackpotsSize];
        for(int i = 0; i < jackpotsSize; i++)
        {
            values[i] = jackpotContributions[i].jackpotContributions;
            mins[i] = jackpots[i].minDisplayAmount;
        }
        UpdateJackpots(values, mins);

        for(int i = 0; i < jackpots.Count; i++)
        {
            // A jackpot drops when its contribution exceeds lowLimitAmount, and the amount sent is
            // the limit itself: a contribution of 1050 over a limit of 1000 drops 1000.
            if(jackpotContributions[i].jackpotContributions > jackpots[i].lowLimitAmount && _playerTags.Count > 0)
            {
                // Player tags must parse as integers. Random.Range with ints excludes the upper
                // bound, so the index stays in range while at least one tag exists; with none, no
                // one staked and nothing drops.
                int luckyPlayerID = int.Parse(_playerTags[UnityEngine.Random.Range(0, _playerTags.Count)]);
                // SendDropJackpot is not awaited, so drops for several jackpots go out without
                // waiting on each other, and the tag list is cleared right after they start.
                SendDropJackpot(jackpots[i]._id, luckyPlayerID, jackpots[i].lowLimitAmount);
            }
        }
        _playerTags.Clear();
    }

    private async void SendDropJackpot(string jackpotID, int playerID, float amount)
    {
        JackpotDropResult jackpotResult = await GetJackpotDrop(jackpotID, playerID, amount);
        // Only a result that differs from the default is logged as a successful drop.
        if(jackpotResult.Equals(default(JackpotDropResult)))
        {
            return;
        }
        GameManager.instance.EventLogger.LogData("DropJackpot Successfull", string.Format("Jackpot sent to Player: {0}", playerID), DataLogger.LogType.Network);
    }
}
