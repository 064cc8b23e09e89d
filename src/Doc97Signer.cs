/*
 * Adapts Word automation to the abstract signer. It starts one Word application on demand and
 * keeps it, reuses a document already open in it or else opens the file, and hands that document's
 * Signatures collection to the base class. The base class calls OpenDoc first, then GetSignSet
 * and, when removing signatures, SaveDoc, with CloseDoc in its finally block. Dispose quits Word
 * and clears the cached application so later use starts a new instance.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using System;
using System.Reflection;

namespace SignerLib
{
    /// <summary>
    /// Wraps the Word 97-2003 Automation library to allow interoperability between 
    /// SignerLib and it.
    /// </summary>
    internal class Doc97Signer : AbstractOfficeSigner<_Application, Document>
    {
        /// <summary>
        /// Creates the application on first access and caches it in the base class field; once
        /// _theApp is reset to null, the next access starts a fresh Word instance.
        /// </summary>
        protected override _Application TheApp => _theApp ?? (_theApp = new ApplicationClass());

        public override void Dispose()
        {
            // Quits only when an instance exists, so a second Dispose, as from the base finalizer,
            // does nothing.
            if (_theApp != null)
            {
                _theApp.Quit(Missing.Value, Missing.Value, Missing.Value);
                _theApp = null;
            }
        }

        protected override Document OpenDoc(string file)
        {
            try
            {
                // Uses exact string equality on FullName, so a path differing only in case or form
                // opens the file again.
                foreach (Document doc in TheApp.Documents)
                    if (doc.FullName == file)
                        return doc;
            } catch (System.Runtime.InteropServices.COMException)
            {
                // Dropping the cached application makes the Open call below go through TheApp,
                // which starts a new Word instance.
                _theApp = null;
            } catch (InvalidCastException)
            {
                _theApp = null;
            }

            return TheApp.Documents.Open(file,
                                        Missing.Value,
                                        Missing.Value,
                                        Missing.Value,
                                        Missing.Value,
                                        Missing.Value,
                                        Missing.Value,
                                        Missing.Value,
                                        Missing.Value,
                                        Missing.Value,
                                        Missing.Value,
                                        Missing.Value,
                                        Missing.Value,
                                        Missing.Value,
                                        Missing.Value,
                                        Missing.Value);
        }

        protected override void CloseDoc(Document theDoc)
        {
            theDoc.Close(Missing.Value, Missing.Value, Missing.Value);
        }

        protected override SignatureSet GetSignSet(Document theDoc)
        {
            return theDoc.Signatures;
        }

        protected override void SaveDoc(Document theDoc)
        {
            theDoc.Save();
        }
    }
}
