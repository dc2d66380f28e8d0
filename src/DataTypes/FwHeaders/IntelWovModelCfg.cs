using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MiteRia.Misc;
using MiteRia.Misc.DirectoryExplorer;
using MiteRia.MultiPa;

namespace MiteRia.DataTypes.FwHeaders
{
    /// <summary>
    /// One assistant model's settings; ToByteArray gives 12 bytes: ModelId, KpdSensitivity,
    /// KpBufOutPin, each a 4-byte uint in machine byte order.
    /// </summary>
    public class IntelWovModelCfg : IEquatable<IntelWovModelCfg>
    {
        #region Properties

        /// <summary>
        /// Uniwue Model Id
        /// </summary>
        public uint ModelId { get; set; }

        /// <summary>
        /// Fixed point Kpd Sensitivity
        /// </summary>
        public uint KpdSensitivity { get; set; }

        /// <summary>
        /// Floating point Kpd Sensitivity
        /// </summary>
        public float KpdSensitivityFloat { get; }

        /// <summary>
        /// Key phrase detector output pin
        /// </summary>
        public uint KpBufOutPin { get; set; }

        /// <summary>
        /// Model's personal assistant
        /// </summary>
        public PersonalAssistant Assistant { get; private set; }

        public string ModelFilePath { get; private set; }

        #endregion

        public IntelWovModelCfg()
        {
        }

        /// <summary>
        /// Constructor setting computed params from SVE based on HMM Model type.
        /// Param computation is done in subclasses
        /// </summary>
        /// <param name="_thresholdFilePath">Path to threshold file</param>
        /// <param name="_modelId">Unique id</param>
        /// <param name="_modelFilePath">Path to model file</param>
        public IntelWovModelCfg(PersonalAssistant _assistant, string _thresholdFilePath, uint _modelId, string _modelFilePath)
        {
            //Set probvided parameters
            ModelId = _modelId;
            // The float threshold is kept for display while the fixed-point form is what gets
            // serialised.
            KpdSensitivityFloat = ModelsDirectoryExplorer.ReadThresholdFromFile(_thresholdFilePath);
            KpdSensitivity = ConversionHelper.ToFixed(KpdSensitivityFloat);
            //Set parameters computed with knowledge of HmmType
            KpBufOutPin = _assistant.GetOutPinId();
            Assistant = _assistant;
            ModelFilePath = _modelFilePath;
        }

        /// <summary>
        /// Create byte array out of class properties defined in this class
        /// </summary>
        /// <returns></returns>
        public byte[] ToByteArray()
        {
            // Field order here is the wire order inside the multi-model header; reordering changes
            // the layout the firmware reads.
            List<byte> toReturn= new List<byte>();
            toReturn.AddRange(BitConverter.GetBytes(ModelId));
            toReturn.AddRange(BitConverter.GetBytes(KpdSensitivity));
            toReturn.AddRange(BitConverter.GetBytes(KpBufOutPin));
            return toReturn.ToArray();
        }

        public override string ToString()
        {
            var toReturn = new StringBuilder("IntelWovModelCfg:\n");
            toReturn.AppendLine($"\tAssistant: {Assistant}");
            toReturn.AppendLine("\tModelFilePath: " + ModelFilePath);
            toReturn.AppendLine($"\tModelId: {ModelId}");
            toReturn.AppendLine($"\tKpdSensitivity: {KpdSensitivity} ({KpdSensitivityFloat})");
            toReturn.Append($"\tKpBufOutPin: {KpBufOutPin}");
            return toReturn.ToString();

        }

        /// <summary>
        /// Compares only the three serialised fields; Assistant and ModelFilePath are ignored. A
        /// null _other throws.
        /// </summary>
        public bool Equals(IntelWovModelCfg _other)
        {
            return ModelId.Equals(_other.ModelId) && KpdSensitivity.Equals(_other.KpdSensitivity) && KpBufOutPin.Equals(_other.KpBufOutPin);
        }
    }
}
