using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SignerLib.Tests
{
    /// <summary>
    /// A test certificate with its private key, put into a personal store of Mono's that lives in a
    /// temporary folder, as the README tells a user to do; the only certificate there, so the
    /// picker's choice "1" selects it. Its key is a fixed one that Mono's store can use (see the README).
    /// </summary>
    public static class TestCertificate
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "signerlib-tests-" + Guid.NewGuid().ToString("N"));

        static TestCertificate()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "key.pem"), Path.Combine(Folder, "key.pem"));
            Run("openssl", "req -x509 -key key.pem -sha256 -days 30 -subj \"/CN=SignerLib Tester\" -out cert.pem");
            Run("openssl", "x509 -in cert.pem -outform DER -out cert.cer");
            Run("openssl", "req -x509 -key key.pem -sha256 -days 30 -subj \"/CN=SignerLib Other\" -outform DER -out other.cer");
            Run("openssl", "pkcs12 -export -legacy -passout pass:test -inkey key.pem -in cert.pem -out cert.pfx");
            Run("certmgr", "-add -c My cert.cer");
            Run("certmgr", "-importKey -c -p test My cert.pfx");
        }

        public static string Run(string program, string arguments, string workingFolder = null)
        {
            var start = new ProcessStartInfo(program, arguments)
            {
                WorkingDirectory = workingFolder ?? Folder, UseShellExecute = false,
                RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, program + " " + arguments + ": " + output);
                return output;
            }
        }

        /// <summary>The certificate that the picker selects, and another one of the same key that is not in the store.</summary>
        public static X509Certificate2 Picked => new X509Certificate2(Path.Combine(Folder, "cert.cer"));
        public static X509Certificate2 Other => new X509Certificate2(Path.Combine(Folder, "other.cer"));

        /// <summary>A Signer whose certificate was picked from the personal store as a user picks it.</summary>
        public static Signer SelectedSigner()
        {
            var signer = new Signer { Logger = new NullLogger() };
            Console.SetIn(new StringReader("1\n"));
            signer.SelectCertificate();
            return signer;
        }

        /// <summary>Checks that the file carries one intact signature, made with the test certificate.</summary>
        public static SigningInfo AssertSignedOnce(Signer signer, string file)
        {
            Assert.True(signer.HasSignature(file));
            var info = signer.GetSigningInfo(file).Single();
            Assert.Equal("SignerLib Tester", info.RelatedCertificate.SubjectName);
            Assert.True(info.IsValidSign);
            return info;
        }

        /// <summary>A fresh copy of a test file in its own folder.</summary>
        public static string NewFile(string name)
        {
            var folder = Path.Combine(Folder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }
    }
}
