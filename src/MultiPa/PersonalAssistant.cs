using System;

namespace MiteRia.MultiPa
{
    /// <summary>
    /// Represents a personal assistant.
    /// </summary>

    [Serializable]
    public class PersonalAssistant : IEquatable<PersonalAssistant>
    {
        public static readonly Guid AutoSubscribeGuid = new Guid("129D5A86-D243-4CA4-A7B1-746B2DAEF8AA");
        public static readonly PersonalAssistant HwkwsAssistant = new PersonalAssistant(new Guid("F87777A4-D34C-4C47-8E4B-45ED03E61AB0"), "HwKws");

        /// <summary>
        /// Subscribing with this id subscribes the HWKWS assistant on behalf of another assistant,
        /// so it can be removed again when that assistant leaves.
        /// </summary>
        public static readonly Guid AutoSubscribedHwkwsGuid = new Guid("4C1F5E2B-7A3D-4F0E-9B66-2D8A1C07E5B3");

        /// <summary>
        /// Id and Acronym feed Equals and GetHashCode. Changing either on an instance used as a
        /// dictionary key, as in MultiPaModelsExplorer, loses that entry.
        /// </summary>
        public Guid Id { get; set; }
        public string Acronym { get; set; }

        /// <summary>
        /// True for an assistant the service subscribed itself rather than a client.
        /// </summary>
        public bool IsAutoSubscribed { get; set; }

        public PersonalAssistant(Guid _guid, string _acronym)
        {
            Id = _guid;
            Acronym = _acronym;
        }
        public PersonalAssistant()
        {
        }

        /// <summary>
        /// Returns the output pin identifier associated with the assistant.
        /// </summary>
        public uint GetOutPinId()
        {
            // HW KWS maps to output pin 1 and every other assistant to pin 2.
            return IsHwKws() ? 0x1u : 0x2;
        }

        /// <summary>
        /// Determines if the assistant is HW KWS or regular speech recognition.
        /// </summary>
        public bool IsHwKws()
        {
            // Only the Id is compared, so any acronym paired with the HW KWS id counts.
            return Id.Equals(HwkwsAssistant.Id);
        }

        public bool Equals(PersonalAssistant _other)
        {
            return Id.Equals(_other.Id)
                && Acronym.Equals(_other.Acronym);
        }

        public override bool Equals(object _other)
        {
            return _other is PersonalAssistant && Equals((PersonalAssistant)_other);
        }

        public override string ToString()
        {
            return $"Assistant Id: {Id}, acronym: {Acronym}.";
        }

        public override int GetHashCode()
        {
            // Hashing the ToString text covers both Id and Acronym, which matches what Equals
            // compares.
            return ToString().GetHashCode();
        }
    }
}
