using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;

namespace priroLor.Tests
{
    // Starts a program built beside the tests as its users start it: dotnet <program>.dll <args>.
    static class Run
    {
        public static Process Start(string program, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            return Process.Start(start);
        }

        // Runs priroLor to its end and reads what it printed as JSON.
        public static JObject PriroLor(params string[] args)
        {
            using (Process process = Start("priroLor", args))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return JObject.Parse(output);
            }
        }
    }
}
