/*
 * Common shape of a feature: a name, an initialize and uninitialize pair, and a delegate looked up
 * per core event type.
 */
namespace MiteRia.Feature
{
    using System;
    using MiteRia.Core.DataTypes;

    public interface IFeature
    {
        string Name { get; }
        void Initialize();
        void Uninitialize();
        Action<object> GetFunctionDelegate(CoreEventType _eventType); 
    }  
}
