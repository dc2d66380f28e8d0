/*
 * Holds one configuration record and turns it into a flat byte layout of three GUIDs, a 64-bit
 * length, then the raw data. The constructor fills Length from the data array, and ToByteArray
 * writes the fields in that fixed order. The file path and MD5 string appear only in ToString and
 * are not serialised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MiteRia.DataTypes.DvTypes
{
    public struct DvConfigEntry
    {
        public Guid SubstageId { get; set; }
        public Guid VaVendorId { get; set; }
        public Guid VaPhraseId { get; set; }
        public UInt64 Length { get; set; }
        public byte[] ConfigData { get; set; }
        public string ConfigDataFilePath { get; set; }
        public string BlobMd5 { get; set; }

        public DvConfigEntry(Guid _substageId, Guid _vendorId, Guid _phraseId, byte[] _configData, string _configDataFilePath, string _blobMd5)
        {
            SubstageId = _substageId;
            VaVendorId = _vendorId;
            VaPhraseId = _phraseId;
            // Reading _configData.Length means a null data array throws here.
            Length = (UInt64)_configData.Length;
            ConfigData = _configData;
            ConfigDataFilePath = _configDataFilePath;
            BlobMd5 = _blobMd5;
        }

        public byte[] ToByteArray()
        {
            var configEntryByteArray = new List<byte>();

            configEntryByteArray.AddRange(SubstageId.ToByteArray());
            configEntryByteArray.AddRange(VaVendorId.ToByteArray());
            configEntryByteArray.AddRange(VaPhraseId.ToByteArray());
            // Length is written as stored, not recomputed from ConfigData, in BitConverter's
            // machine byte order; for 10 data bytes the record is 16+16+16+8+10 = 66 bytes.
            configEntryByteArray.AddRange(BitConverter.GetBytes(Length));
            configEntryByteArray.AddRange(ConfigData);

            return configEntryByteArray.ToArray();
        }

        public override string ToString()
        {
            return
                $"{nameof(DvConfigEntry)}:" +
                $"\n\tSubstage id: {SubstageId}" +
                $"\n\tVendor id: {VaVendorId}" +
                $"\n\tPhrase id: {VaPhraseId}" +
                $"\n\tData length: {Length}" +
                $"\n\tConfig data file path: {ConfigDataFilePath}" +
                $"\n\tBlob's MD5: {BlobMd5}";
        }
    }
}
