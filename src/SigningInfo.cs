using System;
using System.Security.Cryptography.X509Certificates;

namespace SignerLib
{
    public class CertificateAndToken
    {
        public readonly string UniqueId;
        public readonly X509Certificate2 X509Certificate;
        public readonly CertificateInfo CertInfo;
        public readonly TokenAndLibraryInfo TokenInfo;

        public CertificateAndToken(X509Certificate2 certificate, TokenAndLibraryInfo tokenInfo)
        {
            X509Certificate = certificate;
            TokenInfo = tokenInfo;
            CertInfo = Utils.GetCertificateInfo(certificate);
            UniqueId = string.Format("{0}|{1}|{2}", tokenInfo.Label, tokenInfo.Serial, certificate.GetSerialNumberString());
        }
    }

    public class SigningInfo
    {
        /// <summary>
        /// Time and date of when the document was signed 
        /// </summary>
        public DateTime SignedOn;

        /// <summary>
        /// Statuses if the signature and certificate are valid
        /// </summary>
        public bool IsValidSign;
        public bool IsValidCertificate;

        /// <summary>
        /// True when the signature and the certificate are valid and the document
        /// was signed before the certificate expired.
        /// </summary>
        public bool IsValid {
            get { return IsValidSign && IsValidCertificate && SignedOn < RelatedCertificate.ExpiresOn; }
        }

        /// <summary>
        /// If IsValid is false, this shows certificate expiration or not trusted
        /// though it may display the reason for the signature being invalid
        /// (Not the document)
        /// </summary>
        public string InvalidityReason => Utils.DetailedError(InvalidityType);

        /// <summary>
        /// Contains information about the certificate of the given document
        /// </summary>
        public CertificateInfo RelatedCertificate;

        /// <summary>
        /// An object that acts as a pointer to the object that 
        /// relates to the signature. This is used with <see cref="SigningInfo.ShowCertInfoDialog"/>
        /// to get the certificate related to this signing information.
        /// </summary>
        public ISystemCertiInfoViewer CertiInfoViewer;

        /// <summary>
        /// Backing field to <see cref="InvalidityReason"/>
        /// </summary>
        internal CertificateError InvalidityType;

        /// <summary>
        /// Displays detailed information about a certificate using the standard Windows certificate
        /// user interface. 
        /// </summary>
        /// <param name="parentWindow">Specifies the parent window to the modal dialog box opens.</param>
        public void ShowCertInfoDialog(IntPtr parentWindow)
        {
            CertiInfoViewer.ShowSystemCertView(parentWindow);
        }
    }
}
