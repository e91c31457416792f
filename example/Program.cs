using System;
using System.IO;
using System.Linq;
using RawInput_dll;
using UnityEngine;

/// <summary>
/// Starts the game as the engine would: registers the scenes, loads the scene given (default 0)
/// and runs the frame loop, while stdin feeds the mice and keys, one command a line:
///   mouse N left|right|right-up|middle|wheel D, unplug N, key Escape|UpArrow|DownArrow|Return,
///   dump, quit
/// </summary>
public static class Program
{
    /// <summary>Mouse N is the device handle MouseHandleBase + N.</summary>
    public const int MouseHandleBase = 0x10000;

    public static void Main(string[] args)
    {
        Scenes.Configure(args.Length > 0 ? args[0] : "http://127.0.0.1:3000");
        Console.WriteLine("data folder: " + Application.dataPath);
        Engine.Post(() => UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(args.Length > 1 ? int.Parse(args[1]) : 0));
        var reader = new System.Threading.Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string command = line;
                Engine.Post(() => Execute(command, Console.Out));
            }
        }) { IsBackground = true };
        reader.Start();
        Engine.Run();
    }

    /// <summary>Runs one command on the main thread.</summary>
    public static void Execute(string line, TextWriter output)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        switch (words[0])
        {
            case "mouse" when words.Length >= 3:
                nint device = MouseHandleBase + int.Parse(words[1]);
                switch (words[2])
                {
                    case "left": RawInputHelperFunctions.Send(device, NativeConstants.RI_MOUSE_LEFT_BUTTON_DOWN); break;
                    case "right": RawInputHelperFunctions.Send(device, NativeConstants.RI_MOUSE_RIGHT_BUTTON_DOWN); break;
                    case "right-up": RawInputHelperFunctions.Send(device, NativeConstants.RI_MOUSE_RIGHT_BUTTON_UP); break;
                    case "middle": RawInputHelperFunctions.Send(device, NativeConstants.RI_MOUSE_MIDDLE_BUTTON_DOWN); break;
                    case "wheel": RawInputHelperFunctions.Send(device, NativeConstants.RI_MOUSE_WHEEL, words.Length > 3 ? short.Parse(words[3]) : (short)120); break;
                    default: output.WriteLine("unknown button: " + words[2]); break;
                }
                break;
            case "unplug" when words.Length >= 2:
                RawInputHelperFunctions.Unplug(MouseHandleBase + int.Parse(words[1]));
                break;
            case "key" when words.Length >= 2 && Enum.TryParse(words[1], out KeyCode key):
                Engine.PressKey(key);
                break;
            case "dump":
                foreach (string text in Engine.Dump()) output.WriteLine(text);
                output.WriteLine("--");
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                output.WriteLine("unknown command: " + line);
                break;
        }
    }
}
