/*
 * Snapshot of one token's fields and its PKCS#11 library's descriptive fields, copied at
 * construction and formatted for display by ToString.
 */
using System;
using System.Text;
using Net.Pkcs11Interop.HighLevelAPI;

namespace SignerLib
{
    public class TokenAndLibraryInfo
    {
        public String HardwareVersion;
        public String FirmwareVersion;
        public String CryptokiVersion;
        public String LibraryVersion;
        public String Manufacturer;
        public String LibraryName;
        public String Serial;
        public String Label;
        public Int32 SlotId;

        internal TokenAndLibraryInfo(ITokenInfo tokenInfo, ILibraryInfo libInfo)
        {
            HardwareVersion = tokenInfo.HardwareVersion;
            FirmwareVersion = tokenInfo.FirmwareVersion;
            CryptokiVersion = libInfo.CryptokiVersion;
            LibraryVersion = libInfo.LibraryVersion;
            LibraryName = libInfo.LibraryDescription;
            Manufacturer = tokenInfo.ManufacturerId;
            Label = tokenInfo.Label;
            Serial = tokenInfo.SerialNumber;
            // Explicit narrowing cast; outside a checked context an out-of-range slot id is
            // truncated rather than throwing.
            SlotId = (Int32)tokenInfo.SlotId;
        }

        /// <summary>
        /// Builds a multi-line summary with one field group per line, each line ending in a
        /// newline.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendFormat("Label: {0} [On Slot {1}]", Label, SlotId);
            builder.AppendLine();
            // NUL characters are trimmed from both ends of manufacturer, serial and library name.
            // Label is printed as stored, and a null value in any of the trimmed fields throws.
            builder.AppendFormat("Manufacturer: {0}", Manufacturer.Trim(new[] { '\0' }));
            builder.AppendLine();
            builder.AppendFormat("Serial: {0}", Serial.Trim(new[] { '\0' }));
            builder.AppendLine();
            builder.AppendFormat("Library: {0} [{1}]", LibraryName.Trim(new[] { '\0' }), LibraryVersion);
            builder.AppendLine();
            builder.AppendFormat("H/w: {0}, F/w: {1}", HardwareVersion, FirmwareVersion);
            builder.AppendLine();

            builder.AppendFormat("Cryptoki: {0}", CryptokiVersion);
            builder.AppendLine();
            return builder.ToString();
        }
        
    }
}
