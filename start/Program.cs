// The start: builds the game's scene and runs the engine stand-in's player loop, taking typed
// commands from standard input between frames, as a player's taps would drive the phone.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Run prints this for any unknown command word. The doubled quotes read as single quote marks
    /// in this verbatim string.
    /// </summary>
    const string Help = @"commands:
  show                      the screen as text
  click <object>            tap an object by name or path (a button, a toggle, a tile...)
  click ""<text>""          tap what shows that text
  click ""<text>"" <object>  tap the object in the card or panel that shows the text
  call <object> <method> [args]   call a public method of a component of the object
  type <object> <text>      type text into an input field
  key <back|escape|space>   press a key (back is the phone's back button)
  tap <x> <y> | swipe <x1> <y1> <x2> <y2> [frames]   touch the screen
  swipe <object> <dx> <dy>  drag an object (the board, a tile) by so far
  link <url>                open a link (a challenge link) in the game, as the phone does
  gui <label>               press a debug-menu button
  wait <seconds>            let the game run
  quit";

    public static int Main()
    {
        // Pacing stays on unless GAME_FAST is exactly "1". With it off, the loop below waits
        // without limit for each next command.
        Player.PaceToRealTime = Environment.GetEnvironmentVariable("GAME_FAST") != "1";
        var lines = new BlockingCollection<string>();
        // Input is read on its own thread so a paced game keeps running frames while no line has
        // arrived. IsBackground lets the process end while ReadLine is still blocked.
        // CompleteAdding marks the end of input for the loop.
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        GameScene.Build();
        float waitUntil = 0f;
        while (!Player.QuitRequested)
        {
            // Without the clock, time moves only while the game runs a command or a wait.
            string line = null;
            // A command is taken only after any earlier wait has run out on the game clock. In
            // fast mode, TryTake with -1 blocks until a line arrives, or returns false once input
            // has ended and the queue is empty; that leads to the quit branch.
            if (Time.time >= waitUntil && (Player.PaceToRealTime ? lines.TryTake(out line) : lines.TryTake(out line, -1)))
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped without an echo, so a command
                // script can carry remarks.
                if (line.Length > 0 && !line.StartsWith("#"))
                {
                    Console.WriteLine("> " + line);
                    try
                    {
                        // A failing command only prints its message after "!". waitUntil then
                        // keeps its old value and the loop goes on.
                        waitUntil = Time.time + Run(line);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("! " + e.Message);
                    }
                }
            }
            else if (Time.time >= waitUntil && lines.IsCompleted)
            {
                // Input is used up and no wait is pending, so the game ends as a phone would end
                // it.
                Quit();
            }
            // One frame runs on every pass, whether or not a command was taken; this is what lets
            // a wait advance the game.
            Player.Run(Player.FrameTime);
        }
        Console.Out.Flush();
        return 0;
    }

    // Runs one command; answers how long to let the game run before the next one.
    static float Run(string line)
    {
        // The line is split into at most two parts, so text arguments keep their inner spaces.
        // Example: "type Name Ann Lee" gives "type" and "Name Ann Lee".
        var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var rest = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0].ToLowerInvariant())
        {
            case "show":
                Console.Write(ScreenText.Dump());
                return 0f;
            case "click":
                Commands.Click(rest);
                return 0f;
            case "call":
                Commands.Call(rest);
                return 0f;
            case "type":
                Commands.Type(rest);
                return 0f;
            case "key":
                // Any key other than space, including "back" and unknown names, is sent as Escape.
                Input.PressKey(rest.ToLowerInvariant() == "space" ? KeyCode.Space : KeyCode.Escape);
                return 0f;
            case "tap":
                var t = Numbers(rest);
                Input.Tap(new Vector2(t[0], t[1]));
                return 0f;
            case "swipe":
                // A first character that is neither a digit nor a minus sign means an object name.
                // So "swipe Board 0 -200" drags the object, while "swipe 10 20 30 40" is a screen
                // swipe over the default 10 frames.
                if (!char.IsDigit(rest[0]) && rest[0] != '-')
                {
                    Commands.Drag(rest);
                    return 0f;
                }
                var s = Numbers(rest);
                Input.Swipe(new Vector2(s[0], s[1]), new Vector2(s[2], s[3]), s.Length > 4 ? (int)s[4] : 10);
                return 0f;
            case "link":
                Firebase.DynamicLinks.DynamicLinks.Receive(rest);
                return 0f;
            case "gui":
                GUILayout.Click(rest);
                return 0f;
            case "wait":
                // The wait is in seconds and is parsed with the invariant culture, so "1.5" reads
                // the same on every machine. Main adds it to Time.time.
                return float.Parse(rest, CultureInfo.InvariantCulture);
            case "quit":
                Quit();
                return 0f;
            default:
                Console.WriteLine(Help);
                return 0f;
        }
    }

    /// <summary>
    /// Each space-separated word is parsed as a float with the invariant culture; a word that is
    /// not a number throws, and Main prints the message.
    /// </summary>
    static float[] Numbers(string text) =>
        Array.ConvertAll(text.Split(' ', StringSplitOptions.RemoveEmptyEntries), w => float.Parse(w, CultureInfo.InvariantCulture));

    // Leaving the game on a phone sends it to the background first, then ends it.
    static void Quit()
    {
        // The pause broadcast goes out first, so OnApplicationPause handlers run before
        // Player.Quit.
        Player.Broadcast("OnApplicationPause", true);
        Player.Quit();
    }
}
