using System;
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
    if (line.Trim().Length > 0)
    {
        Scenes.Play(line);
        Console.WriteLine(Scenes.State());
    }
}
