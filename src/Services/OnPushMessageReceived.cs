/*
 * Event payload carrying the possibly null PushMessage from the hub.
 */
using Zalrorel.Client.LoginClient.Authentication;

namespace LoginService.Services
{
    public class OnPushMessageReceived
    {
        public PushMessage? PushMessage { get; set; }
    }
}
