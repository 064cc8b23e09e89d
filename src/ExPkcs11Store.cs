/*
 * Loads a PKCS#11 library and captures the slots with a token present once, at construction; this
 * variant is marked Obsolete. It can log a user into one slot. GetCertificates pairs each X.509
 * certificate found with library info, the library path and token info. SetPrivateKey attaches the
 * matching key container from a fixed CSP name. Dispose closes every session on the captured
 * slots, including one left open by Login, then releases the library.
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
    [Obsolete]
    public sealed class ExPkcs11Store : IDisposable
    {
        private static readonly Pkcs11InteropFactories Factories = new Pkcs11InteropFactories();
        private IPkcs11Library _pkcs11;
        private ISession _session;
        /// <summary>
        /// Captured once, so tokens inserted or removed later are not reflected in this list.
        /// </summary>
        private readonly List<ISlot> _slots;
        private readonly string _libraryDll;

        public ExPkcs11Store(String dll)
        {
            _libraryDll = dll;
            _pkcs11 = Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, dll, AppType.MultiThreaded);
            _slots = _pkcs11.GetSlotList(SlotsType.WithTokenPresent);
            // Throws a plain Exception rather than TokenNotConnectedException when no slot has a
            // token.
            if (_slots == null || _slots.Count <= 0)
                throw new Exception("Token not found!");
        }

        /// <summary>
        /// Returns false for any failure, including a slot id not in the captured list (First
        /// throws) or a rejected PIN. On success the logged-in session is kept in _session until
        /// Dispose closes it.
        /// </summary>
        public Boolean Login(String pin, UInt64 slotId)
        {
            try {
                _session = _slots.First(s => s.SlotId == slotId).OpenSession(SessionType.ReadOnly);
                _session.Login(CKU.CKU_USER, pin);
                return true;
            } catch {
                return false;
            }
        }

        public IEnumerable<ExCertificateAndToken> GetCertificates()
        {
            foreach (var slot in _slots)
            {
                // Opens a separate session per slot, independent of any session created by Login.
                var session = slot.OpenSession(SessionType.ReadOnly);
                try
                {
                    var objectAttributes = new List<IObjectAttribute> {
                        Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
                        Factories.ObjectAttributeFactory.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509)
                    };

                    var objects = session.FindAllObjects(objectAttributes);

                    var attributesToRead = new List<CKA> { CKA.CKA_VALUE };

                    foreach (var objectId in objects)
                    {
                        var foundAttributes = session.GetAttributeValue(objectId, attributesToRead);

                        // Only CKA_VALUE was requested, so index 0 carries the DER-encoded
                        // certificate.
                        var certificate = new X509Certificate2(foundAttributes[0].GetValueAsByteArray());
                        yield return new ExCertificateAndToken(certificate, _pkcs11.GetInfo(), _libraryDll, slot.GetTokenInfo());
                    }
                }
                finally
                {
                    slot.CloseSession(session);
                }
            }
        }

        /// <summary>
        /// Same key lookup as in Pkcs11Store, but the provider name is fixed and the container name
        /// from GetContainerName is used exactly as returned.
        /// </summary>
        public void SetPrivateKey(X509Certificate2 cert)
        {
            // Thrown when crypt32 finds no provider key for the certificate's public key.
            if (!TryToSetContainer(cert.Handle))
                throw new InvalidOperationException("Could not find any key match with this public key!");

            var containerName = GetContainerName(cert.Handle);
            var parameters = new CspParameters(1, "eToken Base Cryptographic Provider", containerName, new CryptoKeySecurity(), IntPtr.Zero);
            // NoPrompt tells the provider not to show any user interface while the key container
            // is opened.
            parameters.Flags = CspProviderFlags.NoPrompt;
            var provider = new RSACryptoServiceProvider(parameters);
            cert.PrivateKey = provider;
        }

        [DllImport("crypt32.dll", CharSet = CharSet.None, ExactSpelling = false, SetLastError = true)]
        private static extern Boolean CryptFindCertificateKeyProvInfo(IntPtr certHandle, UInt32 dwFlags, IntPtr reserved);

        [DllImport("crypt32.dll", CharSet = CharSet.None, ExactSpelling = false, SetLastError = true)]
        private static extern Boolean CertGetCertificateContextProperty(IntPtr pCertContext, UInt32 dwPropId, IntPtr pvData, ref UInt32 pcbData);

        private Boolean TryToSetContainer(IntPtr certhandle)
        {
            return CryptFindCertificateKeyProvInfo(certhandle, 0, IntPtr.Zero);
        }

        /// <summary>
        /// Reads the container name with the size-then-data call pair and returns an empty string
        /// when the property can't be read.
        /// </summary>
        private String GetContainerName(IntPtr handle)
        {
            var bPointer = IntPtr.Zero;
            var containerName = String.Empty;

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

                // Zeroing after the free keeps the finally block from freeing the buffer again.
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
        /// Layout must match the native key provider info record field for field, since
        /// PtrToStructure reads it sequentially.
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

        public void Dispose()
        {
            if(_slots != null) 
                _slots.ForEach(s => s.CloseAllSessions());
            if (_pkcs11 != null) {
                _pkcs11.Dispose();
                // Nulled so a repeated Dispose skips releasing the library again.
                _pkcs11 = null;
            }
        }
    }
}
