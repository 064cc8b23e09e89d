/*
 * Wraps one certificate so a SigningInfo can show it in the standard Windows certificate dialog.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace SignerLib
{
    /// <summary>
    /// Shows a certificate with the standard Windows certificate dialog
    /// </summary>
    internal class X509CertViewer : ISystemCertiInfoViewer
    {
        private readonly X509Certificate2 _cert;

        internal X509Certificate2 Certificate => _cert;

        public X509CertViewer(X509Certificate2 cert)
        {
            _cert = cert;
        }

        public void ShowSystemCertView(IntPtr parentWindow)
        {
            // Opens the dialog modally, owned by the window whose handle the caller passes in.
            X509Certificate2UI.DisplayCertificate(_cert, parentWindow);
        }
    }
}
