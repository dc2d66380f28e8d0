using MiteRia.Controllers;
using MiteRia.Controllers.RegistryControllers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiteRia.Dvd.Registry
{
   /// <summary>
   /// When passed registry key readers, load the DvdRegistryController with
   /// settings from the registry using the appropriate keys and values.
   /// </summary>
   public class DvdRegistryController : IDvdRegistryController
   {
      /// <summary>
      /// Member variable for reading the ioctl key, which has a driver name and
      /// timeout values.
      /// </summary>
      IRegistryReader m_ioctlRegistryReader;
      /// <summary>
      /// Member variable for reading the interface key, which has a
      /// driver location.
      /// </summary>
      IRegistryReader m_dvdInterfaceRegistryReader;
      /// <summary>
      /// Member variable for enumerating subkeys in the registry.
      /// </summary>
      IKeyRegistryEnumerator m_keyRegistryEnumerator;

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="_ioctlRegistryReader"> Placed as m_ioctlRegistryReader.
      ///    The driver name and timeout set in this reader will be accessible via
      ///    GetDetectorEngineDllPath and GetVerificationTimeout. </param>
      /// <param name="_dvdInterfaceRegistryReader"> Placed as m_dvdInterfaceRegistryReader.
      ///    The driver location set in this reader will be accessible via
      ///    GetDvdDllPath. </param>
      /// <param name="_keyRegistryEnumerator"> Placed as m_keyRegistryEnumerator.
      ///    Used by GetDetectorsKeys to list the detector subkeys. </param>
      public DvdRegistryController(
         IRegistryReader _ioctlRegistryReader,
         IRegistryReader _dvdInterfaceRegistryReader,
         IKeyRegistryEnumerator _keyRegistryEnumerator)
      {
         m_ioctlRegistryReader = _ioctlRegistryReader;
         m_dvdInterfaceRegistryReader = _dvdInterfaceRegistryReader;
         m_keyRegistryEnumerator = _keyRegistryEnumerator;
      }
      /// <summary>
      /// For the given detector, return the location of its dll.
      /// </summary>
      /// <param name="_detectorId"> The guid representing the detector group.</param>
      /// <returns> A fully qualified path name to a dll.</returns>
      public string GetDetectorEngineDllPath(Guid _detectorId)
      {
         // The "B" format gives the braced form, for example
         // {00000000-0000-0000-0000-000000000000}, so subkey names must be stored with braces to
         // be found.
         string detectorsSubKeyPath = DvdRegistryNodes.SwDetectorsSubkeyName + "\\" + _detectorId.ToString("B");
         // An empty string is returned when the value is absent, so callers must treat "" as no
         // engine path.
         return m_ioctlRegistryReader.GetRegistryKeyPathValue(
           DvdRegistryNodes.DetectorEngineDllPathName,
            "",
            detectorsSubKeyPath);
      }

      /// <summary>
      /// Reads the keys in the SwDetectors registry entry and parses them
      /// as Guids to get actual object GUIDs.
      /// </summary>
      /// <returns> A list of GUIDs specifying the detector groups used
      /// for verification. </returns>
      public List<Guid> GetDetectorsKeys()
      {
         List<Guid> guidList = new List<Guid>();
         // Subkeys that are not GUIDs are logged and skipped, so one bad entry never hides the
         // valid detector groups.
         foreach (string keyName in m_keyRegistryEnumerator.GetSubKeyList(DvdRegistryNodes.SwDetectorsSubkeyName))
         {
            Guid keyGuid;
            if (Guid.TryParse(keyName, out keyGuid))
            {
               guidList.Add(keyGuid);
            }
            else
            {
               Logger.AudioServiceLogger.Instance.LogErrorMessage($"Failed to parse subkey: {keyName} to guid.");
            }
         }
         // An empty subkey list gives an empty list, not an exception, and the log line then shows
         // nothing after the colon.
         Logger.AudioServiceLogger.Instance.LogVerboseMessage($"Read detectors keys: {String.Join(", ", guidList)}");
         return guidList;
      }

      /// <summary>
      /// Gets the verification timeout value in the driver timeout key used
      /// by the sandbox.
      /// </summary>
      /// <returns> The verification timeout value used by the sandbox. </returns>
      public uint GetVerificationTimeout()
      {
         // Used when the registry value is missing; the timeout unit is not set here and is
         // whatever the driver reads.
         uint defaultTimeout = 1000;
         // The value name keeps its registry spelling, so renaming the constant text would stop
         // the stored timeout being read.
         return m_ioctlRegistryReader.GetRegistryKeyValue<uint>(
            DvdRegistryNodes.VerificationTiemoutName,
            defaultTimeout,
            "");
      }

      /// <summary>
      /// Gets the driver name which is used by the sandbox to detect and read
      /// DVD parameters.
      /// </summary>
      /// <returns>The driver name to use for DVD.</returns>
      public string GetDvdDllPath()
      {
         // Empty subkey path reads the value straight from the interface key; "" is the fallback
         // when it is absent.
         return m_dvdInterfaceRegistryReader.GetRegistryKeyPathValue(
            DvdRegistryNodes.BaseDriverPathName,
            "",
            "");
      }
   }
}
