/*
 * Reports whether a process with the given id is running.
 */
namespace MiteRia.Proxy.ClientsCleaner
{
    public interface IProcessWrapper
    {
        bool IsProcessRunning(uint _clientPid);
    }
}
