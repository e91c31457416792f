using System;
using System.Collections.Generic;
using UnityEngine;

// Payloads exchanged with the auth, cashier and game services. Field names are the JSON keys.

#region Game server
/// <summary>
/// One round update, sent encrypted about every 100 ms.
/// </summary>
[Serializable]
public class Crash
{
    public string roundId;
    public float timerCountdown;
    public float roundWaitTime;
    public float generatedOdds;
    public float currentOdds;
    public float[] pastOdds;
    public List<Bets> roundBets;
    public bool canPlaceBet;
}

[Serializable]
public class Bets
{
}

[Serializable]
public class JoinData
{
    public string deviceId;
    public string agentId;
}

/// <summary>
/// Serialized with System.Text.Json, which reads properties.
/// </summary>
public class PlaceBetData
{
    public decimal stake { get; set; }
    public string roundId { get; set; }
    public string deviceId { get; set; }
    public string cashierId { get; set; }
    public string playerId { get; set; }
    public string gameType { get; set; }
}

[Serializable]
public class PlaceBetResponse
{
    public string status;
    public PlaceBetResponseData data;
}

[Serializable]
public struct PlaceBetResponseData
{
    public string id;
    public float stake;
}

[Serializable]
public class CashoutData
{
    public string deviceId;
    public string ticketId;
    public float odd;
}

/// <summary>
/// data holds the player's wallet after the payout.
/// </summary>
[Serializable]
public class CashoutResponse
{
    public string status;
    public VirtualPlayer data;
}

[Serializable]
public class CreateNewPlayerData
{
    public string cashierId;
    public string deviceId;
    public int playerId;
}

[Serializable]
public class CreateNewPlayerResponse
{
    public string status;
    public VirtualPlayer data;
}

[Serializable]
public class LastManStanding
{
    public string lastmanId;
    public string deviceId;
    public int playerId;
    public int numberOfPlayers;
}

/// <summary>
/// playerId is the player's id, not the seat tag.
/// </summary>
[Serializable]
public class FundPlayer
{
    public string playerId;
    public float amount;
}

/// <summary>
/// playerId is the seat tag.
/// </summary>
[Serializable]
public class Jackpot
{
    public int playerId;
    public float jackpotAmount;
    public string jackpotType;
}

/// <summary>
/// playerId is the seat tag.
/// </summary>
[Serializable]
public struct FreeBet
{
    public int playerId;
    public float freebetAmount;
}
#endregion

#region Auth service
[Serializable]
public class AuthData
{
    public string deviceId;
}

[Serializable]
public struct AuthResponse
{
    public string id;
    public string cashierId;
    public string agentId;
    public string currency;
    public bool registered;
    public int token;
    public float setBonus;
}

/// <summary>
/// playerId is the seat tag, 1 based.
/// </summary>
[Serializable]
public struct VirtualPlayer
{
    public string id;
    public int playerId;
    public float wallet;
    public float bonus;
    public float playLevel;
    public string cashierId;
    public string agentId;
    public bool freebet;
}

/// <summary>
/// Status envelope of an HTTP answer.
/// </summary>
[Serializable]
public struct HttpResponse
{
}
#endregion

#region Cashier service
[Serializable]
public class LastManCashierRequest
{
    public string agentId;
    public string gameType;
}

/// <summary>
/// The percentages are fractions of the winnings.
/// </summary>
[Serializable]
public struct LastManCashierResponse
{
    public string _id;
    public float minStakeToWin;
    public float threePlayersPercentage;
    public float fivePlayersPercentage;
    public float eightPlayersPercentage;
}

[Serializable]
public struct FreeBetCashierResponse
{
    public float dropAmount;
}

[Serializable]
public class JackpotRequest
{
    public string agentId;
    public string gameType;
}

[Serializable]
public class JackpotAgentContributionRequest
{
    public string deviceId;
    public string gameType;
}

[Serializable]
public class ApiJackpot
{
    public string _id;
    public float minDisplayAmount;
    public float lowLimitAmount;
}

[Serializable]
public class JackpotAgentContribution
{
    public float jackpotContributions;
}

[Serializable]
public class JackpotDropRequest
{
    public string jackpotId;
    public string deviceId;
    public int playerId;
    public float jackpotAmount;
}

[Serializable]
public struct JackpotDropResult
{
    public string status;
}
#endregion

/// <summary>
/// One entry of HistoryManager's gain colour table.
/// </summary>
[Serializable]
public class ColorUnit
{
    public float Value;
    public Color Color;
}
