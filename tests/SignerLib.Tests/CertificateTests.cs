using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

namespace SignerLib.Tests
{
    public class CertificateTests
    {
        [Fact]
        public void SignedMessageVerifiesUntilChanged()
        {
            var signer = TestCertificate.SelectedSigner();
            var certificate = TestCertificate.Picked;
            var signature = signer.SignMessage("Pay 10 to Bob");
            Assert.True(signer.Verify("Pay 10 to Bob", signature, certificate));
            Assert.False(signer.Verify("Pay 90 to Bob", signature, certificate));
            Assert.Equal(signature, signer.Sign(Encoding.UTF8.GetBytes("Pay 10 to Bob")));
        }

        [Fact]
        public void PickedCertificateIsDescribedAndShown()
        {
            var signer = TestCertificate.SelectedSigner();
            var info = signer.GetCertificateInfo();
            Assert.Equal("SignerLib Tester", info.SubjectName);
            Assert.Equal("SignerLib Tester", info.Issuer);
            Assert.Equal("sha256RSA", info.SignAlogrithm);

            Assert.Contains("CN=SignerLib Tester", Output(() => signer.ShowSelectedCertificateSystemDialog(IntPtr.Zero)));
        }

        [Theory]
        [InlineData("a.odt")]
        [InlineData("a.doc")]
        public void SignaturesShowTheirCertificates(string name)
        {
            var signer = TestCertificate.SelectedSigner();
            var file = name.EndsWith(".odt") ? OpenOfficeXmlSignerTests.NewDocument(name) : TestCertificate.NewFile(name);
            if (!File.Exists(file))
                File.WriteAllText(file, "Hello, signer");
            Console.SetIn(new StringReader("1\n"));
            signer.SignFile(file);
            var info = signer.GetSigningInfo(file).Single();
            Assert.Contains("CN=SignerLib Tester", Output(() => info.ShowCertInfoDialog(IntPtr.Zero)));
        }

        [Theory]
        [InlineData("a.pdf")]
        [InlineData("a.odt")]
        [InlineData("a.docx")]
        [InlineData("a.doc")]
        public void SignatureVerifiesOnlyWithItsCertificate(string name)
        {
            var signer = TestCertificate.SelectedSigner();
            var file = name == "a.pdf" ? PdfSignerTests.NewPdf() : name == "a.odt" ? OpenOfficeXmlSignerTests.NewDocument(name)
                : name == "a.docx" ? OfficeSignerTests.NewPackage(name) : TestCertificate.NewFile(name);
            if (!File.Exists(file))
                File.WriteAllText(file, "Hello, signer");
            Console.SetIn(new StringReader("1\n"));
            Assert.Equal("", signer.SignFile(file));
            ISigner fileSigner = name == "a.pdf" ? new PdfSigner() : name == "a.odt" ? new OpenOfficeXmlSigner()
                : name == "a.docx" ? (ISigner)new OfficeOpenXmlSigner() : new Doc97Signer();
            Assert.True(fileSigner.VerifySignature(file, TestCertificate.Picked));
            Assert.False(fileSigner.VerifySignature(file, TestCertificate.Other));
        }

        private static string Output(Action action)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            action();
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            return output.ToString();
        }

        [Theory]
        [InlineData("")]
        [InlineData("2")]
        public void NoCertificateIsPickedForAnEmptyOrUnknownChoice(string choice)
        {
            var signer = TestCertificate.SelectedSigner();
            Console.SetIn(new StringReader(choice + "\n"));
            signer.SelectCertificate();
            Assert.Null(signer.GetCertificateInfo());
            Assert.Equal("Certifcate was not selected!", signer.SignFile("a.pdf"));
            Assert.Throws<InvalidOperationException>(() => signer.SignMessage("hi"));
        }
    }
}
