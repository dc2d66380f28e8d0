using MiteRia.DataTypes;
using MiteRia.Logger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace MiteRia.MultiPa
{
    /// <summary>
    /// Per-assistant configuration holding a PDT flag and a list of UDTs, each with its own SV
    /// models.
    /// </summary>
    [Serializable]
    public class PaWovConfiguration : IEquatable<PaWovConfiguration>
    {
        public PersonalAssistant Assistant { get; set; }
        public bool Pdt { get; set; }
        public List<PaUdtConfiguration> Udt { get; set; }

        public PaWovConfiguration(PersonalAssistant _assistant)
        {
            Assistant = _assistant;
            Udt = new List<PaUdtConfiguration>();
        }
        /// <summary>
        /// Leaves Assistant and Udt null. Copy, the add and remove methods, and Equals need Udt to
        /// be set.
        /// </summary>
        public PaWovConfiguration()
        { }

        /// <summary>
        /// Creates a copy of the object.
        /// </summary>
        public PaWovConfiguration Copy()
        {
            var copy = new PaWovConfiguration();

            // The PersonalAssistant instance is shared with the original, while each UDT entry is
            // copied in depth.
            copy.Assistant = this.Assistant;
            copy.Pdt = this.Pdt;

            copy.Udt = new List<PaUdtConfiguration>();
            foreach (var udt in Udt)
            {
                copy.Udt.Add(udt.Copy());
            }

            return copy;
        }

        /// <summary>
        /// Adds a PDT to the PA's configuration.
        /// </summary>
        public void AddPdt()
        {
            Pdt = true;
        }

        /// <summary>
        /// Removes a PDT from the PA's configuration.
        /// </summary>
        public void RemovePdt()
        {
            Pdt = false;
        }

        /// <summary>
        /// Adds a new UDT to the PA's configuration.
        /// </summary>
        /// <param name="_udtId">Indentifier of the UDT.</param>
        /// <param name="_udtModelPath">Path to the UDT package.</param>
        public MultiPaSetupErrorCodes AddUdt(uint _udtId, string _udtModelPath)
        {
            // A UDT is refused if either its id or its package path is already registered.
            if (Udt.Any(model => model.Id.Equals(_udtId) || model.Udt.Equals(_udtModelPath)))
            {
                AudioServiceLogger.Instance.LogMessage($"Udt model with id: {_udtId} or path: {_udtModelPath} already registered.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return MultiPaSetupErrorCodes.MultiPaModelIdAlreadyInUse;
            }

            Udt.Add(new PaUdtConfiguration(_udtId, _udtModelPath));
            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        /// <summary>
        /// Removes a UDT from the PA's configuration.
        /// </summary>
        /// <param name="_udtId">Indentifier of the UDT.</param>
        public void RemoveUdt(uint _udtId)
        {
            if(Udt.RemoveAll(udt => udt.Id.Equals(_udtId)) > 0)
            {
                AudioServiceLogger.Instance.LogVerboseMessage($"Udt model with id: {_udtId} removed.", ServiceLogComponentsMask.AudioService);
            }
            else
            {
                AudioServiceLogger.Instance.LogVerboseMessage($"Udt model with id: {_udtId} not found.", ServiceLogComponentsMask.AudioService);
            }
        }

        /// <summary>
        /// Adds SV model to the givne UDT configuration.
        /// </summary>
        /// <param name="_udtId">ID of the UDT.</param>
        /// <param name="_svId">ID of the SV.</param>
        /// <param name="_svModelPath">Path to the SV model file.</param>
        /// <returns>Status code.</returns>
        public MultiPaSetupErrorCodes AddSv(uint _udtId, uint _svId, string _svModelPath)
        {
            // Only the first UDT with this id is used. AddUdt keeps ids unique.
            var udtConfig = Udt.FirstOrDefault(config => config.Id.Equals(_udtId));
            if (udtConfig != null)
            {
                return udtConfig.AddSv(_svId, _svModelPath);
            }
            else
            {
                // An SV can be registered only after its UDT has been added.
                return MultiPaSetupErrorCodes.MultiPaUdtModelNotRegistered;
            }
        }

        /// <summary>
        /// Removes SV model from the given UDT configuration.
        /// </summary>
        /// <param name="_udtId">ID of the UDT.</param>
        /// <param name="_svId">ID of the SV.</param>
        public void RemoveSv(uint _udtId, uint _svId)
        {
            // An unknown UDT id is ignored without a log entry.
            var udtConfig = Udt.FirstOrDefault(config => config.Id.Equals(_udtId));
            if (udtConfig != null)
            {
                udtConfig.RemoveSv(_svId);
            }
        }

        public bool Equals(PaWovConfiguration other)
        {
            // UDT order matters here, as it does for the SvModels comparison.
            return Udt.SequenceEqual(other.Udt) && Pdt.Equals(other.Pdt) && Assistant.Equals(other.Assistant);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is PaWovConfiguration paConfig))
            {
                return false;
            }

            return Equals(paConfig);
        }

        public override int GetHashCode()
        {
            return GetHashCode(this);
        }

        public int GetHashCode(PaWovConfiguration obj)
        {
            // Assistant is left out of the hash. Summing the UDT hashes makes the result
            // independent of UDT order.
            int hash = Pdt.GetHashCode();
            foreach (var udtModel in Udt)
            {
                hash += udtModel.GetHashCode();
            }

            return hash;
        }
    }
}
