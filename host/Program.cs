// The start: `dotnet run --project host -- DATA_FOLDER`. Plays Unity's part and no more: points the player's data at
// the folder, builds the assets and scenes, loads the boot scene, runs the player loop and takes typed commands.
using System;
using System.IO;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project host -- DATA_FOLDER   (commands on standard input; see README.md)");
            return 2;
        }
        var game = new GameHost(args[0]);
        game.Boot();
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            if (!game.Command(line))
                return 0;
        }
        game.Command("quit");
        return 0;
    }
}
