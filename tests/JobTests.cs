/*
 * Each test drives one job end to end: Game.Open gives a fresh terminal, mouse commands seat
 * players, Operator calls set the backend's crash point, wallets, funds, jackpots and free bets,
 * and the test then waits on the game's objects and on the server's own figures. Private fields
 * are read by name through Scenes.Get, and scene objects read outside a wait are reached through
 * Engine.Invoke. The first four seats hold 100 on the server and a fifth holds 0, and a bet at
 * play level 1 stakes 1, so a bettor holds 99 until the round settles. Tests share static state,
 * which the assembly's no-parallel setting keeps apart.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;
using static Game;
using Object = UnityEngine.Object;

/// <summary>
/// One test a job of shared/DESIGN.md, each through the start's scene, the frame loop, the
/// raw-mouse stand-in and the backend stand-in.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Runs the lookup through Engine.Invoke, so a test can read the scene outside a Wait.
    /// </summary>
    static T Find<T>() where T : Object => Engine.Invoke(() => Object.FindFirstObjectByType<T>());
    /// <summary>
    /// Reads the wallet as the backend holds it, by the player's Tag, so a test can tell that a bet
    /// or payout reached the server and not only the card.
    /// </summary>
    static float ServerWallet(Player player) => Operator("player", new { token = Token, playerId = player.Tag }).GetProperty("wallet").GetSingle();
    /// <summary>
    /// The scoreboard rows from the manager's private _users field, keyed by the id text that Job08
    /// reads as row "1".
    /// </summary>
    static System.Collections.Generic.Dictionary<string, UserDetailsUI> Rows() =>
        Scenes.Get<System.Collections.Generic.Dictionary<string, UserDetailsUI>>(Find<UserDetailsManager>(), "_users");
    /// <summary>
    /// Counts dump lines under a spawned Robot(Clone) path; Job08 expects one while a cash-out's
    /// winnings are on their way and none once they have landed.
    /// </summary>
    static int Robots() => Engine.Invoke(Engine.Dump).Count(line => line.StartsWith("Canvas/Robots/Robot(Clone)/"));
    static void Click(int mouse) => Command($"mouse {mouse} left");
    /// <summary>
    /// A clip counts only while some source is still playing it: the sfx sources and the airplane
    /// source are searched for one whose clip name equals the enum name, so a check made long after
    /// the sound ends misses it.
    /// </summary>
    static bool Played(SoundClips clip) => Scenes.Get<AudioSource[]>(AudioManager.instance, "_sfxs")
        .Append(Scenes.Get<RegisteredAudioSource>(AudioManager.instance, "_airplaneAudio").AudioSource)
        .Any(s => s.clip?.name == clip.ToString() && s.isPlaying);

    /// <summary>Sets the next crash point and waits for the countdown of its round.</summary>
    static void NextRoundCrashesAt(float odds, float secondsLeft = 2.5f)
    {
        Operator("crash", new { odds });
        // The odds are floats, so a round is matched within 0.001; WaitBetting then needs more
        // than secondsLeft on that round's countdown, so a click that follows falls inside its
        // betting window.
        Wait(() => GameManager.instance.Crash is { } crash && Math.Abs(crash.generatedOdds - odds) < 0.001f, 30, "the round");
        WaitBetting(secondsLeft);
    }

    [Fact]
    public void Job01_StartShowsTheLoadBarOpensTheGameAndAppliesTheSavedScreen()
    {
        // Open runs prepare after the data folder and device id are set and before the scene
        // loads, so the game reads these saved settings at its start; no players are needed, hence
        // no registration.
        Open(register: false, prepare: _ => Engine.Invoke(() =>
        {
            PlayerPrefs.SetInt("firstSetup", 1);
            PlayerPrefs.SetString(GameManager.ResKey, "1600x900");
            PlayerPrefs.SetInt(GameManager.FullScreenKey, 0);
        }));
        // Loads scene 0 by hand; the assertions below expect its bar to fill, the game scene to
        // appear and the loader to be gone.
        Engine.Invoke(() => UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(0));
        LoadScene loader = null;
        Wait(() => (loader = Object.FindFirstObjectByType<LoadScene>()) != null, 5, "the load scene");
        var bar = Scenes.Get<Image>(loader, "_loadStick");
        // In its first frame, before any round update, the round display shows the waiting state.
        (string, string) shown = default;
        // The texts are sampled in the first frame the round display exists, since any later frame
        // may already show a round's update.
        Wait(() =>
        {
            var info = Object.FindFirstObjectByType<GameInfoManager>();
            if (info != null) shown = (Scenes.Get<TMP_Text>(info, "_statusText").text, Scenes.Get<TMP_Text>(info, "_countDownText").text);
            return info != null;
        }, 10, "the game scene");
        Assert.Equal(("PLACE YOUR BETS", "..."), shown);

        Assert.Equal(1f, bar.fillAmount);
        // A destroyed loader compares equal to null, so this shows the load scene was torn down.
        Assert.True(loader == null);
        Assert.Equal((1600, 900, false), (Screen.width, Screen.height, Screen.fullScreen));
        // Screen is static for the whole run, so its defaults are put back for the tests that
        // follow.
        Screen.SetResolution(1920, 1080, true);
    }

    [Fact]
    public void Job02_TerminalSignsInOnceTheOperatorRegistersIt()
    {
        Open(register: false);
        // Before registration the auth panel shows both the device id and the token; Shows matches
        // a dump line ending in ": " and the text.
        Assert.True(Engine.Invoke(() => Shows(SystemInfo.deviceUniqueIdentifier) && Shows(Token.ToString())));
        Assert.False(AuthManager.AuthCompleted);

        Register();
        // Registration brings in the backend's four players; Job05 shows a fifth seat is created
        // beyond them.
        Assert.Equal(4, AuthManager.Players.Count);
        Assert.Equal("Getting player data", Auth<TMP_Text>("_loadingText").text);
        Assert.False(Engine.Invoke(() => Auth<GameObject>("_authPanel").activeInHierarchy));
    }

    [Fact]
    public void Job03_ConnectionBannerPollsMaintenanceAndReconnect()
    {
        Open();
        int socketPort = FreePort();
        var socketServer = StartBackend(socketPort);
        try
        {
            // A second backend serves only the socket, so killing it cuts the socket while the
            // main backend still answers polls; the scene is loaded again after the swap so the
            // game connects to it.
            SetStatic(typeof(GameManager), "_stagingWebsocket", "http://127.0.0.1:" + socketPort);
            Load(1);
            Wait(() => AuthManager.AuthCompleted && Shows("CONNECTED"), 10, "the connection");

            socketServer.Kill();
            Wait(() => Shows("DISCONNECTED"), 10, "the disconnected banner");
            // While down, the players are polled every 5 seconds.
            var tag = AuthManager.Players[0].playerId;
            // The wallet changes on the main backend while the socket is down, so seeing it within
            // 8 seconds can only come from the 5-second poll.
            Operator("player", new { token = Token, playerId = tag, wallet = 42 });
            Wait(() => AuthManager.Players[0].wallet == 42, 8, "a poll");
            // Maintenance must not show this early, only after a longer outage, waited for up to
            // 35 more seconds.
            Assert.False(Shows("UNDER MAINTENANCE"));
            Wait(() => Shows("UNDER MAINTENANCE"), 35, "the maintenance screen");

            // A fresh backend on the same port lets the game reconnect and leave the maintenance
            // screen.
            socketServer = StartBackend(socketPort);
            Wait(() => Shows("CONNECTED") && !Shows("UNDER MAINTENANCE"), 20, "the reconnection");
        }
        finally
        {
            // Runs even when an assertion fails, so the static URL never points later tests at a
            // dead port.
            socketServer.Kill();
            SetStatic(typeof(GameManager), "_stagingWebsocket", Server);
        }
    }

    [Fact]
    public void Job04_RoundDisplayFollowsTheRound()
    {
        Open();
        var info = Find<GameInfoManager>();
        var director = Find<PlayableDirector>();
        var vertical = Scenes.Get<Material>(Find<VerticalGraphCord>(), "_material");
        var trajectory = Find<GainsTrajectory>().GetComponent<SpriteRenderer>();
        var plane = Find<PlaneController>();
        TMP_Text Text(string field) => Scenes.Get<TMP_Text>(info, field);
        // Enabled again, the sound manager keeps its sources.
        var airplane = Scenes.Get<RegisteredAudioSource>(AudioManager.instance, "_airplaneAudio");
        // Disabling and enabling in one call checks that the sound manager keeps its airplane
        // source; Assert.Same compares the instance before and after.
        Engine.Invoke(() => { AudioManager.instance.enabled = false; AudioManager.instance.enabled = true; });
        Assert.Same(airplane, Scenes.Get<RegisteredAudioSource>(AudioManager.instance, "_airplaneAudio"));

        NextRoundCrashesAt(3);
        Wait(() => GameManager.instance.Crash.timerCountdown < 2);
        Engine.Invoke(() =>
        {
            Assert.Equal("PLACE YOUR BETS", Text("_statusText").text);
            // The cast truncates, so with 1.7 seconds left the text reads "1s".
            Assert.Equal((int)GameManager.instance.Crash.timerCountdown + "s", Text("_countDownText").text);
            Assert.NotEqual(Color.white, Text("_countDownText").color);
            Assert.Equal("LAST MAN STANDING BONUS: 50%", Text("_lastManStandingText").text);
            Assert.True(Played(SoundClips.AirplaneStart));
            // The cutscene is sped or slowed to end with the countdown.
            Assert.NotEqual(1, director.playableGraph.GetRootPlayable(0).GetSpeed());
        });

        WaitState(GameState.RunningSession, 5);
        Assert.True(Engine.Invoke(() => Played(SoundClips.Beep) && Played(SoundClips.AirplaneLoop)));
        // Odds above 2 mean the flight is well on its way to the 3x crash.
        Wait(() => GameManager.instance.Crash.currentOdds > 2, 10, "the flight");
        Engine.Invoke(() =>
        {
            Assert.Equal("FLYING", Text("_statusText").text);
            Assert.EndsWith("x", Text("_gainsText").text);
            Assert.True(Text("_gainsText").fontSize > 60);
            Assert.True(Scenes.Get<Animator>(plane, "_animator").GetBool("HideGear"));
            Assert.True(vertical.GetFloat("_time") > 1);
        });

        WaitState(GameState.EndedSession, 10);
        Engine.Invoke(() =>
        {
            Assert.Equal("FLEW AWAY", Text("_statusText").text);
            Assert.Equal("FINAL BONUS 5%", Text("_finalBonusText").text);
            Assert.True(Played(SoundClips.Whoosh));
            Assert.False(trajectory.enabled);
        });
        // Past its end with no countdown left, the cutscene keeps a speed it can play at.
        Assert.False(Engine.WaitUntil(() => GameManager.instance.State == GameState.EndedSession
            && director.playableGraph.GetRootPlayable(0).GetSpeed() > 10, 0.8));
        // The newest history entry is the last active one; with the crash set at 3 it reads "3x"
        // in the color GetGainColor(3) gives.
        var newest = Scenes.Get<System.Collections.Generic.List<GainsHistoryUI>>(GameManager.instance.HistoryManager, "_gains").Last(g => g.gameObject.activeSelf);
        Assert.Equal("3x", newest.Text);
        Assert.Equal(GameManager.instance.HistoryManager.GetGainColor(3), Scenes.Get<TMP_Text>(newest, "_text").color);
        // The trajectory, disabled when the round ended, is enabled again by the next countdown.
        WaitState(GameState.WaitingForSession, 5);
        Assert.True(Engine.Invoke(() => trajectory.enabled));
    }

    [Fact]
    public void Job05_MiceAreSeatedCreatedAndTakenOver()
    {
        Open();
        var seats = Enumerable.Range(0, 5).Select(_ => Seat()).ToList();
        // Seats take tags 1 to 5 in the order they were made.
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, seats.Select(s => s.player.Tag));
        var first = seats[0].player.PlayerUI;
        Engine.Invoke(() =>
        {
            // The first card shows tag 1, the server's 100 as "EUR 100.00" and play level 1.
            Assert.Equal(("1", "EUR 100.00", "1.00"), (first.TagNo.text, first.Balance.text, first.PlayLevel.text));
            Assert.NotEqual(first.NumberBackground.color, seats[1].player.PlayerUI.NumberBackground.color);
        });
        // Past the server's four players, the fifth was created through the game server.
        Assert.Equal(0, ServerWallet(seats[4].player));

        // Unplugging keeps the seat and only shows a warning; the next new mouse takes that seat
        // over, so the count stays at 5 and the warning hides.
        Command($"unplug {seats[1].mouse}");
        var second = seats[1].player;
        Assert.True(Engine.Invoke(() => second.PlayerUI.WarningPanel.activeSelf && second.PlayerUI.WarningText.text == "Disconnected"));
        var (mouse, player) = Seat();
        Assert.Same(second, player);
        Assert.False(Engine.Invoke(() => second.PlayerUI.WarningPanel.activeSelf));
        Assert.Equal(5, Players.Count);

        // Once the scene is loaded again, the old seat no longer takes its mouse's clicks.
        Load(1);
        Wait(() => AuthManager.AuthCompleted, 10, "the players");
        WaitBetting(2.5f);
        Command($"mouse {seats[0].mouse} left");
        // No state change for a full second, and a wallet still at 100, show the click was ignored
        // and not merely slow.
        Assert.False(Engine.WaitUntil(() => seats[0].player.State != PlayerState.idle, 1));
        Assert.Equal(100, ServerWallet(seats[0].player));
    }

    [Fact]
    public void Job06_StakeLevelStepsWrapsLocksAndShowsTheBonusWallet()
    {
        Open();
        var (mouse, player) = Seat();
        void Mouse(string what) => Command($"mouse {mouse} {what}");

        // A short right press steps the play level from 1 to 2.
        Mouse("right");
        Mouse("right-up");
        Assert.Equal(2, player.PlayLevel);
        // Two steps down from 2 land on 20 and one step up from 20 gives 1, so the levels wrap at
        // both ends.
        Mouse("wheel -120");
        Mouse("wheel -120");
        Assert.Equal(20, player.PlayLevel);
        Assert.Equal("20.00", player.PlayerUI.PlayLevel.text);
        Mouse("wheel 120");
        Assert.Equal(1, player.PlayLevel);

        // Middle locks the level, so the wheel changes nothing; the second middle unlocks it.
        Mouse("middle");
        Assert.True(player.PlayerUI.PlayLevelLockedUI.activeSelf);
        Mouse("wheel 120");
        Assert.Equal(1, player.PlayLevel);
        Mouse("middle");

        // With 1.5 in the wallet and 10 in bonus, the bonus wallet shows after one step up and
        // hides after one step back down.
        Operator("player", new { token = Token, playerId = player.Tag, wallet = 1.5, bonus = 10 });
        Wait(() => player.Bonus == 10 && player.Balance == 1.5f, 30, "the new wallets");
        Assert.False(player.PlayerUI.BonusWallet.gameObject.activeSelf);
        Mouse("wheel 120");
        Assert.True(Engine.Invoke(() => player.PlayerUI.BonusWallet.gameObject.activeSelf));
        Mouse("wheel -120");
        Assert.False(Engine.Invoke(() => player.PlayerUI.BonusWallet.gameObject.activeSelf));
    }

    [Fact]
    public void Job07_BetsAreTakenInTheCountdownWithinTheFunds()
    {
        Open();
        var (mouse, player) = Seat();
        var (broke, brokePlayer) = Seat();
        // Taking the full 100 leaves this second player with nothing to stake.
        Operator("fund", new { token = Token, playerId = brokePlayer.Tag, amount = -100 });
        Wait(() => brokePlayer.Balance == 0, 10, "the cash-out");

        WaitBetting(2.5f);
        // The broke click is refused at once with a warning and the player stays idle; the funded
        // bet costs 1, so the server shows 99.
        Click(broke);
        Assert.True(Engine.Invoke(() => brokePlayer.PlayerUI.WarningPanel.activeSelf && brokePlayer.PlayerUI.WarningText.text == "Insufficient Funds"));
        Click(mouse);
        Wait(() => player.State == PlayerState.ready, 5, "the bet");
        Assert.Equal(PlayerState.idle, brokePlayer.State);
        Assert.Equal(99, ServerWallet(player));
        Wait(() => player.PlayerUI.StatusLabel.text == "READY" && player.PlayerUI.Balance.text == "EUR 99.00", 5, "the card");
        // Only the funded bettor has a row, with id 1 and stake 1.
        var row = Rows().Values.Single();
        Assert.Equal(("1", "1"), (row.ID.text, row.Balance.text));
        Assert.NotEqual("0", Scenes.Get<TMP_Text>(Find<UserDetailsManager>(), "_playerCountText").text);
    }

    [Fact]
    public void Job07_BetsCloseInTheLastSecondAndAHalfOfTheCountdown()
    {
        Open();
        var (mouse, player) = Seat();
        // Between 0.6 and 1.4 seconds left lies inside the last second and a half, so the click is
        // refused; an idle second and an untouched 100 prove it.
        Wait(() => GameManager.instance.Crash is { canPlaceBet: true, timerCountdown: < 1.4f and > 0.6f }, 30, "the last second");
        Click(mouse);
        Assert.False(Engine.WaitUntil(() => player.State != PlayerState.idle, 1));
        Assert.Equal(100, ServerWallet(player));

        // Between 1.6 and 2 seconds left is just outside the cut-off, so this click is taken.
        Wait(() => GameManager.instance.Crash is { canPlaceBet: true, timerCountdown: < 2f and > 1.6f }, 30, "the next countdown");
        Click(mouse);
        Wait(() => player.State == PlayerState.ready, 5, "the bet");
    }

    [Fact]
    public void Job08_CashOutPaysTheOddsAndAnUncashedBetLoses()
    {
        Open();
        var (mouse, winner) = Seat();
        var (other, loser) = Seat();
        // A crash at 20 leaves ample time to cash out once the odds pass 1.5.
        NextRoundCrashesAt(20);
        Click(mouse);
        Click(other);
        Wait(() => winner.State == PlayerState.ready && loser.State == PlayerState.ready, 5, "the bets");

        Wait(() => GameManager.instance.Crash.currentOdds >= 1.5f, 10, "the flight");
        Click(mouse);
        Wait(() => winner.State == PlayerState.win, 5, "the cash-out");
        float wallet = ServerWallet(winner);
        // A stake of 1 at odds x pays x, so the wallet is 99 + x; a cash-out at 1.8x leaves 100.8,
        // giving odds 1.8.
        float odds = wallet - 99;
        Assert.InRange(odds, 1.5f, 20);
        Assert.Equal("WIN", winner.PlayerUI.StatusLabel.text);
        Assert.Equal("EUR " + odds.ToString("0.00"), winner.PlayerUI.AmountText.text);
        // One robot carries the winner's payout.
        Assert.Equal(1, Robots());
        var row = Rows()["1"];
        Assert.True(row.wins.gameObject.activeSelf);

        WaitState(GameState.EndedSession, 10);
        // The uncashed bet loses: the card reads LOSE and the wallet stays at 99.
        Assert.Equal("LOSE", loser.PlayerUI.StatusLabel.text);
        Assert.Equal(99, ServerWallet(loser));
        // The robot lands the winnings and the balance counts up to the server's wallet.
        Wait(() => winner.PlayerUI.Balance.text == "EUR " + wallet.ToString("0.00") && Robots() == 0, 15, "the payout");
    }

    [Fact]
    public void Job09_AutoBetBetsAtThreeAndAHalfSecondsAndCashesOut()
    {
        Open();
        var (mouse, player) = Seat();
        // A held right press, released only once the auto-bet switch has slid over, toggles
        // auto-bet instead of stepping the level, which stays at 1.
        Command($"mouse {mouse} right");
        Wait(() => player.PlayerUI.AutoBetSwitch.anchoredPosition.x > 20, 5, "auto-bet");
        Command($"mouse {mouse} right-up");
        Assert.Equal(1, player.PlayLevel);

        // Well past the highest cash-out target the auto player can draw (4000x), so a cash-out
        // at 4000x still reaches the server before the crash.
        NextRoundCrashesAt(50000, 3.6f);
        float betAt = 0;
        // betAt records the countdown each frame until the player is ready, so it holds the
        // countdown of the frame the bet was seen; it must lie between the 1.5 cut-off and 3.5.
        Wait(() => { betAt = GameManager.instance.Crash.timerCountdown; return player.State == PlayerState.ready; }, 10, "the auto bet");
        Assert.InRange(betAt, 1.5f, 3.5f);
        Wait(() => player.State == PlayerState.win, 15, "the auto cash-out");
        Assert.True(ServerWallet(player) > 99);
    }

    [Fact]
    public void Job10_FundingShowsCashInAndCashOut()
    {
        Open();
        var (_, player) = Seat();
        var ui = player.PlayerUI;

        // A cash-in of 25 takes 100 to 125 and shows "CASH IN" with "25.00".
        Operator("fund", new { token = Token, playerId = player.Tag, amount = 25 });
        Wait(() => player.Balance == 125, 10, "the cash-in");
        Assert.Equal(("CASH IN", "25.00"), (ui.FundPlayerLabelText.text, ui.FundPlayerAmountText.text));
        Assert.Contains("cashIn", Scenes.Get<Animator>(ui, "_cashInAnimator").Triggered);

        // A cash-out of 10 takes 125 to 115 and shows "-10.00" in the cash-out color.
        Operator("fund", new { token = Token, playerId = player.Tag, amount = -10 });
        Wait(() => player.Balance == 115, 10, "the cash-out");
        Assert.Equal(("CASH OUT", "-10.00"), (ui.FundPlayerLabelText.text, ui.FundPlayerAmountText.text));
        Assert.Equal(ui.CashoutColor, ui.FundPlayerAmountText.color);
    }

    [Fact]
    public void Job11_JackpotTiersShowAndDropOnAStakedPlayer()
    {
        Open();
        var (mouse, player) = Seat();
        var tiers = Scenes.Get<System.Collections.Generic.List<JackpotUI>>(Find<JackpotManager>(), "_jackpots");
        // A round that nobody staked drops nothing, without a fault, and the tier waits.
        Operator("jackpot", new { type = "bronze", contribution = 60 });
        // Console.Error is captured while the unstaked round runs and restored in finally, so any
        // error JackpotManager writes can be checked and later output goes back to the console.
        var errors = new StringWriter();
        var console = Console.Error;
        Console.SetError(errors);
        try
        {
            WaitBetting();
            WaitState(GameState.EndedSession, 30);
            Wait(() => tiers.Count == 3, 5, "the tiers");
            // Waits for a fresh countdown so the click below places a bet.
            WaitBetting(2.5f);
        }
        finally
        {
            Console.SetError(console);
        }
        Assert.DoesNotContain("JackpotManager", errors.ToString());
        Click(mouse);
        Wait(() => player.State == PlayerState.ready, 5, "the bet");

        // Up to 120 seconds for the staked round to end, which is when the tier drops.
        WaitState(GameState.EndedSession, 120);
        Wait(() => tiers.Count == 3, 5, "the tiers");
        var labels = tiers.Select(j => j.Label.text);
        Assert.Equal(new[] { "Bronze Jackpot", "Silver Jackpot", "Gold Jackpot" }, labels);

        var jackpot = Scenes.Get<PlayerJackpotController>(player.PlayerUI, "_jackpotController");
        var particles = Scenes.Get<ParticleSystem>(jackpot, "_jackpotPS");
        Wait(() => Scenes.Get<TMP_Text>(jackpot, "_jackpotTypeText").text == "BRONZE JACKPOT" && particles.PlayCount > 0, 10, "the jackpot win");
        Assert.Equal("EUR 50.00", Scenes.Get<TMP_Text>(jackpot, "_jackpotAmountText").text);
        // 99 after the stake plus the 50 jackpot gives the lower bound of 149; the upper bound
        // allows up to 100 more.
        Assert.InRange(ServerWallet(player), 149, 149 + 100);
    }

    [Fact]
    public void Job12_FreeBetEventPlaysTheJetAndTheNextBetIsFree()
    {
        Open();
        var (mouse, player) = Seat();
        Operator("freebet", new { token = Token, playerId = player.Tag, amount = 5 });
        var jet = Find<JetFreeBetManager>();
        // A free bet of 5 on the jet manager means the jet event has begun.
        Wait(() => jet.CurrentFreeBet.freebetAmount == 5, 5, "the jet");
        // While a letter drops, the loose connector after it hangs from the next letter's facing edge.
        var letters = Scenes.Get<LetterSway>(jet, "_letterSway");
        int dropped = -1;
        // _droppedNumber stays -1 until a letter drops and then indexes it; connector [dropped]
        // lies between it and letter dropped + 1.
        Wait(() => (dropped = Scenes.Get<int>(letters, "_droppedNumber")) != -1, 10, "the drop");
        Engine.Invoke(() =>
        {
            var next = Scenes.Get<SwayElement[]>(letters, "_letters")[dropped + 1];
            var connector = Scenes.Get<RectTransform[]>(letters, "_connectors")[dropped];
            // With FrontEnd.x at 40 and a connector 12 wide, the connector's centre is expected at
            // 46, half its width past the next letter's front edge.
            Assert.Equal(next.FrontEnd.x + connector.rect.width / 2, connector.anchoredPosition.x, 0.01f);
        });
        Wait(() => player.State == PlayerState.freebet && player.PlayerUI.FreeBetAmountText.text == "EUR 5.00", 15, "the free bet");
        Assert.True(player.FreebetActive);
        Assert.True(Scenes.Get<Coffee.UIExtensions.UIParticle>(jet, "_explosion").particles[0].PlayCount > 0);

        WaitBetting(2.5f);
        Click(mouse);
        Wait(() => player.State == PlayerState.ready, 5, "the free bet placed");
        // The free bet costs nothing, so the wallet is still 100 once the bet is placed.
        Assert.Equal(100, ServerWallet(player));
        Wait(() => !player.FreebetActive && player.PlayerUI.FreeBetGoldImage.gameObject.activeSelf, 5, "the end of the free bet");
    }

    [Fact]
    public void Job12_FlaggedPlayerGetsTheLighteningFreeBet()
    {
        // Scene 2 holds the lightening FreeBetManager.
        Open(scene: 2);
        var (_, player) = Seat();
        var lightening = Find<FreeBetManager>();
        Operator("freebet", new { token = Token, playerId = player.Tag, flag = true });

        // The flag is read with the players after a round ends.
        Wait(() => lightening.CurrentFreeBet.freebetAmount == 5, 40, "the lightening");
        Wait(() => player.State == PlayerState.freebet && player.FreebetActive, 10, "the free bet");
        Assert.Contains("trigger", Scenes.Get<Animator>(lightening, "_animator").Triggered);
        // Once used, the lightening's free bet is reset to the default value.
        Assert.Equal(default(FreeBet), lightening.CurrentFreeBet);
    }

    /// <summary>All bet in one round and cash out one after another in its flight.</summary>
    static void BetAndCashOutInTurn(System.Collections.Generic.List<(int mouse, Player player)> seats)
    {
        // A crash at 50 leaves room for all to cash out; each click waits for that player's win
        // before the next, so seat order is cash-out order and the last seat cashes out last.
        NextRoundCrashesAt(50);
        seats.ForEach(s => Click(s.mouse));
        Wait(() => seats.All(s => s.player.State == PlayerState.ready), 5, "the bets");
        Wait(() => GameManager.instance.Crash.currentOdds >= 1.5f, 10, "the flight");
        foreach (var (mouse, player) in seats)
        {
            Click(mouse);
            Wait(() => player.State == PlayerState.win, 5, "a cash-out");
        }
    }

    [Fact]
    public void Job13_LastManStandingCreditsTheLastToCashOut()
    {
        Open();
        var seats = Enumerable.Range(0, 3).Select(_ => Seat()).ToList();
        BetAndCashOutInTurn(seats);

        var last = seats[2].player;
        // The card's "EUR 2.10" gives a payout of 2.10.
        float payout = float.Parse(last.PlayerUI.AmountText.text.Split(' ')[1]);
        var container = Scenes.Get<GameObject>(Find<LastManStandingManager>(), "_lMSContainer");
        Wait(() => container.activeSelf, 5, "the last-man-standing animation");
        Wait(() => last.PlayerUI.LMSCanvasGroup.gameObject.activeSelf, 5, "the transfer");
        float bonus = float.Parse(last.PlayerUI.LMSAmount.text.Split(' ')[1]);
        // The three-player share of that cash-out, shown and credited.
        Assert.Equal(0.125f * payout, bonus, 0.01f);
        Assert.Equal(99 + 1.125f * payout, ServerWallet(last), 0.02f);
        Wait(() => !container.activeSelf, 10, "the end of the animation");
    }

    [Fact]
    public void Job13_FiveCashedOutPlayersGetTheFivePlayerShare()
    {
        Open();
        var seats = Enumerable.Range(0, 5).Select(_ => Seat()).ToList();
        // The fifth player holds 0 on the server, so it is funded to have a stake.
        Operator("fund", new { token = Token, playerId = 5, amount = 10 });
        Wait(() => seats[4].player.Balance == 10, 10, "the fifth player's funds");
        // The last player unplugs as it cashes out, before the last-man details arrive.
        void Unplug(string tag, float stake, float winnings) { if (tag == "5") Command($"unplug {seats[4].mouse}"); }
        // OnCashOut is static, so the handler is removed in finally and never reaches later tests.
        Player.OnCashOut += Unplug;
        try { BetAndCashOutInTurn(seats); }
        finally { Player.OnCashOut -= Unplug; }

        var last = seats[4].player;
        float payout = float.Parse(last.PlayerUI.AmountText.text.Split(' ')[1]);
        Wait(() => last.PlayerUI.LMSCanvasGroup.gameObject.activeSelf, 8, "the transfer");
        Assert.Equal(0.25f * payout, float.Parse(last.PlayerUI.LMSAmount.text.Split(' ')[1]), 0.01f);
        // 10 less the stake of 1 is 9; a payout of 2 and its 0.25 share of 0.5 give 11.5, which is
        // 9 + 1.25 × 2.
        Assert.Equal(9 + 1.25f * payout, ServerWallet(last), 0.02f);
    }

    [Fact]
    public void Job14_SettingsMenuDrivesDebugTestersRatioAndQuit()
    {
        Open();
        var (_, player) = Seat();
        var menu = Find<SettingsMenu>();
        // Escape opens the settings panel, the arrows move between its entries and Return picks
        // the selected one; here Return turns debug mode on, and a second Return turns it off.
        Key("Escape");
        Assert.True(Scenes.Get<GameObject>(menu, "_settingsPanel").activeSelf);

        Key("DownArrow");
        Key("Return");
        Assert.True(GameManager.DebugMode);
        Engine.Invoke(() => ErrorManager.instance.DisplayError("test"));
        Assert.True(Shows("Error: test"));
        Key("Return");
        Assert.False(GameManager.DebugMode);

        Key("DownArrow");
        Key("Return");
        Assert.False(player.PlayerUI.PlayerCardAspectRatioFitter.enabled);

        // This sequence ends with "2" on screen and the PlayTestManager enabled; after Escape, two
        // simulated mice with device handles 1 and 2 take seats.
        Key("UpArrow");
        Key("UpArrow");
        Key("Return");
        Key("Return");
        Key("DownArrow");
        Key("Return");
        Assert.True(Shows("2") && Find<PlayTestManager>().enabled);
        Key("Escape");
        // The simulated mice take seats as real ones do.
        Wait(() => Players.Count(p => p.HDevice == 1 || p.HDevice == 2) == 2, 30, "the play testers");

        Key("Escape");
        Assert.False(Scenes.Get<GameObject>(menu, "_settingsPanel").activeSelf);
        // The error prompt has faded out fully when it hides.
        var prompt = Scenes.Get<Image>(ErrorManager.instance, "_background").gameObject;
        Wait(() => !prompt.activeSelf, 10, "the prompt to hide");
        Assert.Equal(0, Scenes.Get<TMP_Text>(ErrorManager.instance, "_text").alpha, 0.01f);
        // The panel is opened again and three downs move the selection to quit.
        Key("Escape");
        Key("DownArrow");
        Key("DownArrow");
        Key("DownArrow");
        // Key would then run two more frames through Engine.Invoke, but this press stops the loop,
        // so only the command is sent and the test spins on Engine.IsRunning.
        Command("key Return");
        Assert.True(SpinWait.SpinUntil(() => !Engine.IsRunning, 5000));
    }

    [Fact]
    public void Job15_EventLogsAreWrittenRolledAndDeleted()
    {
        string old = null, recent = null;
        // Prepare plants two logs, created 5 and 2 days ago, and lists them in PlayerPrefs under
        // the first _logFileKeys key before the scene starts.
        Open(register: false, prepare: data =>
        {
            string logs = Path.Combine(data, "EventLogs");
            Directory.CreateDirectory(logs);
            old = Path.Combine(logs, "GeneralOld.csv");
            recent = Path.Combine(logs, "GeneralRecent.csv");
            File.WriteAllText(old, "Event, Details, Time(s)\n");
            File.WriteAllText(recent, "Event, Details, Time(s)\n");
            File.SetCreationTime(old, DateTime.Now.AddDays(-5));
            File.SetCreationTime(recent, DateTime.Now.AddDays(-2));
            var keys = (string[])typeof(DataLogger).GetProperty("_logFileKeys", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Engine.Invoke(() => PlayerPrefs.SetString(keys[0], Wrapper<string>.WrapAndSerializeRawList(new() { old, recent })));
        });

        // Past the delete age the file goes; past the expiry a new one is started.
        Assert.False(File.Exists(old));
        Assert.True(File.Exists(recent));
        // The new General log is whichever General file is not the planted recent one.
        string general = Directory.GetFiles(Path.Combine(DataPath, "EventLogs"), "General*.csv").Single(f => f != recent);
        string network = Directory.GetFiles(Path.Combine(DataPath, "EventLogs"), "Network*.csv").Single();

        WaitState(GameState.EndedSession, 30);
        Wait(() => File.ReadAllText(general).Contains("Start") && File.ReadAllText(network).Contains("Auth"), 5, "the round's logs");

        // A click from a mouse that was never seated; after quit its "Left Click" line must be in
        // the general log by the time the loop stops.
        Click(NewMouse());
        Command("quit");
        Assert.True(SpinWait.SpinUntil(() => !Engine.IsRunning, 5000));
        Assert.Contains("Left Click", File.ReadAllText(general));
    }
}
