using System.Collections.Generic;

namespace MiteRia.Aca.AcaDetectorDll
{
    /// <summary>
    /// Owns the detector library wrappers, keyed by module ID, and loads newly found libraries on
    /// demand.
    /// </summary>
    public interface IAcaDetectorDllClientManager
    {
        /// <summary>
        ///  Returns the named client wrapper.
        ///  If wrapper can't be found for the given module ID, function return null.
        /// </summary>
        /// <param name="_guid"> The module ID. </param>
        /// <returns>IAcaDetectorDllClientWrapper</returns>
        IAcaDetectorDllClientWrapper GetClientWrapper(System.Guid _guid);
        /// <summary>
        ///  Returns the list of client wrappers.
        ///  If list is empty, function return empty non-null list.
        /// </summary>
        /// <returns>List of IAcaDetectorDllClientWrapper</returns>
        List<IAcaDetectorDllClientWrapper> GetClientWrappers();

        /// <summary>
        /// Load newly discovered client wrappers.
        /// </summary>
        /// <returns>True if method successfully load and initialize all new dlls and client wrappers</returns>
        bool LoadClientWrappers();
    }
}
