using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using Xunit;

namespace SignerLib.Tests
{
    public class OfficeSignerTests
    {
        internal static string NewPackage(string name)
        {
            var file = TestCertificate.NewFile(name);
            using (var package = Package.Open(file, FileMode.Create))
            {
                var part = package.CreatePart(new Uri("/word/document.xml", UriKind.Relative), "application/xml");
                using (var writer = new StreamWriter(part.GetStream()))
                    writer.Write("<document>Hello, signer</document>");
                package.CreateRelationship(part.Uri, TargetMode.Internal,
                    "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument");
            }
            return file;
        }

        [Fact]
        public void SignsListsAndRemovesOfficeOpenXmlSignatures()
        {
            var signer = TestCertificate.SelectedSigner();
            var file = NewPackage("a.docx");
            Assert.Equal("", signer.SignFile(file));
            TestCertificate.AssertSignedOnce(signer, file);
            Assert.Equal("", signer.RemoveAllSigns(file));
            Assert.False(signer.HasSignature(file));
        }

        [Fact]
        public void ChangedOfficeOpenXmlPartIsNotIntact()
        {
            var signer = TestCertificate.SelectedSigner();
            var file = NewPackage("a.xlsx");
            signer.SignFile(file);
            using (var package = Package.Open(file, FileMode.Open))
            using (var writer = new StreamWriter(package.GetPart(new Uri("/word/document.xml", UriKind.Relative)).GetStream()))
                writer.Write("<document>Changed</document>");
            Assert.False(signer.GetSigningInfo(file).Single().IsValidSign);
        }

        [Fact]
        public void Office97SignatureWithAnotherCertificateIsNotKept()
        {
            var file = TestCertificate.NewFile("a.doc");
            File.WriteAllText(file, "Hello, signer");
            using (var signer = new Doc97Signer())
            {
                Console.SetIn(new StringReader("1\n"));
                Assert.Throws<InvalidOperationException>(() => signer.Sign(file, TestCertificate.Other));
                Assert.False(signer.HasSignature(file));
            }
        }

        [Theory]
        [InlineData("a.doc")]
        [InlineData("a.xls")]
        [InlineData("a.ppt")]
        public void SignsListsAndRemovesOffice97Signatures(string name)
        {
            var signer = TestCertificate.SelectedSigner();
            var file = TestCertificate.NewFile(name);
            File.WriteAllText(file, "Hello, signer");
            Console.SetIn(new StringReader("1\n"));
            Assert.Equal("", signer.SignFile(file));
            Assert.False(TestCertificate.AssertSignedOnce(signer, file).IsValidCertificate);

            File.AppendAllText(file, "changed");
            Assert.False(signer.GetSigningInfo(file).Single().IsValidSign);
            Assert.Equal("", signer.RemoveAllSigns(file));
            Assert.False(signer.HasSignature(file));
        }
    }
}
