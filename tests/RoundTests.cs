using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the round display and the start rest on; the round is driven packet by packet with
/// the server's round updates switched off.
/// </summary>
public class RoundTests
{
    static Crash Packet(float countdown, float wait, float current, float generated) => new()
    {
        roundId = "1", timerCountdown = countdown, roundWaitTime = wait, currentOdds = current,
        generatedOdds = generated, pastOdds = new float[0], canPlaceBet = countdown > 0,
    };

    [Fact]
    public void CrashUpdatesMoveTheRoundAndTheTextsFollow()
    {
        Game.Open(register: false);
        // The round starts from a countdown, whatever phase the server's round was in.
        Game.WaitBetting();
        Engine.Invoke(() => SocketManager.instance.socket.Off("crash"));
        var info = Engine.Invoke(() => Object.FindFirstObjectByType<GameInfoManager>());
        string Text(string field) => Engine.Invoke(() => Scenes.Get<TMP_Text>(info, field).text);
        void Send(Crash packet) => Engine.Invoke(() => GameManager.instance.CrashUpdate(packet));
        Engine.WaitUntil(() => false, 0.3);

        Send(Packet(4.2f, 5, 1, 3));
        Assert.Equal(GameState.WaitingForSession, GameManager.instance.State);
        Assert.Equal("4s", Text("_countDownText"));
        Send(Packet(0, 5, 1.5f, 3));
        Assert.Equal(GameState.RunningSession, GameManager.instance.State);
        Assert.Equal("FLYING", Text("_statusText"));
        // The gains of a packet are shown before its state change, so from the next packet on.
        Send(Packet(0, 5, 1.5f, 3));
        Assert.Equal("1.50x", Text("_gainsText"));
        // The gain shown never passes the crash point.
        Send(Packet(0, 5, 3.4f, 3));
        Assert.Equal("3.00x", Text("_gainsText"));
        Assert.Equal(GameState.EndedSession, GameManager.instance.State);
        Assert.Equal("FLEW AWAY", Text("_statusText"));
        Send(Packet(0, 0, 3, 3));
        Assert.Equal(GameState.WaitingForSession, GameManager.instance.State);
        Assert.Equal("PLACE YOUR BETS", Text("_statusText"));
        Assert.Equal("1.00x", Text("_gainsText"));

        // One packet can move a waiting round through flight to its end, and a wait time of
        // zero forces waiting from any state.
        Send(Packet(0, 5, 1, 1));
        Assert.Equal(GameState.EndedSession, GameManager.instance.State);
        Send(Packet(0, 5, 1.2f, 2));
        Assert.Equal(GameState.EndedSession, GameManager.instance.State);
        Send(Packet(3, 0, 1, 2));
        Assert.Equal(GameState.WaitingForSession, GameManager.instance.State);
    }

    [Fact]
    public void MultiplierAndBalanceTextsKeepTwoDecimals()
    {
        Assert.Equal("3.00", 3f.RoundFloatToString(2));
        Assert.Equal("3.50", 3.5f.RoundFloatToString(2));
        Assert.Equal("10.00", 9.999f.RoundFloatToString(2));
        Assert.Equal("0.00", 0f.RoundFloatToString(2));
        Assert.Equal("0.50", 0.5f.RoundFloatToString(2));
    }

    [Fact]
    public void HistoryColoursBlendBetweenTableEntries()
    {
        Game.Open(register: false);
        var history = Engine.Invoke(() => GameManager.instance.HistoryManager);
        var table = Scenes.Get<System.Collections.Generic.List<ColorUnit>>(history, "_colorLibrary");
        Color Mid(Color a, Color b) => Color.Lerp(a, b, 0.5f);

        Assert.Equal(table[0].Color, history.GetGainColor(1));
        Assert.Equal(Mid(table[0].Color, table[1].Color), history.GetGainColor(1.5f));
        Assert.Equal(Mid(table[1].Color, table[2].Color), history.GetGainColor(6));
        Assert.Equal(table[3].Color, history.GetGainColor(500));
    }

    [Fact]
    public void FirstRunStoresTheCurrentScreen()
    {
        Game.Open(register: false);
        Assert.Equal("1920x1080", PlayerPrefs.GetString(GameManager.ResKey));
        Assert.Equal(1, PlayerPrefs.GetInt(GameManager.FullScreenKey));
        Assert.True(File.Exists(Path.Combine(Game.DataPath, "PlayerPrefs.json")));
    }
}
