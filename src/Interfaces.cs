/*
 * Contracts for logging, per-format document signing and showing a certificate in the system
 * viewer. Signer picks one ISigner by file extension and routes signature checks, signing and
 * signature removal for that file to it.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace SignerLib
{
    public interface ILogger
    {
        void Log(string logFormat, params object[] args);
        void LogError(Exception e, string extra = null);
    }
    
    internal interface ISigner : IDisposable
    {
        bool HasSignature(string file);
        bool VerifySignature(string file, X509Certificate2 certificate);
        /// <summary>
        /// preserveSignedFile defaults to false, which is also what Signer.RemoveAllSigns passes.
        /// </summary>
        void RemoveSignatures(string file, bool preserveSignedFile = false);
        IEnumerable<SigningInfo> GetSignatureInfoes(string file);

        void Sign(string file, X509Certificate2 certificate, bool overwrite = true);
        void Sign(IEnumerable<string> files, X509Certificate2 certificate, bool overwrite = true);
    }

    public interface ISystemCertiInfoViewer
    {
        void ShowSystemCertView(IntPtr parentWindow);
    }
}
