/*
 * Read-only connection, busy and login status of a network client, plus an InstanceId.
 */
namespace ComponentPro.Net
{
    public interface INetClient
    {
        int InstanceId { get; }
        bool IsConnected { get; }
        bool IsBusy { get; }
        bool IsAuthenticated { get; }
        string ServerName { get; }
        int ServerPort { get; }
        string UserName { get; }
    }
}
