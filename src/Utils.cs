/*
 * Helpers shared by the signing code. They map a file extension to a signer type and turn
 * certificates into CertificateInfo and SigningInfo records carrying readable names and chain
 * status. They also format exceptions and certificate errors as messages. GetSigningInfo builds on
 * GetCertificateInfo, which uses GetFriendlyDN for the issuer and subject.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Windows;
using ICSharpCode.SharpZipLib.Zip;

namespace SignerLib {
    static class Utils {
        /// <summary>
        /// Case-insensitive and expects the leading dot, as Path.GetExtension returns it; a null
        /// argument throws NullReferenceException.
        /// </summary>
        public static SignerType GetSignerType(string ext)
        {
            switch (ext.ToLower())
            {
                case ".docx":
                case ".xlsx":
                case ".pptx":
                    return SignerType.MSOfficeOpenXml;
                case ".doc":
                    return SignerType.Office97Doc;
                case ".xls":
                    return SignerType.Office97Excel;
                case ".ppt":
                    return SignerType.Office97Powerpoint;
                case ".pdf":
                    return SignerType.Pdf;
                case ".odt":
                case ".ods":
                case ".odp":
                    return SignerType.OpenOfficeXml;
                default:
                    return SignerType.Generic;
            }
        }

        /// <summary>
        /// A null certificate gives null; the issuer and subject are each reduced to one attribute
        /// value by GetFriendlyDN.
        /// </summary>
        public static CertificateInfo GetCertificateInfo(X509Certificate2 certificate)
        {
            if (certificate == null)
                return null;
            return new CertificateInfo
                       {
                           Issuer = GetFriendlyDN(certificate.IssuerName.Format(true)),
                           SubjectName = GetFriendlyDN(certificate.SubjectName.Format(true)),
                           SignAlogrithm = certificate.SignatureAlgorithm.FriendlyName,
                           ValidFrom = certificate.NotBefore, ExpiresOn = certificate.NotAfter,
                           FriendlyName = certificate.FriendlyName
                       };
        }

        /// <summary>
        /// Describes one signature made with the certificate: its chain is checked as
        /// PackageDigitalSignatureManager.VerifyCertificate does.
        /// </summary>
        internal static SigningInfo GetSigningInfo(X509Certificate2 certificate, DateTime signedOn, bool intact)
        {
            var certStatus = System.IO.Packaging.PackageDigitalSignatureManager.VerifyCertificate(certificate);
            var invalidCertType = CertificateError.NoError;
            // PartialChain, even alongside other flags, means Untrusted, and any other non-zero
            // chain status is classed as Expired. IsValidCertificate is true only for exactly
            // NoError.
            if (certStatus != X509ChainStatusFlags.NoError)
                invalidCertType = (certStatus & X509ChainStatusFlags.PartialChain) == X509ChainStatusFlags.PartialChain ?
                    CertificateError.Untrusted : CertificateError.Expired;
            return new SigningInfo
            {
                SignedOn = signedOn,
                IsValidSign = intact,
                IsValidCertificate = certStatus == X509ChainStatusFlags.NoError,
                InvalidityType = invalidCertType,
                RelatedCertificate = GetCertificateInfo(certificate),
                CertiInfoViewer = new X509CertViewer(certificate)
            };
        }

        /// <summary>
        /// Expects one attribute per line, as X500DistinguishedName.Format(true) produces. Each
        /// line is split at '=' into a lower-cased key and a value with quotes removed, so "CN=Test
        /// Signer" followed by "O=Example" gives "Test Signer", and the e attribute is used when
        /// there is no cn. A value containing '=' keeps only the text before it. A line without '='
        /// throws IndexOutOfRangeException, and a name with neither cn nor e throws
        /// InvalidOperationException from First.
        /// </summary>
        public static string GetFriendlyDN(string dn)
        {
            var attributes = dn.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).
                ToLookup(s => s.Split('=')[0].Trim().ToLower(), s => s.Split('=')[1].Replace("\"", ""));
            return attributes.Contains("cn") ? attributes["cn"].First() : attributes["e"].First();
        }

        /// <summary>
        /// Includes only the first inner exception, for example "System.IO.IOException: outer text"
        /// followed by a newline and the inner text.
        /// </summary>
        public static string FullExceptionMessage(this Exception e)
        {
            return string.Format("{0}: {1}{2}", e.GetType(), e.Message,
                                 e.InnerException == null ? "" : "\n" + e.InnerException.Message);
        }

        /// <summary>
        /// NoError and Generic give empty text, and Expired is inserted into the status message by
        /// its enum name. Values outside the enum throw ArgumentOutOfRangeException.
        /// </summary>
        public static string DetailedError(this CertificateError err)
        {
            switch (err)
            {
                case CertificateError.NoError:
                    return string.Empty;
                case CertificateError.VerificationError:
                case CertificateError.Untrusted:
                    return SignerStrings.CertiIdentityNotVerified;
                case CertificateError.Expired:
                    return string.Format(SignerStrings.ProblemVerifiyingCert, err);
                case CertificateError.Generic:
                    return "";
                default:
                    throw new ArgumentOutOfRangeException("err");
            }
        }

        /// <summary>
        /// Returns defaultValue, which is itself the type's default unless given, when the key is
        /// absent.
        /// </summary>
        public static V GetValueOrDefault<K, V>(this Dictionary<K, V> dict, K key, V defaultValue = default(V))
        {
            V value;
            return dict.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
