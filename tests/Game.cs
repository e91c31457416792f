using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the start's scenes in the engine stand-in's frame loop against the backend stand-in,
/// started once for the run with short rounds. Each Open is a fresh terminal: a new device id and
/// data folder; mice get new numbers in every test.
/// </summary>
static class Game
{
    public static readonly int Port = FreePort();
    public static readonly string Server = "http://127.0.0.1:" + Port;
    static readonly HttpClient Http = new();
    static readonly Process Backend;
    static int _lastMouse;

    public static string DataPath { get; private set; }
    public static int Token { get; private set; }

    static Game()
    {
        Backend = StartBackend(Port);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Backend.Kill();
        Scenes.Configure(Server);
    }

    public static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static Process StartBackend(int port)
    {
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "stubs/server/server.js"))) root = Path.GetDirectoryName(root);
        var backend = Process.Start(new ProcessStartInfo("node", $"stubs/server/server.js --port {port} --countdown 5 --growth 1 --pause 1")
        {
            WorkingDirectory = root,
            RedirectStandardOutput = true,
        });
        backend.StandardOutput.ReadLine();
        return backend;
    }

    /// <summary>Loads the scene as a new terminal; registered, it waits for the players.</summary>
    public static void Open(int scene = 1, bool register = true, Action<string> prepare = null)
    {
        Engine.Start();
        DataPath = Path.Combine(Path.GetTempPath(), "crash-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Engine.Invoke(() =>
        {
            Engine.DataPath = DataPath;
            Engine.DeviceId = Guid.NewGuid().ToString("N");
        });
        prepare?.Invoke(DataPath);
        Load(scene);
        Wait(() => Auth<TMP_Text>("_authTokenText").text != "" || AuthManager.AuthCompleted, 10);
        Token = AuthManager.Data.token;
        if (register) Register();
    }

    /// <summary>The operator registers the terminal once it has joined its room; it waits for the players.</summary>
    public static void Register()
    {
        Wait(() => Shows("CONNECTED"), 10, "the connection");
        Thread.Sleep(300);
        Operator("register", new { token = Token });
        Wait(() => AuthManager.AuthCompleted, 10, "the players");
    }

    /// <summary>Loads a scene again for the same terminal.</summary>
    public static void Load(int scene)
    {
        Engine.Invoke(() =>
        {
            SocketManager.instance?.socket?.DisconnectAsync();
            AuthManager.AuthCompleted = false;
        });
        var loading = Engine.Invoke(() => UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(scene));
        Wait(() => loading.isDone);
    }

    public static T Auth<T>(string field) => Scenes.Get<T>(UnityEngine.Object.FindFirstObjectByType<AuthManager>(), field);

    public static void SetStatic(Type type, string field, object value) =>
        type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);

    public static void Wait(Func<bool> condition, double seconds = 20, string what = null) =>
        Assert.True(Engine.WaitUntil(condition, seconds), "timed out waiting for " + (what ?? "the condition"));

    public static void WaitState(GameState state, double seconds = 30) =>
        Wait(() => GameManager.instance.State == state, seconds, state.ToString());

    /// <summary>Waits for a countdown with more than the given seconds left.</summary>
    public static void WaitBetting(float secondsLeft = 3f) =>
        Wait(() => GameManager.instance.Crash is { canPlaceBet: true } crash && crash.timerCountdown > secondsLeft
            && GameManager.instance.State == GameState.WaitingForSession, 30, "a countdown");

    public static JsonElement Operator(string path, object body)
    {
        var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        var response = Http.PostAsync(Server + "/operator/" + path, content).Result;
        Assert.True(response.IsSuccessStatusCode, "operator " + path);
        return JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement;
    }

    /// <summary>A line of the start's stdin, run on the main thread.</summary>
    public static void Command(string line) => Engine.Invoke(() => Program.Execute(line, TextWriter.Null));

    /// <summary>A key press, and the frame that reads it.</summary>
    public static void Key(string key)
    {
        Command("key " + key);
        Engine.Invoke(() => 0);
        Engine.Invoke(() => 0);
    }

    public static int NewMouse() => ++_lastMouse;

    /// <summary>Seats a player with a new mouse's left click.</summary>
    public static (int mouse, Player player) Seat()
    {
        int mouse = NewMouse();
        Command($"mouse {mouse} left");
        Player player = null;
        Wait(() => (player = Players.FirstOrDefault(p => p.HDevice == Program.MouseHandleBase + mouse)) != null, 10, "a seat");
        return (mouse, player);
    }

    public static System.Collections.Generic.List<Player> Players => GameManager.instance.PlayerManager.Players;

    public static bool Shows(string text) => Engine.Invoke(Engine.Dump).Any(line => line.EndsWith(": " + text));
}
