/*
 * Serializable data for one user-defined trigger: an Id, a package path, and a list of
 * speaker-verification models, each an Id and path pair. Copy builds a new list of new SvModel
 * entries, so editing the copy leaves the original unchanged. AddSv refuses a model whose Id or
 * path is already present. RemoveSv drops every entry with a matching Id. Equality compares Id,
 * path and the SV list in order, so the same models listed in another order compare unequal.
 */
using MiteRia.DataTypes;
using MiteRia.Logger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace MiteRia.MultiPa
{
    /// <summary>
    /// Value-type Id and path pair. With XML serialization, both are written as attributes rather
    /// than child elements.
    /// </summary>
    [Serializable]
    public struct SvModel
    {
        [System.Xml.Serialization.XmlAttribute]
        public uint Id { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string Path { get; set; }

        public SvModel(uint _svModelIdentifier, string _svModelPath)
        {
            Id = _svModelIdentifier;
            Path = _svModelPath;
        }
    }

    /// <summary>
    /// Data structure representing configuration of the User Defined Trigger (UDT) and its associated Speaker Verification (SV) models.
    /// </summary>
    [Serializable]
    public class PaUdtConfiguration : IEquatable<PaUdtConfiguration>, IEqualityComparer<PaUdtConfiguration>
    {
        public uint Id { get; set; }
        public string Udt { get; set; }
        public List<SvModel> SvModels { get; set; }

        /// <summary>
        /// XML serialization needs a public parameterless constructor. This one leaves Udt and
        /// SvModels null until they are assigned.
        /// </summary>
        public PaUdtConfiguration()
        { }

        public PaUdtConfiguration(uint _id, string _udtPackagePath)
        {
            Id = _id;
            Udt = _udtPackagePath;
            SvModels = new List<SvModel>();
        }

        /// <summary>
        /// Creates a copy of the object.
        /// </summary>
        public PaUdtConfiguration Copy()
        {
            var copy = new PaUdtConfiguration();

            copy.Id = this.Id;
            // string.Copy throws ArgumentNullException for a null string, so Copy needs Udt and
            // every SV path to be set.
            copy.Udt = string.Copy(this.Udt);

            copy.SvModels = new List<SvModel>();
            foreach (var sv in SvModels)
            {
                copy.SvModels.Add(new SvModel(sv.Id, string.Copy(sv.Path)));
            }

            return copy;
        }

        /// <summary>
        /// Adds a new SV model to the UDT configuration.
        /// </summary>
        /// <param name="_svModelIdentifier">ID of the SV model.</param>
        /// <param name="_svModelPath">Path to the SV model file.</param>
        /// <returns>Status code.</returns>
        public MultiPaSetupErrorCodes AddSv(uint _svModelIdentifier, string _svModelPath)
        {
            // A duplicate is either an equal Id or an equal path (ordinal, case-sensitive). For
            // example, with (1, "a.bin") stored, AddSv(2, "a.bin") returns
            // MultiPaModelIdAlreadyInUse and adds nothing.
            if (SvModels.Any(model => model.Id.Equals(_svModelIdentifier) || model.Path.Equals(_svModelPath)))
            {
                AudioServiceLogger.Instance.LogMessage($"Sv model with id: { _svModelIdentifier} or path: { _svModelPath } already added", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return MultiPaSetupErrorCodes.MultiPaModelIdAlreadyInUse;
            }

            SvModels.Add(new SvModel(_svModelIdentifier, _svModelPath));

            AudioServiceLogger.Instance.LogMessage($"Sv model with id: {_svModelIdentifier} and path: {_svModelPath} added", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        /// <summary>
        /// Removes a SV model from the UDT configuration.
        /// </summary>
        /// <param name="_svId">ID of the SV model.</param>
        public void RemoveSv(uint _svId)
        {
            // RemoveAll returns the number removed, so an unknown Id changes nothing and is only
            // logged.
            if (SvModels.RemoveAll(sv => sv.Id.Equals(_svId)) > 0)
            {
                AudioServiceLogger.Instance.LogVerboseMessage($"Sv model with id: {_svId} removed.", ServiceLogComponentsMask.AudioService);
            }
            else
            {
                AudioServiceLogger.Instance.LogVerboseMessage($"Sv model with id: {_svId} not found.", ServiceLogComponentsMask.AudioService);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is PaUdtConfiguration udtConfig))
            {
                return false;
            }

            return Equals(udtConfig);
        }

        public override int GetHashCode()
        {
            return GetHashCode(this);
        }

        public bool Equals(PaUdtConfiguration _other)
        {
            // SequenceEqual compares SvModel structs field by field, in list order.
            return Id.Equals(_other.Id) && Udt.Equals(_other.Udt) && SvModels.SequenceEqual(_other.SvModels);
        }

        public bool Equals(PaUdtConfiguration x, PaUdtConfiguration y)
        {
            return x.Equals(y);
        }

        public int GetHashCode(PaUdtConfiguration obj)
        {
            // The hash is a sum: the Udt string hash plus each model's Id and path hash. For
            // example, models with Ids 1 and 2 add 3, plus both path hashes. The sum does not
            // depend on list order, so configurations that compare equal also hash equal.
            int hash = Udt.GetHashCode();

            foreach (var sv in SvModels)
            {
                hash += (int)sv.Id;
                hash += sv.Path.GetHashCode();
            }

            return hash;
        }
    }
}
