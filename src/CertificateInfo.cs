using System;

namespace SignerLib
{
    public class CertificateInfo
    {
        /// <summary>
        /// The X.509 issuer distinguished name.
        /// </summary>
        public String Issuer;

        /// <summary>
        /// The X.509 subject distinguished name (DN).
        /// </summary>
        public String SubjectName;

        /// <summary>
        /// The algorithm used to create the signature.
        /// </summary>
        public string SignAlogrithm;

        /// <summary>
        /// The date on which the certificate becomes valid.
        /// </summary>
        public DateTime ValidFrom;

        /// <summary>
        /// The date on which the certificate expires.
        /// </summary>
        public DateTime ExpiresOn;

        /// <summary>
        /// The friendly name of the certificate.
        /// </summary>
        public String FriendlyName;
    }
}
