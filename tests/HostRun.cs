/*
 * Starts the game host with dotnet as a child process, passing it the data folder and any options
 * as quoted arguments. It writes the given commands to the host's standard input one per line and
 * returns everything the host printed. Tests call NewDataFolder first and then reuse that folder
 * across runs, so saved state carries from one run to the next.
 */
using System;
using System.Diagnostics;
using System.IO;

// The start as a player meets it: the host run over a data folder, with typed commands piped in.
static class HostRun
{
    public static string NewDataFolder()
    {
        // The "N" GUID format gives each call its own folder name, so separate tests do not share
        // saved files.
        string folder = Path.Combine(Path.GetTempPath(), "oddwings-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static string Run(string dataFolder, params string[] commands)
    {
        return RunWith(dataFolder, new string[0], commands);
    }

    // With the start's options too (--server SERVER_FOLDER, --player PLAYER).
    public static string RunWith(string dataFolder, string[] options, params string[] commands)
    {
        // Host.dll is looked up beside the test assembly, and each argument is quoted so a path
        // with spaces stays one argument.
        string arguments = "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" \"" + dataFolder + "\"";
        foreach (string option in options)
            arguments += " \"" + option + "\"";
        var start = new ProcessStartInfo("dotnet", arguments)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        using (Process host = Process.Start(start))
        {
            // Standard error is drained asynchronously before input is written, so a full error
            // pipe cannot stall the host while standard output is read synchronously below.
            var errors = host.StandardError.ReadToEndAsync();
            foreach (string command in commands)
                host.StandardInput.WriteLine(command);
            host.StandardInput.Close();
            string output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            // Error text is appended to the output, so callers searching for "Exception" also see
            // what the host wrote to standard error.
            return output + errors.Result;
        }
    }
}
