/*
 * PlayerRun starts the Player assembly under dotnet, with GAIA_DATA pointing at a temp folder that
 * belongs to this instance. It writes the commands to the process's standard input and returns all
 * of its standard output followed by its standard error. Each Run starts a new process, so only
 * the data folder carries state from one run to the next.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Gaia.Tests
{
    /// <summary>Runs the Player as a new user would: a process, typed commands, its own data folder.</summary>
    class PlayerRun
    {
        public readonly string Data = TestPackage.TempDir();
        public readonly Dictionary<string, string> Environment = new Dictionary<string, string>();
        /// <summary>
        /// The folder the Player keeps designs in, inside the data folder.
        /// </summary>
        public string Designs => Path.Combine(Data, "tombstones");

        public string Run(string commands, params string[] args)
        {
            var psi = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            psi.ArgumentList.Add(typeof(Player.Program).Assembly.Location);
            foreach (var a in args) psi.ArgumentList.Add(a);
            psi.Environment["GAIA_DATA"] = Data;
            // Extra variables are set after GAIA_DATA, so an entry with that name would override
            // it.
            foreach (var e in Environment) psi.Environment[e.Key] = e.Value;
            using (var p = Process.Start(psi))
            {
                // Standard error is read in the background while standard output is read to the
                // end, so neither pipe can fill up and stall the child.
                var err = p.StandardError.ReadToEndAsync();
                p.StandardInput.Write(commands.Replace(";", "\n") + "\n");
                // Closing the input lets the Player see the end of input after the last command.
                p.StandardInput.Close();
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit(120000);
                return output + err.Result;
            }
        }
    }
}
