using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

// The start of the game: loads MainMenu, then plays the lines typed on standard input (README).
bool quit = false;
Application.quitting += () => quit = true;
Scenes.Load("MainMenu");
Host.Frame();
Console.WriteLine(Scenes.State());
string line;
while (!quit && (line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }
    Host.Hold(words.Skip(1).Where(word => !word.Contains('=') && words[0] != "click").Select(Enum.Parse<KeyCode>),
        words.Skip(1).Where(word => word.Contains('=')).ToDictionary(word => word.Split('=')[0].Replace('_', ' '),
            word => float.Parse(word.Split('=')[1], CultureInfo.InvariantCulture)));
    if (words[0] == "click")
    {
        typeof(UIButton).GetMethod(words[1]).Invoke(Scenes.button, null);
    }
    for (int frames = words[0] == "click" ? 2 : int.Parse(words[0]); frames > 0 && !quit; frames--)
    {
        Host.Frame();
    }
    Console.WriteLine(Scenes.State());
}
