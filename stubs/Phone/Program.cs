// The phone's stand-in, its start: turns the phone on, starts the app as a phone's head does, shows the screen
// and takes the user's touches as commands, one a line on standard input (piped input works the same).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using JalviFen.Devices;
using Plugin.BLE;
using Prism;
using Prism.Ioc;
using Xamarin.Essentials;

namespace JalviFen.Phone
{
    /// <summary>The phone's head registers nothing of its own with the app's container.</summary>
    public class PhoneInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }

    public static class Program
    {
        static string RadioOff => Path.Combine(PhoneBridge.DataFolder, "bluetooth-off");

        const string Help = "commands: tap N, hold N, type N text, back, sleep, resume, bluetooth off|on, network off|on, away N, near N, wait text, quit";

        public static void Main()
        {
            var screen = new Screen();
            var lines = new BlockingCollection<string>();
            var quit = false;
            screen.Print += Console.WriteLine;
            screen.Quit += () => lines.CompleteAdding();
            new Thread(() =>
            {
                try
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                    lines.CompleteAdding();
                }
                catch (InvalidOperationException)
                {
                    // The app quit.
                }
            }) { IsBackground = true }.Start();

            // The phone's Bluetooth stays as the user left it when the app last ran.
            CrossBluetoothLE.SetRadio(!File.Exists(RadioOff));
            screen.Start();
            screen.Settle();
            var shown = screen.Render();
            Console.Write(shown);
            var printed = Environment.TickCount64;
            while (!quit)
            {
                if (lines.TryTake(out var line, 250))
                {
                    quit = Run(screen, line.Trim());
                }
                else if (lines.IsCompleted)
                {
                    quit = true;
                }
                else
                {
                    // Between commands, what the app changes on its own is shown once it settles.
                    var now = screen.Render(false);
                    if (now == shown || Environment.TickCount64 - printed < 1000)
                    {
                        continue;
                    }
                    screen.Settle();
                }
                if (!quit)
                {
                    shown = screen.Render();
                    Console.WriteLine();
                    Console.Write(shown);
                    printed = Environment.TickCount64;
                }
            }
            screen.Stop();
        }

        // One command; true to quit.
        static bool Run(Screen screen, string line)
        {
            var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var command = words.Length > 0 ? words[0].ToLowerInvariant() : "";
            var rest = line.Length > command.Length ? line.Substring(command.Length).Trim() : "";
            if (Console.IsInputRedirected)
            {
                Console.WriteLine($"> {line}");
            }
            try
            {
                switch (command)
                {
                    case "":
                        break;
                    case "tap":
                        if (int.TryParse(rest, out var tapped))
                        {
                            screen.Tap(tapped);
                        }
                        else
                        {
                            screen.Tap(rest);
                        }
                        break;
                    case "hold":
                        if (int.TryParse(rest, out var held))
                        {
                            screen.Hold(held);
                        }
                        else
                        {
                            screen.Hold(rest);
                        }
                        break;
                    case "type":
                        screen.Type(int.Parse(words[1]), words.Length > 2 ? words[2] : "");
                        break;
                    case "back":
                        screen.Back();
                        break;
                    case "sleep":
                        screen.Sleep();
                        break;
                    case "resume":
                        screen.Resume();
                        break;
                    case "bluetooth":
                        var on = Switch(rest);
                        screen.Act(() => CrossBluetoothLE.SetRadio(on));
                        if (on)
                        {
                            File.Delete(RadioOff);
                        }
                        else
                        {
                            File.WriteAllText(RadioOff, "");
                        }
                        break;
                    case "network":
                        PhoneBridge.NetworkOn = Switch(rest);
                        break;
                    case "away":
                    case "near":
                        var device = Room.Devices[int.Parse(rest) - 1];
                        screen.Act(() => device.SetInRange(command == "near"));
                        break;
                    case "wait":
                        screen.WaitFor(rest, TimeSpan.FromSeconds(30));
                        screen.Settle();
                        break;
                    case "quit":
                        return true;
                    default:
                        Console.WriteLine(Help);
                        break;
                }
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                Console.WriteLine($"! {e.Message.Split('\n')[0]}");
            }
            return false;
        }

        static bool Switch(string word)
        {
            switch (word.ToLowerInvariant())
            {
                case "on":
                    return true;
                case "off":
                    return false;
                default:
                    throw new ArgumentException("say on or off");
            }
        }
    }
}
