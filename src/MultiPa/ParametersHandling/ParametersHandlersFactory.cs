/*
 * Finds a parameter's handler class through the MultiPaSetupParameterAttribute on its enum member,
 * creates it with the parameterless constructor, and returns a fresh instance. On any failure it
 * logs and returns null.
 */
using System;
using System.Diagnostics;
using System.Linq;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.MultiPa.ParametersHandling
{
    public static class ParametersHandlersFactory
    {
        public static MultiPaParameterHandler Get(MultiPaSetupParameter _parameter)
        {
            MultiPaParameterHandler parameterHandler = null;
            // Each ?. step yields null if the enum member or its attribute is missing, which leads
            // to the logged else branch.
            Type handlerType = (typeof(MultiPaSetupParameter).GetMember(_parameter.ToString()).FirstOrDefault()
                ?.GetCustomAttributes(typeof(MultiPaSetupParameterAttribute), true).FirstOrDefault()
                as MultiPaSetupParameterAttribute)?.HandlerType;

            if (handlerType != null)
            {
                try
                {
                    // The as cast yields null, with no log entry, if the attributed type is not a
                    // MultiPaParameterHandler.
                    parameterHandler = Activator.CreateInstance(handlerType) as MultiPaParameterHandler;
                }
                catch (Exception e)
                {
                    AudioServiceLogger.Instance.LogMessage("Failed to create handler for parameter: " + _parameter.ToString() + ".\n" + e,
                        EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                }
            }
            else
            {
                AudioServiceLogger.Instance.LogMessage("Failed to retrive handler for parameter: " + _parameter.ToString() + ".",
                    EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
            }

            return parameterHandler;
        }
    }
}
