using System;

/// <summary>
/// Bets and cash-outs of players that are not seated at this terminal, shown in the bettors list.
/// </summary>
public static class BotPlayer
{
    public static event Action<string, float> PlaceBet;
    public static event Action<string, float, float> Cashout;
}
