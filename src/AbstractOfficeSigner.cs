using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using System.Timers;
using System.Security.Cryptography.X509Certificates;

namespace SignerLib
{
    /// <summary>
    /// Provides derived classes with behavior to sign legacy (non-XML) office binary documents
    /// </summary>
    /// <typeparam name="TApp">Automation App Type</typeparam>
    /// <typeparam name="TDoc">Automation Document Type</typeparam>
    internal abstract class AbstractOfficeSigner<TApp, TDoc> : ISigner
    {
        protected TApp _theApp;

        // Derived classes should return the automation TApp object.
        protected abstract TApp TheApp { get; }

        // Should return the   Automation Doc object.
        protected abstract TDoc OpenDoc(string file);

        // Closes the specified document
        protected abstract void CloseDoc(TDoc theDoc);

        // Signature set is used to get the signatures of the current document
        protected abstract SignatureSet GetSignSet(TDoc theDoc);

        protected abstract void SaveDoc(TDoc theDoc);

        // Releases the automation app
        public abstract void Dispose();

        /// <summary>
        /// Called when the HasSignature method has finished. For some reason, the Word 97 automation 
        /// activates MS Word after an instance is no longer needed. The derived class may execute 
        /// cleaning up code to prevent this
        /// </summary>
        protected virtual void AppOpenRelatedHack()
        {
        }


        public bool HasSignature(string file)
        {
            TDoc theDoc = OpenDoc(file);
            try
            {
                SignatureSet signSet = GetSignSet(theDoc);
                return signSet.Count > 0;
            }
            catch
            {
                return false;
            }
            finally
            {
                CloseDoc(theDoc);
                AppOpenRelatedHack();
            }
        }

        public bool VerifySignature(string file, X509Certificate2 certificate)
        {
            TDoc theDoc = OpenDoc(file);
            try
            {
                SignatureSet signSet = GetSignSet(theDoc);
                return signSet.Count > 0 && signSet.Cast<Signature>().All(signature => signature.IsValid) &&
                    signSet.Cast<Signature>().Any(signature => SignedWith(signature, certificate));
            }
            catch
            {
                return false;
            }
            finally
            {
                CloseDoc(theDoc);
            }
        }

        // A call to SignatureSet.Delete() triggers a modal window in Word 97-2007
        // This should be a basic alert called "Microsoft Office Word Security"
        // Therefore, we create a timer to click the Yes button on it.
        // Yes, its a hack but currently the most effective way.
        public void RemoveSignatures(string file, bool preserveSignedFile = false)
        {
            TDoc theDoc = OpenDoc(file);
            try
            {
                SignatureSet signSet = GetSignSet(theDoc);
                
                // Note the ToList, we need a separate array to iterate over cause Delete affects Count
                foreach (Signature signature in signSet.Cast<Signature>().ToList())
                {
                    // By this time, we're using the main thread (probably pumping the win32 msg queue
                    // Word uses timers internally. So we set a 50ms timer to click the yes button
                    // Note that 50ms value is related to the app in general. The modal window we want
                    // to close should come up in 50ms time (internally). A lower value might crash
                    // the program since we don't know where the Word 97 automation stands internally.

                    // The timer might not always close the modal window if the Word 97 Automation takes 
                    // more than 50ms to close it. I've adjusted this time to satify my needs. 
                    // Feel free to to adjust it as needed.
                    var clickTimer = new Timer(50);
                    clickTimer.Elapsed += (s, a) =>
                        {
                            try
                            {
                                PInvokeAutomation.ClickButton("Remove Signature", "&Yes");
                                clickTimer.Enabled = false;
                            }
                            catch  (PInvokeAutomation.NoSuchWindowException)
                            {
                                // Do nothing, cannot find window
                            }
                        };
                    clickTimer.Enabled = true;
                    signature.Delete();
                    clickTimer.Dispose();
                }
                SaveDoc(theDoc);
            }
            finally
            {
                CloseDoc(theDoc);
            }
        }

        public IEnumerable<SigningInfo> GetSignatureInfoes(string file)
        {
            TDoc theDoc = OpenDoc(file);
            try
            {
                SignatureSet signSet = GetSignSet(theDoc);
                int i = 0;
                foreach (Signature signature in signSet)
                {
                    yield return new SigningInfo
                    {
                        CertiInfoViewer = new LegacyOfficeCertViewer<TApp, TDoc>(this, file, i++),
                        IsValidSign = (signature.Details.ContentVerificationResults & ContentVerificationResults.contverresValid) == ContentVerificationResults.contverresValid,
                        IsValidCertificate = (signature.Details.CertificateVerificationResults & CertificateVerificationResults.certverresValid) == CertificateVerificationResults.certverresValid,
                        InvalidityType = (signature.Details.CertificateVerificationResults & CertificateVerificationResults.certverresValid) == CertificateVerificationResults.certverresValid ? CertificateError.NoError : (signature.Details.CertificateVerificationResults & CertificateVerificationResults.certverresError) == CertificateVerificationResults.certverresError ? CertificateError.Untrusted : CertificateError.Expired,
                        SignedOn = (DateTime)signature.SignDate,
                        RelatedCertificate = new CertificateInfo
                        {
                            SubjectName = signature.Signer,
                            Issuer = signature.Issuer,
                            ExpiresOn = (DateTime)signature.ExpireDate
                        }
                    };
                }
            }
            finally
            {
                CloseDoc(theDoc);
            }
        }

        public void Sign(string file, X509Certificate2 certificate, bool overwrite = true)
        {
            TDoc theDoc = OpenDoc(file);
            try
            {
                SignatureSet signSet = GetSignSet(theDoc);
                
                // Office asks the user for the certificate; the signature is kept only when made with the given one.
                Signature currentSig = signSet.Add();

                if (currentSig != null && !SignedWith(currentSig, certificate))
                    throw new InvalidOperationException("The document was signed with another certificate than the selected one.");
                if (currentSig != null)
                    signSet.Commit();
            }
            finally
            {
                CloseDoc(theDoc);
            }
        }

        private static bool SignedWith(Signature signature, X509Certificate2 certificate)
        {
            return string.Equals((string)signature.Details.GetCertificateDetail(CertificateDetail.certdetThumbprint),
                certificate.Thumbprint, StringComparison.OrdinalIgnoreCase);
        }

        public void Sign(IEnumerable<string> files, X509Certificate2 certificate, bool overwrite = true)
        {
            foreach (var file in files)
                Sign(file, certificate, overwrite);
        }

        public void ShowSystemCertWindow(string file, int signIndex, IntPtr parentWindow)
        {
            TDoc theDoc = OpenDoc(file);
            try
            {
                SignatureSet signSet = GetSignSet(theDoc);
                signSet.OfType<Signature>().ElementAt(signIndex).Details.ShowSignatureCertificate(parentWindow);
            }
            catch
            {
            }
            finally
            {
                CloseDoc(theDoc);
            }
        }

        ~AbstractOfficeSigner()
        {
            try
            {
                Dispose();
            }
            catch { }
        }
    }
}
