/*
 * Shared identity for requests: an application id and a sound description, with a request id
 * assigned later. Equality and hashing use only the application id and the description. As a
 * result, two requests that differ only in RequestId or in subclass compare equal.
 */
using System;
using MiteRia.Logger;
using FenmeDor.DataTypes;

namespace MiteRia.Aca.AcaRequest
{
    public abstract class AcaRequest : IAcaRequest
    {
        public abstract AcaStatus Start();
        public abstract AcaStatus Stop();
        public Guid AppId { get; }
        public AcaSoundDesc Description { get; }
        public uint RequestId { get; private set; }

        private string m_requestTypeName;

        protected AcaRequest(Guid                       _appId, 
                             AcaSoundDesc               _description,
                             string                     _requestTypeName)
        {
            AppId = _appId;
            Description = _description;
            m_requestTypeName = _requestTypeName;
        }

        /// <summary>
        /// The id is set after construction and takes no part in Equals or GetHashCode.
        /// </summary>
        public void SetRequestId(uint _id)
        {
            RequestId = _id;
        }

        public override bool Equals(object obj)
        {
            var item = obj as AcaRequest;

            if (item == null)
            {
                return false;
            }

            return (item.AppId == AppId && item.Description.Equals(Description));
        }

        public override int GetHashCode()
        {
            // Combines the same two fields that Equals compares, so equal requests get equal
            // hashes.
            return this.Description.GetHashCode()*50 - this.AppId.GetHashCode();
        }

        public override string ToString()
        {
            // Prints the id in hex after the type name, with the description on the next line. For
            // example, RequestId 26 appears as 0x1A.
            return string.Format("{2} id: 0x{0:X}\n{1}.",
                RequestId, Description, m_requestTypeName);
        }
    }
}
