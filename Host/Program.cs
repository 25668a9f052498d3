// The start: plays the Unity player's and Mirror's NetworkManager's part for the bet's owner, who hosts the match.
using System;
using UnityEngine;

if (args.Length < 7)
{
    Console.WriteLine("usage: dotnet run --project Host -- <game address> <bet id> <owner key> <owner id> <joiner key> <joiner id> <wager>");
    return 2;
}
Scene.Load(args);
var scene = new Scene();
scene.Join(GameData.betData.owner_id, true);
// Three real seconds pass with only the owner joined.
Application.Run(3, true);
scene.Join(GameData.betData.joiner_id, false);
// Effectively endless: runs until Quit() is called.
Application.Run(float.MaxValue, true);
return 0;
