using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SignerLib.Tests
{
    /// <summary>A program the tests run as a user does, its standard input kept open until disposed.</summary>
    internal sealed class ChildProcess : IDisposable
    {
        public static readonly string RepoRoot = FindRepoRoot();
        public static readonly string TokenScript = Path.Combine(RepoRoot, "stubs", "token", "with-token.sh");
        private readonly Process _process;

        public ChildProcess(string program, string arguments, string workingFolder, IDictionary<string, string> environment = null)
        {
            var start = new ProcessStartInfo(program, arguments)
            {
                WorkingDirectory = workingFolder, UseShellExecute = false,
                RedirectStandardInput = true, RedirectStandardOutput = true
            };
            foreach (var variable in environment ?? new Dictionary<string, string>())
                start.EnvironmentVariables[variable.Key] = variable.Value;
            _process = Process.Start(start);
        }

        /// <summary>Reads standard output up to the first line that contains the text.</summary>
        public string WaitFor(string text)
        {
            string line;
            while ((line = _process.StandardOutput.ReadLine()) != null)
                if (line.Contains(text))
                    return line;
            throw new InvalidOperationException("Ended before printing " + text);
        }

        /// <summary>
        /// Presses Enter. Mono now and then hangs while shutting a program down; then the program's
        /// own children are ended, so that the script around them can clean up.
        /// </summary>
        public void Dispose()
        {
            _process.StandardInput.WriteLine();
            _process.StandardInput.Close();
            if (!_process.WaitForExit(20000))
                Process.Start("pkill", "-KILL -P " + _process.Id).WaitForExit();
            _process.WaitForExit(10000);
        }

        /// <summary>The folder of p11-kit-client.so, which the token stand-in puts on LD_LIBRARY_PATH.</summary>
        public static string PkcsModuleFolder =>
            Directory.GetDirectories("/usr/lib").Select(d => Path.Combine(d, "pkcs11"))
                .First(d => File.Exists(Path.Combine(d, "p11-kit-client.so")));

        private static string FindRepoRoot()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "stubs", "token", "with-token.sh")))
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            return folder;
        }
    }
}
