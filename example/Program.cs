// Starts the game: builds the scene, wakes it, and turns the commands typed on standard input into the
// player's taps, clicks and keys until the input ends or the game quits.
using System;
using System.Globalization;
using Example;
using UnityEngine;

Scene scene = Scene.Build();
scene.Start();
Console.WriteLine("Commands: wait S, skip, play, card N, zone N, begin, esc, show");

string line;
while (!Engine.QuitCalled && (line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }

    Console.WriteLine("> " + string.Join(" ", words));
    switch (words[0])
    {
        case "wait": scene.Wait(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
        case "skip": scene.Skip(); break;
        case "play": scene.Play(); break;
        case "card": scene.TapCard(int.Parse(words[1])); break;
        case "zone": scene.TapZone(int.Parse(words[1])); break;
        case "begin": scene.Begin(); break;
        case "esc": scene.Escape(); break;
        case "show": Console.Write(scene.Show()); break;
        default: Console.WriteLine("Commands: wait S, skip, play, card N, zone N, begin, esc, show"); break;
    }
}

if (Engine.QuitCalled)
{
    Console.WriteLine("The game quit.");
}
