// The start: `dotnet run --project host -- DATA_FOLDER [--server SERVER_FOLDER] [--player PLAYER]`. Plays Unity's
// part and no more: points the player's data at the folder, builds the assets and scenes, loads the boot scene, runs
// the player loop and takes typed commands. --server names the game server stand-in's folder (default
// DATA_FOLDER/server; two data folders may share one), --player the local player that Google Play and Facebook sign
// in as (default player1; "none" signs in no one).
using System;
using System.IO;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1 || args.Length % 2 == 0)
        {
            Console.Error.WriteLine("usage: dotnet run --project host -- DATA_FOLDER [--server SERVER_FOLDER] [--player PLAYER]   (commands on standard input; see README.md)");
            return 2;
        }
        for (int i = 1; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--server")
                Connection.ServerConnector.StorageFolder = Path.GetFullPath(args[i + 1]);
            else if (args[i] == "--player")
                Connection.LocalPlayer.Id = args[i + 1] == "none" ? null : args[i + 1];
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
