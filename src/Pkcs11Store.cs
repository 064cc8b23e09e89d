/*
 * Finds X.509 certificates on PKCS#11 tokens through one vendor library and binds each one to its
 * private key in a Windows CSP. GetTokenInfo and GetCertificates both walk the slots from
 * GetSlots. GetCertificates opens one session per slot to search for certificate objects.
 * SetPrivateKey works only through crypt32 on the certificate context: it asks Windows to locate
 * the key, reads the container name, then attaches an RSA provider. The PKCS#11 library stays
 * loaded until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace SignerLib
{
    public sealed class Pkcs11Store : IDisposable
    {
        /// <summary>
        /// Starts as a NullLogger so every Log call below works before any real logger is assigned.
        /// </summary>
        public ILogger Logger = new NullLogger();
        private readonly string _cspName;
        private readonly string _manufacturer;
        private static readonly Pkcs11InteropFactories Factories = new Pkcs11InteropFactories();
        private readonly IPkcs11Library _pkcs11;


        public Pkcs11Store(string dll, string cspName, String manufacturer)
        {
            try
            {
                _pkcs11 = Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, dll, AppType.MultiThreaded);
            }
            catch (UnmanagedException e) // library not installed: reported as before, so callers skip it
            {
                throw new DllNotFoundException(e.Message, e);
            }
            _cspName = cspName;
            // Lowercased once so GetTokenInfo can compare it case-insensitively against lowercased
            // manufacturer IDs; a null manufacturer throws here.
            _manufacturer = manufacturer.ToLower();
        }

        /// <summary>
        /// Lazy iterator: slots are listed, and TokenNotConnectedException is thrown, only when
        /// enumeration starts, not when this method is called.
        /// </summary>
        public IEnumerable<TokenAndLibraryInfo> GetTokenInfo()
        {
            foreach (var slot in GetSlots())
            {
                Logger.Log("[{1}] Getting token info for slot {0}", slot.SlotId, _manufacturer);
                ITokenInfo tokenInfo;
                try
                {
                    tokenInfo = slot.GetTokenInfo();
                }
                catch (Pkcs11Exception ex)
                {
                    Logger.LogError(ex, string.Format("Slot:{0}, Manufacturer:{1}", slot, _manufacturer));
                    // A slot whose token info can't be read is logged and skipped, so one failing
                    // slot does not end the enumeration.
                    continue;
                }

                Logger.Log("Found info registered manufacturer:{0}, library gathered:{1}...", _manufacturer, tokenInfo.ManufacturerId.ToLower());
                // Substring match: a registered manufacturer "abc" accepts a token reporting "ABC
                // Corp" because both sides are lowercased. Library info is fetched again for each
                // matching token.
                if (tokenInfo.ManufacturerId.ToLower().Contains(_manufacturer))
                    yield return new TokenAndLibraryInfo(tokenInfo, _pkcs11.GetInfo());
            }
        }

        /// <summary>
        /// Unlike GetTokenInfo, this returns certificates from every slot regardless of
        /// manufacturer. Each slot's session stays open while the caller consumes that slot's
        /// certificates and is closed after the last one, or when the caller stops early or a
        /// step throws.
        /// </summary>
        public IEnumerable<CertificateAndToken> GetCertificates()
        {
            Logger.Log("[{0}] Getting Certificates....", _manufacturer);

            //Iterate over all slots
            foreach (var slot in GetSlots())
            {
                //Open session
                var session = slot.OpenSession(SessionType.ReadOnly);
                try
                {
                    //Lists PKCS#11 objects on smart card
                    var objectAttributes = new List<IObjectAttribute>();
                    // Both attributes must match, so only X.509 certificate objects are returned.
                    objectAttributes.Add(Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE));
                    objectAttributes.Add(Factories.ObjectAttributeFactory.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509));

                    var objects = session.FindAllObjects(objectAttributes);

                    //Lists actual attributes we are interesed with
                    var attributesToRead = new List<CKA> { CKA.CKA_VALUE };

                    //Just loop thought PKCS#11 objects we found on card
                    foreach (var objectId in objects)
                    {
                        // Only CKA_VALUE was requested, so index 0 holds the certificate's DER bytes
                        // that the X509Certificate2 constructor parses.
                        var foundAttributes = session.GetAttributeValue(objectId, attributesToRead);

                        var certificate = new X509Certificate2(foundAttributes[0].GetValueAsByteArray());
                        yield return new CertificateAndToken(certificate, new TokenAndLibraryInfo(slot.GetTokenInfo(), _pkcs11.GetInfo()));
                    }
                }
                finally
                {
                    slot.CloseSession(session);
                }
            }
        }

        /// <summary>
        /// Lists only slots with a token present. A null or empty list becomes
        /// TokenNotConnectedException, so callers see one exception type for a missing token.
        /// </summary>
        private IEnumerable<ISlot> GetSlots()
        {
            var slots = _pkcs11.GetSlotList(SlotsType.WithTokenPresent);
            Logger.Log("[{1}] Slot count is {0}", slots == null ? "NULL" : slots.Count.ToString(), _manufacturer);
            if (slots == null || slots.Count <= 0)
                throw new TokenNotConnectedException();
            return slots;
        }

        /// <summary>
        /// Binds the certificate to its private key on the token so later signing through the
        /// certificate uses that key. The steps must run in order: the key search stores provider
        /// info on the certificate context, and GetContainerName then reads it.
        /// </summary>
        public void SetPrivateKey(X509Certificate2 certificate)
        {
            //Private anahtar varsa yeniden aramaya gerek yok. 
            if (certificate.PrivateKey != null)
            {
                Logger.Log("Private key was already set. Skipping");
                return;
            }
            Logger.Log("[{0}] Setting private key..", _manufacturer);
            // Fails when no installed provider holds a key matching the certificate's public key.
            if (!TryToSetContainer(certificate.Handle))
                throw new TokenNotConnectedException();

            var containerName = GetContainerName(certificate.Handle);
            // An empty name means the provider info property could not be read from the
            // certificate context.
            if (containerName == String.Empty)
                throw new TokenNotConnectedException();

            // Uses provider type 1, the CSP name given to the constructor and the container found
            // above.
            var parameters = new CspParameters(1, _cspName, containerName, new CryptoKeySecurity(), IntPtr.Zero);
            var provider = new RSACryptoServiceProvider(parameters);
            certificate.PrivateKey = provider;
        }

        public void Dispose()
        {
            Logger.Log("[{0}] Disposing [Pkcs11Store]...", _manufacturer);
            _pkcs11.Dispose();
        }

        [DllImport("crypt32.dll", CharSet = CharSet.None, ExactSpelling = false, SetLastError = true)]
        private static extern Boolean CryptFindCertificateKeyProvInfo(IntPtr certHandle, UInt32 dwFlags, IntPtr reserved);

        [DllImport("crypt32.dll", CharSet = CharSet.None, ExactSpelling = false, SetLastError = true)]
        private static extern Boolean CertGetCertificateContextProperty(IntPtr pCertContext, UInt32 dwPropId, IntPtr pvData, ref UInt32 pcbData);

        /// <summary>
        /// Asks crypt32 to search the installed providers for a key pair matching the certificate's
        /// public key; on success the provider info is attached to the certificate context.
        /// </summary>
        private bool TryToSetContainer(IntPtr certhandle)
        {
            return CryptFindCertificateKeyProvInfo(certhandle, 0, IntPtr.Zero);
        }

        /// <summary>
        /// Two-call pattern: the first call passes a null buffer and only reports the needed size
        /// in cbData. The second call fills a buffer of that size, which is then read as
        /// CryptKeyProviderInfo.
        /// </summary>
        private string GetContainerName(IntPtr handle)
        {
            IntPtr bPointer = IntPtr.Zero;
            string containerName = string.Empty;

            try
            {
                uint cbData = 0;
                if (!CertGetCertificateContextProperty(handle, 2, IntPtr.Zero, ref cbData))
                {
                    return string.Empty;
                }
                bPointer = Marshal.AllocHGlobal((int)cbData);
                if (CertGetCertificateContextProperty(handle, 2, bPointer, ref cbData))
                {
                    var cryptKeyProviderInfo = (CryptKeyProviderInfo)Marshal.PtrToStructure(bPointer, typeof(CryptKeyProviderInfo));
                    containerName = cryptKeyProviderInfo.pwszContainerName;
                }

                // Freed and zeroed here so the finally block, which covers early returns and
                // exceptions, does not free it twice.
                if (bPointer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(bPointer);
                    bPointer = IntPtr.Zero;
                }
            }
            finally
            {
                if (bPointer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(bPointer);
                }
            }

            return containerName;
        }

        /// <summary>
        /// Field order and types mirror the native key provider info record read from the
        /// certificate context. PtrToStructure maps the fields in sequence, so reordering or
        /// retyping them breaks the read.
        /// </summary>
        private struct CryptKeyProviderInfo
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwszContainerName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwszProvName;
            public uint dwProvType;
            public uint dwFlags;
            public uint cProvParam;
            public IntPtr rgProvParam;
            public uint dwKeySpec;
        }
    }
}
