// The start: does Unity's part and no more. The package is the folder package/ beside this program;
// the SD card is the folder given as the first argument. Input comes from stdin, one command a line.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Player
{
    // Sets the device's paths and adds GameLoader to a new GameObject, as the start scene does.
    public static GameObject Start(string sdCardPath, string packagePath = null)
    {
        Application.dataPath = Path.GetFullPath(packagePath ?? Path.Combine(AppContext.BaseDirectory, "package"));
        Application.persistentDataPath = Path.GetFullPath(sdCardPath);
        Directory.CreateDirectory(Application.persistentDataPath);
        var go = new GameObject("GameLoader");
        go.AddComponent<GameLoader>();
        return go;
    }

    static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "sdcard");
        new Thread(ReadInput) { IsBackground = true }.Start();
        StandIn.Run(30);
    }

    // click PATH, gui LABEL, keys A D G (keys alone lets go).
    static void ReadInput()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Trim().Split(new[] { ' ' }, 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            if (words[0] == "click")
                StandIn.Post(() => StandIn.Click(rest));
            else if (words[0] == "gui")
                StandIn.Post(() => StandIn.PressGui(rest));
            else if (words[0] == "keys")
            {
                var keys = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray();
                StandIn.Post(() => StandIn.HoldKeys(keys));
            }
        }
    }
}
