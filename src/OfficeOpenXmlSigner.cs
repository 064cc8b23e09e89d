using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace SignerLib
{
    /// <summary>
    /// Wraps .Net Framework DigitalSignatureManager to interact with DOCX, XLSX & PPTX files
    /// MS Word 2010-2016, MS Excel 2010-2016, MS Powerpoint 2010-2016 uses  XML 
    /// </summary>
    public sealed class OfficeOpenXmlSigner : ISigner
    {
        private const string OfficeDocFormat =
            @"<SignatureProperties xmlns=""http://www.w3.org/2000/09/xmldsig#"">
  <SignatureProperty Id=""idOfficeV1Details"" Target=""#{0}"">
    <SignatureInfoV1 xmlns=""http://schemas.microsoft.com/office/2006/digsig"">
      <ManifestHashAlgorithm>{1}</ManifestHashAlgorithm>
    </SignatureInfoV1>
  </SignatureProperty>
</SignatureProperties>";

        /// <summary>
        /// Relationship for Word, PowerPoint, and Excel documents 
        /// </summary>
        private const string RtOfficeDocument = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";

        private const string ManifestHashAlgorithm = "http://www.w3.org/2000/09/xmldsig#sha1";
        private const string OfficeObjectId = "idOfficeObject";
        private const string SignatureId = "idPackageSignature";

        /// <summary>
        /// Determines which parts to sign using the relationship defined. This method is recursive
        /// </summary>
        /// <param name="relationship">The relationship that sets the parts to be signed</param>
        /// <param name="partsToSign"></param>
        /// <param name="relationshipsToSign"></param>
        private void AddSignableItems(PackageRelationship relationship, List<Uri> partsToSign, List<PackageRelationshipSelector> relationshipsToSign)
        {
            PackageRelationshipSelector relationshipSelector = new PackageRelationshipSelector(relationship.SourceUri,
                PackageRelationshipSelectorType.Id, relationship.Id);
            relationshipsToSign.Add(relationshipSelector);

            if (relationship.TargetMode == TargetMode.Internal)
            {
                PackagePart packagePart = relationship.Package.GetPart(PackUriHelper.ResolvePartUri(relationship.SourceUri, relationship.TargetUri));
                if (!partsToSign.Contains(packagePart.Uri))
                {
                    partsToSign.Add(packagePart.Uri);
                    foreach (PackageRelationship partRelationship in packagePart.GetRelationships())
                        AddSignableItems(partRelationship, partsToSign, relationshipsToSign);
                }
            }
        }

        /// <summary>
        /// Creates an office document reference of a data object. This data object will
        /// reference an office package signature.
        /// </summary>
        /// <param name="signatureId">Signature Id</param>
        /// <param name="manifestHashAlgorithm">Hash type</param>
        private DataObject CreateOfficeObject(string signatureId, string manifestHashAlgorithm)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(string.Format(OfficeDocFormat, signatureId, manifestHashAlgorithm));
            DataObject dataObject = new DataObject();
            dataObject.LoadXml(xmlDocument.DocumentElement);
            dataObject.Id = OfficeObjectId;
            return dataObject;
        }

        public bool HasSignature(string file)
        {
            Package originalPackage = Package.Open(file, FileMode.Open, FileAccess.ReadWrite);
            PackageDigitalSignatureManager originalManager = new PackageDigitalSignatureManager(originalPackage);

            var hasSign = originalManager.IsSigned;
            originalPackage.Close();

            return hasSign;
        }

        public bool VerifySignature(string file, X509Certificate2 certificate)
        {
            Package originalPackage = Package.Open(file, FileMode.Open, FileAccess.ReadWrite);
            PackageDigitalSignatureManager originalManager = new PackageDigitalSignatureManager(originalPackage);

            var returnCode = originalManager.VerifySignatures(true);
            var signedWithCertificate = originalManager.Signatures.Any(signature => signature.Signer?.GetCertHashString() == certificate.GetCertHashString());
            originalPackage.Close();

            return returnCode == VerifyResult.Success && signedWithCertificate;
        }

        public void RemoveSignatures(string file, bool preserveSignedFile = false)
        {
            Package originalPackage = Package.Open(file, FileMode.Open, FileAccess.ReadWrite);
            PackageDigitalSignatureManager originalManager = new PackageDigitalSignatureManager(originalPackage);

            originalManager.RemoveAllSignatures();
            originalPackage.Close();
        }

        public IEnumerable<SigningInfo> GetSignatureInfoes(string file)
        {
            Package originalPackage = Package.Open(file, FileMode.Open, FileAccess.ReadWrite);
            try
            {
                // Get the signature manager of the signed document.
                PackageDigitalSignatureManager originalManager = new PackageDigitalSignatureManager(originalPackage);

                // Verify the certificate signature confirmation. This includes verifying the 
                // signing certificate and its chain of authenticity.
                foreach (var signature in originalManager.Signatures)
                {
                    X509ChainStatusFlags certStatus = PackageDigitalSignatureManager.VerifyCertificate(signature.Signer);
                    var badCert = certStatus != X509ChainStatusFlags.NoError;

                    X509Certificate2 signingCertificate = new X509Certificate2(signature.Signer);

                    // Invalid or Expired sign certificate
                    CertificateError invalidCertType = CertificateError.NoError;
                    if (badCert)
                    {
                        invalidCertType = (certStatus & X509ChainStatusFlags.PartialChain) == X509ChainStatusFlags.PartialChain ?
                            CertificateError.Untrusted : CertificateError.Expired;
                    }

                    // Attempt to verify the content hash for the sign.
                    yield return new SigningInfo
                    {
                        SignedOn = signature.SigningTime,
                        IsValidSign = signature.Verify() == VerifyResult.Success,
                        IsValidCertificate = !badCert,
                        InvalidityType = invalidCertType,
                        RelatedCertificate = Utils.GetCertificateInfo(signingCertificate),
                        CertiInfoViewer = new X509CertViewer(signingCertificate)
                    };
                }
            }
            finally
            {
                originalPackage.Close();
            }
        }

        public void Sign(string file, X509Certificate2 certificate, bool overwrite = true)
        {
            // Open the original package and sign its relationships and designated package parts.
            Package originalPackage = Package.Open(file, FileMode.Open, FileAccess.ReadWrite);
            try
            {
                // Obtain a list of the URIs and relationships to sign.
                var partsToSign = new List<Uri>();
                var relationshipsToSign = new List<PackageRelationshipSelector>();
                // Only discover the discoverable parts and relationships for signing.
                foreach (PackageRelationship relationship in originalPackage.GetRelationshipsByType(RtOfficeDocument))
                    AddSignableItems(relationship, partsToSign, relationshipsToSign);

                DataObject officeObject = CreateOfficeObject(SignatureId, ManifestHashAlgorithm);
                Reference reference = new Reference('#' + OfficeObjectId);

                // Create a PackageDigitalSignatureManager and sign the package parts and relationships
                PackageDigitalSignatureManager signatureManager = new PackageDigitalSignatureManager(originalPackage);
                signatureManager.CertificateOption = CertificateEmbeddingOption.InSignaturePart;
                signatureManager.Sign(partsToSign, certificate, relationshipsToSign, SignatureId, new DataObject[]{ officeObject }, new[]{ reference });
            }
            finally
            {
                originalPackage.Close();
            }
        }

        public void Sign(IEnumerable<string> files, X509Certificate2 certificate, bool overwrite = true)
        {
            foreach (var file in files)
                Sign(file, certificate, overwrite);
        }

        public void Dispose()
        {
            // No resources to dispose
        }
    }
}
