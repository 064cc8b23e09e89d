/*
 * Describes one configured token library as an XML-serialisable record and lazily opens a
 * Pkcs11Store for it. Signer loads the whole list through Deserialize and reads Store whenever it
 * queries tokens. Signer calls Dispose to release the store, and a later Store access opens a new
 * one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SignerLib
{
    [Serializable]
    public class SupportedToken : IDisposable
    {
        [XmlElement("DllName")] public string Dll;
        [XmlElement("CSPName")] public string CSP;
        [XmlElement("Manufacturer")] public string Manufacturer;

        [XmlIgnore]
        private Pkcs11Store _store;
        [XmlIgnore]
        public Pkcs11Store Store
        {
            // Built from the three configured fields on first access and cached until Dispose.
            get { return _store ?? (_store = new Pkcs11Store(Dll, CSP, Manufacturer)); }
        }

        public void Dispose()
        {
            if (_store == null) return;
            _store.Dispose();
            _store = null;
        }

        /// <summary>
        /// Overwrites the target file with the list as XML, with each token's fields under the
        /// DllName, CSPName and Manufacturer elements.
        /// </summary>
        internal static void Serialize(List<SupportedToken> tokens, string file)
        {
            var serializer = new XmlSerializer(typeof(List<SupportedToken>));
            using (var writer = new StreamWriter(file))
            {
                serializer.Serialize(writer, tokens);
                writer.Close();
            }
        }

        /// <summary>
        /// Throws if the file is absent or its XML does not match the list shape.
        /// </summary>
        internal static List<SupportedToken> Deserialize(string file)
        {
            var serializer = new XmlSerializer(typeof(List<SupportedToken>));
            List<SupportedToken> list;
            using (var reader = new StreamReader(file))
            {
                list = (List<SupportedToken>)serializer.Deserialize(reader);
                reader.Close();
            }
            return list;
        }
    }
}
