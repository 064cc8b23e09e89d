using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SignerLib.Tests
{
    public class TokenTests
    {
        private static readonly string SignServer = Path.GetFullPath(Path.Combine(ChildProcess.RepoRoot, "SignServer", "bin",
            new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48", "SignServer.exe"));

        /// <summary>
        /// A folder to run the signing server in, as its README says: tokens.xml and Server.cer in it.
        /// Its tokens.xml names first a maker whose library is not installed, which is to be skipped.
        /// </summary>
        private static string ServerFolder()
        {
            var folder = Path.GetDirectoryName(TestCertificate.NewFile("x"));
            File.WriteAllText(Path.Combine(folder, "tokens.xml"), File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tokens.xml"))
                .Replace("<ArrayOfSupportedToken>", "<ArrayOfSupportedToken><SupportedToken><DllName>libeTPkcs11.so</DllName><Manufacturer>SafeNet</Manufacturer></SupportedToken>"));
            File.Copy(Path.Combine(TestCertificate.Folder, "cert.cer"), Path.Combine(folder, "Server.cer"));
            return folder;
        }

        private static JObject Get(string path, string callback = "")
        {
            var answer = new WebClient().DownloadString("http://127.0.0.1:12002/" + path);
            Assert.StartsWith(callback + "(", answer);
            return JObject.Parse(answer.Substring(callback.Length + 1, answer.Length - callback.Length - 2));
        }

        /// <summary>The status and answer of a request that the server refuses.</summary>
        private static (HttpStatusCode Status, string Answer) Refused(string path)
        {
            var response = (HttpWebResponse)Assert.Throws<WebException>(() => Get(path)).Response;
            using (var reader = new StreamReader(response.GetResponseStream()))
                return (response.StatusCode, reader.ReadToEnd());
        }

        [Fact]
        public void ServerListsTokenCertificatesEncryptsAndLogs()
        {
            var folder = ServerFolder();
            using (var server = new ChildProcess("bash", $"{ChildProcess.TokenScript} mono {SignServer}", folder))
            {
                server.WaitFor("Signing server started");
                var token = Get("tokeninfo")["Data"].Single();
                Assert.Equal("SignerLib Test Token", (string)token["Label"]);
                Assert.Equal("SoftHSM project", (string)token["Manufacturer"]);

                var cert = Get("certs")["Data"].Single();
                Assert.Equal("SignerLib Test Token", (string)cert["CertInfo"]["SubjectName"]);
                var id = (string)cert["Id"];

                var content = Get("cercontent?certId=" + Uri.EscapeDataString(id) + "&callback=cb", "cb")["Data"];
                Assert.Equal("SignerLib Test Token", new X509Certificate2(Convert.FromBase64String((string)content["Content"])).GetNameInfo(X509NameType.SimpleName, false));

                var encrypted = Convert.FromBase64String((string)Get("encrypt?message=hi")["Data"]);
                File.WriteAllBytes(Path.Combine(TestCertificate.Folder, "encrypted"), encrypted);
                Assert.Equal("hi", TestCertificate.Run("openssl", "pkeyutl -decrypt -inkey key.pem -in encrypted"));

                var signed = Get("sign?msg=hi&certId=" + Uri.EscapeDataString(id));
                Assert.True((bool)signed["Error"]);
                Assert.StartsWith("Failed to sign.", (string)signed["Message"]);
            }
            Assert.Contains("Request To serve: certs", File.ReadAllText(Path.Combine(folder, "webform_signer.log")));
        }

        [Fact]
        public void ServerAnswersErrorsForBadRequests()
        {
            using (var server = new ChildProcess("bash", $"{ChildProcess.TokenScript} mono {SignServer}", ServerFolder()))
            {
                server.WaitFor("Signing server started");
                Assert.Equal("querystring param [certId] is required", (string)Get("cercontent")["Message"]);
                Assert.Equal("Requested certificate was not found!", (string)Get("cercontent?certId=nope")["Message"]);
                Assert.Equal("Param [msg] and [certId] are required!", (string)Get("sign?msg=hi")["Message"]);
                Assert.Equal("Requested certificate was not found!", (string)Get("sign?msg=hi&certId=nope")["Message"]);
                Assert.Equal("Requested certificate was not found!", (string)Get("sign?msg=%26&certId=nope")["Message"]);
                Assert.Equal("Param [message] is required.", (string)Get("encrypt")["Message"]);
                Assert.Equal((HttpStatusCode.BadRequest, "cb({\"Error\":true,\"Message\":\"Bad Request\",\"Data\":null})"), Refused("nothing?callback=cb"));
                Assert.Equal((HttpStatusCode.BadRequest, "{\"Error\":true,\"Message\":\"Invalid callback\",\"Data\":null}"),
                    Refused("certs?callback=" + Uri.EscapeDataString("alert(1)//")));
            }
        }

        [Fact]
        public void ServerStopsAndStartsAgain()
        {
            var server = new WebFormSignServer();
            server.Start();
            server.Stop();
            Assert.Throws<WebException>(() => Get("encrypt"));
            server.Start();
            try
            {
                Assert.Equal("Param [message] is required.", (string)Get("encrypt")["Message"]);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ServerWithoutTokenListsNothing()
        {
            var environment = new Dictionary<string, string>
            {
                ["LD_LIBRARY_PATH"] = ChildProcess.PkcsModuleFolder,
                ["P11_KIT_SERVER_ADDRESS"] = "unix:path=" + Path.Combine(TestCertificate.Folder, "no-token.sock")
            };
            using (var server = new ChildProcess("mono", SignServer, ServerFolder(), environment))
            {
                server.WaitFor("Signing server started");
                Assert.Empty(Get("tokeninfo")["Data"]);
                Assert.Empty(Get("certs")["Data"]);
            }
        }

#pragma warning disable 612
        [Fact]
        public void OlderStoreLogsInAndListsCertificates()
        {
            using (var token = new ChildProcess("bash", $"{ChildProcess.TokenScript} bash -c 'echo address=$P11_KIT_SERVER_ADDRESS; cat'", TestCertificate.Folder))
            {
                Environment.SetEnvironmentVariable("P11_KIT_SERVER_ADDRESS", token.WaitFor("address=").Substring("address=".Length));
                using (var store = new ExPkcs11Store(Path.Combine(ChildProcess.PkcsModuleFolder, "p11-kit-client.so")))
                {
                    var certificate = store.GetCertificates().Single();
                    Assert.Equal("SignerLib Test Token", certificate.CertInfo.SubjectName);
                    Assert.False(store.Login("0000", certificate.TokenInfo.SlotId));
                    Assert.True(store.Login("1234", certificate.TokenInfo.SlotId));
                    Assert.ThrowsAny<Exception>(() => store.SetPrivateKey(certificate.RelatedCertificate));
                }
            }
        }
#pragma warning restore 612
    }
}
