/*
 * Drives the game from standard input. Main prepares the host with a save folder, registers the
 * scenes, loads the first scene and runs one frame. It then reads one command per line until input
 * ends. Each line loses everything after '#', is echoed with a "> " prefix, and is split on spaces
 * for Run, which hands it to Host or to the simulated peer. Parse, argument and socket errors are
 * printed and the loop goes on; any other exception ends the program.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays the game from typed commands, one a line: wait SECONDS, tap X Y, tapstick I, click NAME [N],
/// key KEYCODE, show, peer join NAME, peer score N, peer over N. First argument: the first scene;
/// second: the save folder.
/// </summary>
public static class Program
{
    static PeerClient peer;

    public static void Main(string[] args)
    {
        string save = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "save");
        Host.Reset(save);
        // Scenes.Register is what gives the scene builders to Host.Scene, so it comes before the
        // first Host.Load.
        Scenes.Register();
        Host.Load(args.Length > 0 ? args[0] : "LoadScene");
        Host.Frame();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Example: "tap 10 20  # corner" becomes "tap 10 20"; a line that holds only a comment
            // ends up empty and is skipped.
            line = line.Split('#')[0].Trim();
            if (line.Length == 0)
                continue;
            Console.WriteLine("> " + line);
            try
            {
                // Empty entries are dropped, so runs of spaces between words don't shift the
                // argument positions, and a missing argument surfaces as IndexOutOfRangeException.
                Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is SocketException)
            {
                Console.WriteLine("cannot do that: " + e.Message);
            }
        }
        Host.Quit();
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same way whatever the machine's locale is.
    /// </summary>
    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static void Run(string[] words)
    {
        switch (words[0])
        {
            case "wait":
                Host.Run(Number(words[1]));
                break;
            case "tap":
                Host.Tap(new Vector3(Number(words[1]), Number(words[2])));
                break;
            case "tapstick":
                Host.Tap(StickOnScreen(int.Parse(words[1])));
                break;
            case "click":
                // The optional third word picks among several buttons of the same name and
                // defaults to 0; a false result is reported, not thrown.
                if (!Host.Click(words[1], words.Length > 2 ? int.Parse(words[2]) : 0))
                    Console.WriteLine("no enabled button " + words[1]);
                break;
            case "key":
                Host.Key(Enum.Parse<KeyCode>(words[1]));
                break;
            case "show":
                Console.Write(Show());
                break;
            case "peer":
                Peer(words);
                break;
            default:
                Console.WriteLine("unknown command " + words[0]);
                break;
        }
    }

    // Where the camera shows creature i of the field.
    public static Vector3 StickOnScreen(int i) =>
        Camera.main.WorldToScreenPoint(PlayerController.instance.stickList[i].transform.position);

    public static string Show()
    {
        var screen = new List<string> { "scene " + SceneManager.GetActiveScene().name };
        foreach (var text in Host.All<Text>().Where(t => t.enabled))
            screen.Add("text " + Host.PathOf(text) + ": " + text.text.Replace("\n", " | "));
        foreach (var button in Host.All<Button>())
            screen.Add("button " + Host.PathOf(button) + (button.enabled ? "" : " (disabled)"));
        foreach (var animator in Host.All<Animator>())
            screen.Add("animator " + Host.PathOf(animator) + ": controller " + animator.runtimeAnimatorController?.name + ", state " + animator.state);
        // Unity's object truth test: the creature count is left out when there is no live
        // PlayerController.
        if (PlayerController.instance)
            screen.Add("creatures " + PlayerController.instance.stickList.Count);
        return string.Join("\n", screen) + "\n";
    }

    // Another phone in the online room: it sends, the room gets a few frames, what came back is printed.
    static void Peer(string[] words)
    {
        // Created by the first peer command and reused afterwards, so it keeps the room port that
        // was bound at that moment.
        peer ??= new PeerClient("127.0.0.1", LuckyP2PNet.instance.listenPortBound);
        if (words[1] == "join")
            peer.Join(words.Length > 2 ? words[2] : null);
        else if (words[1] == "score")
            peer.Score(int.Parse(words[2]));
        else if (words[1] == "over")
            peer.Over(int.Parse(words[2]));
        // A fifth of a second of game time lets the room's coroutine take in the datagram and
        // answer before replies are read; an unknown sub-command still waits and reads.
        Host.Run(0.2f);
        foreach (var message in peer.Read())
            Console.WriteLine("room says: " + message);
    }
}
