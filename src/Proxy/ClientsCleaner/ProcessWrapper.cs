/*
 * Reports whether a process id currently names a running process, using Process.GetProcessById and
 * logging each id that is not found.
 */
using System;
using System.Diagnostics;
using MiteRia.Logger;

namespace MiteRia.Proxy.ClientsCleaner
{
    public class ProcessWrapper : IProcessWrapper
    {
        public bool IsProcessRunning(uint _clientPid)
        {
            try
            {
                // The returned Process is not used. The call matters only because it throws
                // ArgumentException when no process with that id is running.
                Process p = Process.GetProcessById((int)_clientPid);
            }
            catch (ArgumentException)
            {
                AudioServiceLogger.Instance.LogInfoMessage(
                    string.Format("Process with PID {0} not running.", _clientPid),
                    ServiceLogComponentsMask.AudioService);

                return false;
            }

            return true;
        }
    }
}
