/*
 * Logical request for sounds other than AcaContext; it adds only the type name that ToString
 * shows.
 */
using MiteRia.Aca.DataTypes;
using System;

namespace MiteRia.Aca.AcaRequest
{
	public class AcaSoundRequest : AcaLogicalRequest
	{
		public AcaSoundRequest(Guid _appId, Guid _moduleId, Guid _soundId) 
            : base(_appId, _moduleId, _soundId, "AcaSoundRequest")
		{
		}
	}
}
