/*
 * Adapts Excel automation to the abstract signer. It starts one Excel application on demand,
 * returns a workbook already open in it when the full name matches, or else opens the file, and
 * exposes the workbook's Signatures to the base class. The base class opens, reads or changes the
 * signatures, saves when needed and closes. Unlike the Word adapter, a COM failure while scanning
 * open workbooks is not caught here and reaches the caller.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System.Reflection;

namespace SignerLib
{
    /// <summary>
    /// Wraps the Excel 97 Automation library to allow interoperability between 
    /// SignerLib and it.
    /// </summary>
    internal class Excel97Signer : AbstractOfficeSigner<_Application, Workbook>
    {
        /// <summary>
        /// Caches the application in the shared base field; after Dispose clears it, the next
        /// access starts a new Excel instance.
        /// </summary>
        protected override _Application TheApp => _theApp ?? (_theApp = new ApplicationClass());

        protected override Workbook OpenDoc(string file)
        {
            // Uses exact string comparison, so a path differing only in case opens a second copy.
            foreach (Workbook workBook in TheApp.Workbooks)
                if (workBook.FullName == file)
                    return workBook;

            // Missing.Value leaves every optional Open argument at Excel's default.
            return TheApp.Workbooks.Open(file,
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

        protected override void CloseDoc(Workbook theDoc)
        {
            theDoc.Close(Missing.Value, Missing.Value, Missing.Value);
        }

        protected override SignatureSet GetSignSet(Workbook theDoc)
        {
            return theDoc.Signatures;
        }

        protected override void SaveDoc(Workbook theDoc)
        {
            theDoc.Save();
        }

        public override void Dispose()
        {
            // The null check and reset make repeated Dispose calls, including the one from the
            // base finalizer, harmless.
            if(_theApp != null)
            {
                _theApp.Quit();
                _theApp = null;
            }
        }
    }
}
