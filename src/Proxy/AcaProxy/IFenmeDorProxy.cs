using FenmeDor.DataTypes;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace MiteRia.Proxy.AcaProxy
{
    /// <summary>
    /// Managed surface for the native detection library. Most calls return a raw AcaStatus code as
    /// uint.
    /// </summary>
    public interface IFenmeDorProxy
    {
        /**
          @fn uint32_t ACADetectorGetCaps(_Inout_ AcaSoundList* acaIpSoundList)
          @brief Retrieves the supported capability details of the internal pipleine
          @param[in] acaIpSoundList pointer to structure which contains sound id, type, version
          @return #AcaStatus
          */
        uint ACADetectorGetCaps(ref AcaSoundList _acaIpSoundList);

        /**
          @fn ACARegisterNotificationHandle ( Guid app, HANDLE eventHandle)
          @brief Register for notification from ACA user mode driver
          @param[in] app application guid
          @param[in] eventHandle event handle
          @return #AcaStatus
          */
        uint ACARegisterNotificationHandle(Guid _appId, IntPtr _eventHandle);


        /**
          @fn ACAUnregisterNotificationHandle ( Guid app)
          @brief Un-Register for notification from ACA user mode driver
          @param[in] app application guid
          @return #AcaStatus
          */
        uint ACAUnregisterNotificationHandle(Guid _appId);

        /*

         @fn uint32_t ACAStartSoundDetect(
         Guid app,                // Application Id
         Guid module,              // Module id of soundid
         Guid soundId,              // Guid representing detected sound type
         AcaPolicy* policy,           // Polocy which represents Frequency and duration
         uint32_t * requestId         //  Outparameter which represents a request to the pipeline
         )
         */
        uint ACAStartSoundDetect(Guid _appId, Guid _moduleId, Guid _soundId, AcaPolicy _policy, ref uint _requestId);

        /**
          @fn  ACAStopSoundDetect ( Guid app, uint32_t ReqId)
          @brief Function to stop detection. Checks if the applciation has originated this request and accordinly stops the detection
          @param[in] app application id which requests detection
          @param[in] ReqId request id which originated a start detection request
          @return #NONE
          */
        void ACAStopSoundDetect(Guid _appId, UInt32 _requestId);


        /**
         * @brief Set parameter for a module located in the ACA IP
         *
         * Thread-safe API (changing a parameter from multiple apps)
         *
         * @param _appId GUID of the connected application
         * @param _moduleId GUID of the module that the param belongs to (@see AcaModules)
         * @param _paramId Id of the param to be changed
         * @param _paramValue Pointer to the param memory buffer
         * @param _paramSize Size of the param buffer
         *
         * @returns ACA_STATUS_SUCCESS if successful, and error otherwise.
         **/
        uint ACASetIpParam(Guid _appId, Guid _moduleId, uint _paramId, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] _paramValue, uint _paramSize);

        /**
         * @brief Get parameter of a module, located in the ACA IP
         *
         * Thread-safe API (changing a parameter from multiple apps)
         *
         * @param _appId GUID of the connected application
         * @param _moduleId GUID of the module that the param belongs to (@see AcaModules)
         * @param _paramId Id of the param to be changed
         * @param _paramValue Out - pointer to the param memory buffer
         * @param _paramSize In/Out - size of the param buffer
         *
         * @returns ACA_STATUS_SUCCESS if successful, and error otherwise.
         **/
        uint ACAGetIpParam(Guid _appId, Guid _moduleId, uint _paramId, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] ref byte[] _paramValue, ref uint _paramSize);

        /*

         @fn uint32_t ACAContextQuery(
          Guid application,              // Guid of the application which initiated the detection
          uint32_t requestId,            //  request id from the application
           ACADetection *ret_buf)       //  Pointer to  a struct with sound type data

        */
        uint ACAContextQuery(Guid _appId, ref AcaDetection _acaDetection);

        /*

        @brief Gets the version of the ACA.

        @param[in]  _Out_ major The ACA API major version.
        @param[in]  _Out_ minor The ACA API minor version.
         */

        void GetAcaApiVersion(out uint _major, out uint _minor);
    }
}
