namespace MiteRia.Dvd.Registry
{
   /// <summary>
   /// These constants are registry value and subkey names, so their text must match what is stored,
   /// spelling included.
   /// </summary>
   public class DvdRegistryNodes
   {
      // Ioctl driver registry keys. 
      /// <summary>
      /// This string is the driver name stored in the key:
      /// "HKEY_LOCAL_MACHINE\SOFTWARE\Intel\Audio\Installer\Intel® DVD Sandbox Driver 001 IOCTL".
      /// </summary>
      public const string DetectorEngineDllPathName = "DetEngineDllPath";
      /// <summary>
      /// This string is the subkey storing the detector group information under
      /// the key:
      /// "HKEY_LOCAL_MACHINE\SOFTWARE\Intel\Audio\Installer\Intel® DVD Sandbox Driver 001 IOCTL"
      /// </summary>
      public const string SwDetectorsSubkeyName = "SwDetectors";
      /// <summary>
      /// This string is the value stored in the key:
      /// "HKEY_LOCAL_MACHINE\SOFTWARE\Intel\Audio\Installer\Intel® DVD Sandbox Driver 001 IOCTL".
      /// The key contains information about timeout values for the driver 
      /// which is used by the sandbox.
      /// </summary>
      public const string VerificationTiemoutName = "ProcessingTiemout";

      // Interface driver registry keys.
      /// <summary>
      /// This string is the base driver path stored in the key:
      /// "HKEY_LOCAL_MACHINE\SOFTWARE\Intel\Audio\Installer\Intel® DVD Sandbox Driver 001 driver interface".
      /// </summary>
      public const string BaseDriverPathName = "BaseDriverPath";
   }
}
