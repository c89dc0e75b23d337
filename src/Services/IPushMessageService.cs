/*
 * Contract for the push connection: its status and each received message.
 */
namespace LoginService.Services
{
    public interface IPushMessageService
    {
        bool IsConnected { get; }

        event Action<OnPushMessageReceived>? OnPushMessageReceived;
    }
}
