/*
 * Builds each scene of the build in code. Configure rewrites three static address fields of
 * GameManager and registers one builder delegate per scene index (0, 1 and 2); nothing is built
 * until Engine calls a delegate. BuildGameScene adds the managers, then hands one canvas object to
 * a builder per screen area. Each builder adds components under that canvas, fills their private
 * serialized fields by name through Set, reads back objects held in their fields through Get, and
 * deactivates what must start hidden. The reflection helpers at the end look a field up on the
 * runtime type or any base type, and throw when a name is wrong.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Coffee.UIExtensions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;

/// <summary>
/// The engine host's part: the two scenes of the build, laid out in code as the editor would hold
/// them. Scene 0 shows the load bar and loads scene 1, the game. Scene 2 is the game with the
/// lightning free-bet presentation (FreeBetManager) in place of the jet.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Points GameManager's staging service addresses at the given backend; the code's own hosts
    /// are never called.
    /// </summary>
    public static void Configure(string server)
    {
        server = server.TrimEnd('/');
        SetStatic(typeof(GameManager), "_stagingWebsocket", server);
        SetStatic(typeof(GameManager), "_stagingApi", server + "/v1/");
        SetStatic(typeof(GameManager), "_stagingCashierApi", server + "/cashier/v1/");
        Engine.RegisterScene(0, BuildLoadScene);
        // Scenes 1 and 2 share BuildGameScene and differ only in the flag passed down to
        // BuildFreeBet.
        Engine.RegisterScene(1, () => BuildGameScene(false));
        Engine.RegisterScene(2, () => BuildGameScene(true));
    }

    public static void BuildLoadScene()
    {
        new GameObject("LoadScene").AddComponent<LoadScene>();
    }

    public static void BuildGameScene(bool lighteningFreeBet)
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        var canvas = new GameObject("Canvas");

        var managers = new GameObject("GameManager");
        managers.AddComponent<GameManager>();
        managers.AddComponent<DataLogger>();
        new GameObject("SocketManager").AddComponent<SocketManager>();
        var error = new GameObject("ErrorManager").AddComponent<ErrorManager>();
        Set(error, "_warningColor", new Color(1, 0.6f, 0));
        Set(error, "_errorColor", new Color(1, 0, 0));
        // _background and _text are read from fields that ErrorManager already holds, so a null
        // field would throw here. The text is moved under the background, so deactivating the
        // background hides the text with it.
        var background = Get<Image>(error, "_background").gameObject;
        In(background, Get<TMP_Text>(error, "_text"));
        background.SetActive(false);

        var audio = new GameObject("AudioManager").AddComponent<AudioManager>();
        // Enum.GetNames lists the 17 SoundClips names in value order, so clip i carries the name
        // of SoundClips value i. Both arrays are built from this one list, so they always have the
        // same length, and every volume is 1.
        var clips = Enum.GetNames(typeof(SoundClips));
        Set(audio, "_audioLibrary", clips.Select(n => new AudioClip { name = n }).ToArray());
        Set(audio, "_audioVolumes", clips.Select(_ => 1f).ToArray());

        BuildAuth(canvas);
        BuildRound(canvas);
        BuildPlayers(canvas);
        BuildLists(canvas);
        BuildFreeBet(canvas, lighteningFreeBet);
        BuildLastManStanding(canvas);
        BuildSettings(canvas);

        var status = Child(canvas, "ConnectionStatus").AddComponent<ConnectionStatusController>();
        Set(status, "_connectedStatement", "CONNECTED");
        Set(status, "_disconnectedStatement", "DISCONNECTED");
        Set(status, "_connectedColor", new Color(0, 1, 0));
        Set(status, "_disconnectedColor", new Color(1, 0, 0));
        // The curve overshoots to 1.1 at time 0.7, then settles back to 1 at time 1.
        Set(status, "_maintAnimCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.7f, 1.1f), new Keyframe(1, 1)));
        Get<GameObject>(status, "_connectionPanel").SetActive(false);
        Get<RectTransform>(status, "_maintenanceScreen").gameObject.SetActive(false);
        // The label is added after the maintenance screen has been deactivated, so it starts
        // hidden along with that screen.
        Text(Get<RectTransform>(status, "_maintenanceScreen").gameObject, "Label", "UNDER MAINTENANCE");

        // The cutscene whose TimeControlTrack keeps it in step with the countdown.
        var director = new GameObject("Timeline").AddComponent<PlayableDirector>();
        var timeline = new TimelineAsset { name = "Cutscene", duration = 3.5167 };
        var clip = new TimeControlAsset { name = "TimeControl" };
        // SkipToTime is set on the template before the clip is created. TimeControlAsset passes
        // this template to ScriptPlayable.Create, so each playable made for the clip starts with
        // the value 1.
        clip.template.SkipToTime = 1f;
        // The single clip covers the whole timeline, from 0 to 3.5167.
        timeline.CreateTrack<TimeControlTrack>().CreateClip(clip, 0, timeline.duration);
        director.playableAsset = timeline;
        director.Play();
    }

    static void BuildAuth(GameObject canvas)
    {
        var manager = Child(canvas, "Auth").AddComponent<AuthManager>();
        var authUI = Get<GameObject>(manager, "_authUI");
        var loadingUI = Get<GameObject>(manager, "_loadingUI");
        // authUI and loadingUI both go under _authPanel, so hiding the panel hides both. Only
        // authUI starts inactive, which leaves the loading view showing.
        In(Get<GameObject>(manager, "_authPanel"), authUI.transform, loadingUI.transform);
        In(authUI, Get<TMP_Text>(manager, "_deviceIdText"), Get<TMP_Text>(manager, "_authTokenText"));
        In(loadingUI, Get<TMP_Text>(manager, "_loadingText"));
        Text(authUI, "Title", "REGISTER THIS TERMINAL");
        authUI.SetActive(false);
    }

    static void BuildRound(GameObject canvas)
    {
        var info = Child(canvas, "GameInfo").AddComponent<GameInfoManager>();
        Set(info, "_waitingText", "PLACE YOUR BETS");
        Set(info, "_runningText", "FLYING");
        Set(info, "_endedText", "FLEW AWAY");
        Set(info, "_minTextSize", 60f);
        Set(info, "_maxTextSize", 140f);
        // The size pairs tie value 1 to text size 60 and value 10 to text size 140.
        Set(info, "_valueAtMinTextSize", 1f);
        Set(info, "_valueAtMaxTextSize", 10f);
        Set(info, "_startFade", 5f);
        Set(info, "_endFade", 1f);
        Set(info, "_startColor", Color.white);
        Set(info, "_endColor", new Color(1, 0.2f, 0.2f));
        Get<TMP_Text>(info, "_countDownLabel").text = "NEXT ROUND IN";

        var history = Child(canvas, "History").AddComponent<HistoryManager>();
        var gain = Engine.Prefab("Gain");
        gain.AddComponent<GainsHistoryUI>();
        Set(history, "_gainsPrefab", gain);
        // The thresholds are listed in ascending Value order: 1, 2, 10, 100.
        Set(history, "_colorLibrary", new List<ColorUnit>
        {
            new() { Value = 1, Color = new Color(0.2f, 0.6f, 1) },
            new() { Value = 2, Color = new Color(0.6f, 0.2f, 1) },
            new() { Value = 10, Color = new Color(1, 0.2f, 0.6f) },
            new() { Value = 100, Color = new Color(1, 0.8f, 0) },
        });

        var planeParent = Child(canvas, "Flight");
        planeParent.transform.localPosition = new Vector3(-600, -300, 0);
        var plane = Child(planeParent, "Plane").AddComponent<PlaneController>();
        // The flight parent and the plane's _runwayPos are both (-600, -300, 0). The desired
        // position is (400, 300, 0), with offsets bounded by (-50, -50) and (50, 50).
        Set(plane, "_desiredPos", new Vector3(400, 300, 0));
        Set(plane, "_lerpSpeed", 1f);
        Set(plane, "_minOffset", new Vector2(-50, -50));
        Set(plane, "_maxOffset", new Vector2(50, 50));
        Set(plane, "_runwayPos", new Vector3(-600, -300, 0));
        Set(plane, "_runwayLerpSpeed", 2f);

        var trajectory = Child(canvas, "Trajectory");
        trajectory.AddComponent<SpriteRenderer>();
        var gains = trajectory.AddComponent<GainsTrajectory>();
        Set(gains, "_startPosition", new Vector3(-700, -350, 0));
        // The trajectory keeps a reference to the plane's Transform object, not a copied position,
        // so it always refers to the plane's current placement.
        Set(gains, "_endPositionTarget", plane.transform);
        Set(gains, "_startDir", new Vector3(1, 0, 0));
        Set(gains, "_endDir", new Vector3(1, 1, 0));

        // Both cords use the same values: final speed 1 and acceleration 2.
        var horizontal = Child(canvas, "HorizontalCord").AddComponent<HorizontalGraphCord>();
        Set(horizontal, "_finalSpeed", 1f);
        Set(horizontal, "_acc", 2f);
        var vertical = Child(canvas, "VerticalCord").AddComponent<VerticalGraphCord>();
        Set(vertical, "_finalSpeed", 1f);
        Set(vertical, "_acc", 2f);
    }

    static void BuildPlayers(GameObject canvas)
    {
        var robot = Engine.Prefab("Robot");
        robot.AddComponent<Animator>();
        robot.AddComponent<RobotController>();
        // The robot manager is built before the player manager because the player manager's
        // _chuteManager field must point at it.
        var robots = Child(canvas, "Robots").AddComponent<RobotManager>();
        Set(robots, "_robotPrefab", robot);

        var players = Child(canvas, "Players").AddComponent<PlayerManager>();
        players.GetComponent<RectTransform>().sizeDelta = new Vector2(1800, 200);
        Set(players, "_playerUIPrefab", PlayerCard());
        Set(players, "_chuteManager", robots);
    }

    /// <summary>
    /// The player card prefab: its texts sit in the boxes the card hides and shows.
    /// </summary>
    static GameObject PlayerCard()
    {
        var card = Engine.Prefab("PlayerCard");
        var cardUI = card.AddComponent<PlayerDetailsUI>();
        // The cast throws InvalidCastException unless the prefab's transform is a RectTransform.
        cardUI.Rect = (RectTransform)card.transform;
        // Each text is moved into the box that shows and hides it, so that box's SetActive governs
        // the text. The free-bet box starts inactive.
        In(Child(card, "PlayLevelBox"), cardUI.PlayLevel);
        var freeBetBox = Child(card, "FreeBetPlayLevelBox");
        In(freeBetBox, cardUI.FreeBetPlayLevelText);
        freeBetBox.SetActive(false);
        In(cardUI.BonusWallet.gameObject, cardUI.BonusBalance, cardUI.BonusOutlineImage, cardUI.BonusShadedImage);
        In(cardUI.FreeBetAmountRect.gameObject, cardUI.FreeBetAmountText);
        In(cardUI.LMSCanvasGroup.gameObject, cardUI.LMSAmount);
        In(cardUI.WarningPanel, cardUI.WarningText);
        // The status label's width follows the preferred width of its text.
        cardUI.StatusLabel.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        cardUI.CashInLabel = "CASH IN";
        cardUI.CashOutLabel = "CASH OUT";
        cardUI.CashinColor = new Color(0, 1, 0);
        cardUI.CashoutColor = new Color(1, 0.3f, 0);
        foreach (var hidden in new Component[] { cardUI.FreeBetAmountRect, cardUI.BonusWallet, cardUI.LMSCanvasGroup, cardUI.FreeBetGoldImage })
            hidden.gameObject.SetActive(false);
        // The locked view is deactivated before its label is added, so the label starts hidden
        // with it.
        cardUI.PlayLevelLockedUI.SetActive(false);
        Text(cardUI.PlayLevelLockedUI, "Label", "LOCKED");
        Text(cardUI.BonusWallet.gameObject, "Label", "BONUS");
        // There are six states. Only WAITING shows the click prompt, only IDLE leaves the amount
        // text off, and all share SwitchDuration 0.3.
        Set(cardUI, "_statusStateConfigs", new[]
        {
            new StatusStateConfig { Text = "WAITING", Color = new Color(0.3f, 0.3f, 0.3f), ShowClickPrompt = true, ShowAmountText = true, SwitchDuration = 0.3f },
            new StatusStateConfig { Text = "READY", Color = new Color(0, 0.6f, 1), ShowAmountText = true, SwitchDuration = 0.3f },
            new StatusStateConfig { Text = "PLAYING", Color = new Color(1, 0.8f, 0), ShowAmountText = true, SwitchDuration = 0.3f },
            new StatusStateConfig { Text = "WIN", Color = new Color(0, 1, 0), ShowAmountText = true, SwitchDuration = 0.3f },
            new StatusStateConfig { Text = "LOSE", Color = new Color(1, 0, 0), ShowAmountText = true, SwitchDuration = 0.3f },
            new StatusStateConfig { Text = "IDLE", Color = new Color(0.2f, 0.2f, 0.2f), SwitchDuration = 0.3f },
        });

        // The jackpot win effect: its animator clip times the particles and the sound.
        var jackpot = Child(card, "JackpotEffect");
        var animator = jackpot.AddComponent<Animator>();
        // Both named events sit at 0.3 in the "winJackpot" clip, so the particles and the audio
        // are triggered at the same point.
        animator.AddClip("winJackpot", (0.3f, "TriggerParticle"), (0.3f, "PlayAudio"));
        var controller = jackpot.AddComponent<PlayerJackpotController>();
        Set(controller, "_jackpotAnimator", animator);
        // These are the same bronze, silver and gold colours, in the same order, as
        // JackpotManager's _colors in BuildLists.
        Set(controller, "_bronze", new Color(0.8f, 0.5f, 0.2f));
        Set(controller, "_silver", new Color(0.75f, 0.75f, 0.75f));
        Set(controller, "_gold", new Color(1, 0.84f, 0));
        Set(controller, "_bronzeText", "BRONZE JACKPOT");
        Set(controller, "_silverText", "SILVER JACKPOT");
        Set(controller, "_goldText", "GOLD JACKPOT");
        Set(cardUI, "_jackpotController", controller);
        return card;
    }

    static void BuildLists(GameObject canvas)
    {
        var jackpots = Child(canvas, "Jackpots").AddComponent<JackpotManager>();
        var tier = Engine.Prefab("Jackpot");
        tier.AddComponent<JackpotUI>();
        Set(jackpots, "_jackpotPrefab", tier);
        Set(jackpots, "_colors", new[] { new Color(0.8f, 0.5f, 0.2f), new Color(0.75f, 0.75f, 0.75f), new Color(1, 0.84f, 0) });

        var users = Child(canvas, "Bettors").AddComponent<UserDetailsManager>();
        var row = Engine.Prefab("Bettor");
        var rowUI = row.AddComponent<UserDetailsUI>();
        // odds is moved into OddsBox first, so the later odds.transform.parent call reaches
        // OddsBox and hides that whole box. Swapping the two steps would hide whatever held odds
        // before.
        In(Child(row, "OddsBox"), rowUI.odds);
        rowUI.Outline.gameObject.SetActive(false);
        rowUI.wins.gameObject.SetActive(false);
        rowUI.odds.transform.parent.gameObject.SetActive(false);
        Set(users, "_userDetailsPrefab", row);
        Set(users, "_userImages", new List<Sprite> { new() { name = "Avatar1" }, new() { name = "Avatar2" } });
    }

    static void BuildFreeBet(GameObject canvas, bool lighteningFreeBet)
    {
        var jet = Child(canvas, "JetFreeBet");
        var manager = jet.AddComponent<JetFreeBetManager>();
        var stream = Get<RectTransform>(manager, "_jetStream");
        var letters = Child(stream.gameObject, "Letters").AddComponent<LetterSway>();
        var word = "FREEBET";
        // One text is made per letter of "FREEBET". Letter i sits at x = -600 + 200·i, so the
        // seven letters run from -600 (i = 0) to 600 (i = 6) at y 300, each with Width 80.
        Set(letters, "_letters", word.Select((c, i) =>
        {
            var letter = Text(letters.gameObject, "Letter" + i, c.ToString()).rectTransform;
            letter.anchoredPosition = new Vector2(-600 + i * 200, 300);
            return new SwayElement { Element = letter, Width = 80 };
        }).ToArray());
        // word.Length - 1 gives six connectors, one fewer than the seven letters.
        Set(letters, "_connectors", Enumerable.Range(0, word.Length - 1).Select(i => (RectTransform)Child(letters.gameObject, "Connector" + i).transform).ToArray());
        Set(letters, "_offset", new Vector2(0.3f, 0));
        Set(letters, "_displacement", 40f);
        Set(letters, "_speed", 1f);
        Set(letters, "_tearAwaySpeed", 200f);
        Set(manager, "_letterSway", letters);
        Set(manager, "_xIni", -1200f);
        Set(manager, "_xTarget", 0f);
        Set(manager, "_animSpeed", 3f);
        Set(manager, "_firstStageDur", 2f);
        // The stream starts at x -1200, the same value as _xIni; _xTarget is 0.
        stream.anchoredPosition = new Vector2(-1200, 0);
        stream.gameObject.SetActive(false);
        // The particle system is added to the particles list that UIParticle already holds, so a
        // null _explosion or list would throw.
        Get<UIParticle>(manager, "_explosion").particles.Add(Child(jet, "Explosion").AddComponent<ParticleSystem>());
        // Scene 1 stops here, with the jet manager left enabled.
        if (!lighteningFreeBet) return;

        // The jet stays findable for AuthManager's free-bet check, but no longer plays.
        manager.enabled = false;
        var lightening = Child(canvas, "LighteningFreeBet");
        var animator = lightening.AddComponent<Animator>();
        // This animator's clip named "trigger" calls HideLighteningSprite at 0.5, then
        // AnimatePlayerLightening at 0.8.
        animator.AddClip("trigger", (0.5f, "HideLighteningSprite"), (0.8f, "AnimatePlayerLightening"));
        var freeBet = lightening.AddComponent<FreeBetManager>();
        Set(freeBet, "_animator", animator);
        // FieldInfo.SetValue throws ArgumentException if the field's type cannot hold the object's
        // Transform.
        Set(freeBet, "_rectTransform", lightening.transform);
        Get<GameObject>(freeBet, "_freeBetAnim").SetActive(false);
        Get<GameObject>(freeBet, "_freeBetLighteningSprite").SetActive(false);
        Get<RectTransform>(freeBet, "_playerLighteningSprite").gameObject.SetActive(false);
    }

    static void BuildLastManStanding(GameObject canvas)
    {
        var lms = Child(canvas, "LastManStanding");
        var animator = lms.AddComponent<Animator>();
        // The three events fire in this order: FillWater at 0.1, TransferWater at 0.6 and
        // FinishLastManStanding at 3.
        animator.AddClip("trigger", (0.1f, "FillWater"), (0.6f, "TransferWater"), (3f, "FinishLastManStanding"));
        var manager = lms.AddComponent<LastManStandingManager>();
        Set(manager, "_animator", animator);
        Set(manager, "_rectTransform", lms.transform);
        Set(manager, "_strawPosOffset", 50f);
        Get<GameObject>(manager, "_lMSContainer").SetActive(false);
        Get<GameObject>(manager, "_lMSAnimParentObj").SetActive(false);
        Get<RectTransform>(manager, "_straw").gameObject.SetActive(false);
    }

    /// <summary>
    /// The settings menu: a main page (play testers, debug mode, player-card ratio, quit) and the
    /// play testers page it opens.
    /// </summary>
    static void BuildSettings(GameObject canvas)
    {
        // The tester manager is created outside the canvas and starts disabled. Its count of 1
        // matches the "1" that the Count label starts with.
        var playTests = new GameObject("PlayTests").AddComponent<PlayTestManager>();
        playTests.NoOfTesters = 1;
        playTests.enabled = false;

        var menu = Child(canvas, "Settings").AddComponent<SettingsMenu>();
        var panel = Get<GameObject>(menu, "_settingsPanel");
        panel.SetActive(false);
        Set(menu, "_settingsInfo", Child(menu.gameObject, "Info").AddComponent<ColorTinter>());
        Set(menu, "_scrollList", Child(panel, "Pages").AddComponent<ScrollList>());
        Set(menu, "_blinkerColor", new Color(1, 1, 0));

        // The testers page starts inactive. Because _menuContent lists only the main page, this
        // page is reached only through the PLAY TESTERS button's OpenContent call.
        var testersPage = Page(panel, "PlayTesters");
        testersPage.gameObject.SetActive(false);
        var testerSettings = testersPage.gameObject.AddComponent<PlayTesterSettings>();
        Set(testerSettings, "_playTesterMan", playTests);
        var testersTick = Child(testersPage.gameObject, "EnabledTick");
        // The tick starts hidden, matching play testers switched off.
        testersTick.SetActive(false);
        Button(testersPage, "PLAY TESTERS ON", () => testerSettings.Toggle(testersTick));
        var count = Text(testersPage.gameObject, "Count", "1");
        Button(testersPage, "NUMBER OF TESTERS", () => testerSettings.SetPlayerNo(count));

        var main = Page(panel, "Main");
        var ratio = main.gameObject.AddComponent<ResolutionSettings>();
        // The debug tick is an Image that starts disabled. The ratio tick stays active because
        // ResolutionSettings starts with a constant ratio and its Toggle sets the tick to that
        // flag.
        var debugTick = Child(main.gameObject, "DebugTick").AddComponent<Image>();
        debugTick.enabled = false;
        var ratioTick = Child(main.gameObject, "RatioTick");
        Button(main, "PLAY TESTERS", () => menu.OpenContent(testersPage));
        Button(main, "DEBUG MODE", () => GameManager.instance.ToggleDebugMode(debugTick));
        Button(main, "CONSTANT CARD RATIO", () => ratio.Toggle(ratioTick));
        Button(main, "QUIT", menu.QuitGame);
        Set(menu, "_menuContent", new List<Content> { main });
    }

    static Content Page(GameObject panel, string name)
    {
        // Each page gets its own ScrollList child named "Buttons", and Button parents a page's
        // buttons under its ScrollList.
        var page = Child(panel, name).AddComponent<Content>();
        Set(page, "_scrollList", Child(page.gameObject, "Buttons").AddComponent<ScrollList>());
        return page;
    }

    static void Button(Content page, string label, UnityAction onClick)
    {
        // Buttons are appended to page.Buttons in the order of the Button calls.
        var button = Child(page.ScrollList.gameObject, label).AddComponent<ContentButtons>();
        Text(button.gameObject, "Label", label);
        // Get returns the UnityEvent the button already holds. AddListener appends to it, so
        // calling this twice for one button would add two listeners.
        Get<UnityEvent>(button, "_onClick").AddListener(onClick);
        page.Buttons.Add(button);
    }

    #region Scene editing
    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>Moves the parts into the box that shows and hides them.</summary>
    static void In(GameObject box, params Component[] parts)
    {
        // Each part's Transform is reparented. The parts may themselves be Transforms, as
        // BuildAuth passes.
        foreach (var part in parts) part.transform.SetParent(box.transform);
    }

    static TMP_Text Text(GameObject parent, string name, string text)
    {
        var label = Child(parent, name).AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    static FieldInfo Field(Type type, string name)
    {
        // With DeclaredOnly, each GetField call searches one type only, so the loop climbs
        // BaseType up to object. This finds private fields declared on a base class, which a
        // single GetField on the derived type does not return. The most derived match wins.
        for (var t = type; t != null; t = t.BaseType)
        {
            var field = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (field != null) return field;
        }
        // A renamed or misspelt field throws here, naming the type and the field, instead of
        // silently leaving a default value.
        throw new MissingFieldException(type.Name, name);
    }

    /// <summary>Sets a serialized field, as the inspector does.</summary>
    public static void Set(object target, string field, object value) => Field(target.GetType(), field).SetValue(target, value);
    /// <summary>
    /// The cast unboxes value types, so for a struct field T must be exactly the field's type.
    /// </summary>
    public static T Get<T>(object target, string field) => (T)Field(target.GetType(), field).GetValue(target);
    /// <summary>
    /// A null target works here because the field is static; Field's lookup includes
    /// BindingFlags.Static.
    /// </summary>
    static void SetStatic(Type type, string field, object value) => Field(type, field).SetValue(null, value);
    #endregion
}
