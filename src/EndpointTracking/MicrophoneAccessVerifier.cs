/*
 * Reads the machine-wide microphone consent setting and counts any value other than Deny, in any
 * case, as access granted. A missing key, a missing value and a read failure all count as granted
 * too.
 */
namespace MiteRia.EndpointTracking
{
    using System;
    using Microsoft.Win32;
    using MiteRia.Logger;

    /// <summary>
    /// Reads the system's microphone privacy setting (the capability consent store); access is
    /// granted unless the setting says Deny.
    /// </summary>
    public class MicrophoneAccessVerifier : IMicrophoneAccessVerifier
    {
        private const string m_consentStorePath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\microphone";

        public event EventHandler<bool> OnPermissionChanged;

        public bool GetMicrophoneAccessibility()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(m_consentStorePath, false))
                {
                    // key is null when the subkey is absent, and GetValue gives null for a missing
                    // or non-string value, so all of these compare unequal to Deny and count as
                    // accessible.
                    bool accessible = !string.Equals(key?.GetValue("Value") as string, "Deny", StringComparison.OrdinalIgnoreCase);
                    AudioServiceLogger.Instance.LogVerboseMessage($"Microphone access: {accessible}.");
                    return accessible;
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogWarningMessage($"Could not read microphone access setting: {e.Message}");
                // A failed read grants access; only the warning above records it.
                return true;
            }
        }

        public void Dispose()
        {
            // Clearing the event drops every subscriber's handler.
            OnPermissionChanged = null;
        }
    }
}
