/*
 * Opens a SignalR connection to the tenant's push hub as soon as it is constructed. Each
 * "pushMessageMethod" message is logged and then re-raised as the OnPushMessageReceived event. The
 * handler is registered before the start call, so messages arriving right after connecting reach
 * it. Starting is not awaited, so construction returns before the connection is up, and
 * IsConnected reports the live state.
 */
using Zalrorel.Client.LoginClient;
using Zalrorel.Client.LoginClient.Authentication;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Polly;

namespace LoginService.Services
{
    public class PushMessageService : IPushMessageService
    {
        private readonly IClientConfiguration _clientConfiguration;
        private readonly HubConnection _hubConnection;
        private readonly ILogger<PushMessageService> _logger;

        public PushMessageService(ILogger<PushMessageService> logger, IClientConfiguration clientConfiguration)
        {
            _logger = logger;
            _clientConfiguration = clientConfiguration;

            // Automatic reconnect applies only after a connection has once been established; a
            // failed initial start is handled by Start_.
            _hubConnection = new HubConnectionBuilder()
                .WithUrl(clientConfiguration.PushMessageHubUri)
                .WithAutomaticReconnect()
                .Build();

            _hubConnection.On<PushMessage>("pushMessageMethod", pm =>
            {
                _logger.LogInformation($"Received push message on connection '{_hubConnection.ConnectionId} => {pm?.Message} from source {pm?.Source}");

                // The event runs on the hub's callback, and without subscribers the message is
                // only logged.
                OnPushMessageReceived?.Invoke(new OnPushMessageReceived { PushMessage = pm });
            });

            // Because nothing awaits this, IsConnected can be false immediately after
            // construction.
            Start_();
        }

        public bool IsConnected => _hubConnection?.State == HubConnectionState.Connected;

        public event Action<OnPushMessageReceived>? OnPushMessageReceived;

        private async void Start_()
        {
            // The async policy awaits each start, so a failed one is retried once; a start that still
            // fails is logged here, as nothing waits for this method.
            try
            {
                // Only HttpRequestException triggers a retry; any other failure goes straight to
                // the catch.
                await Policy.Handle<HttpRequestException>()
                    .RetryAsync()
                    .ExecuteAsync(async () =>
                    {
                        _logger.LogInformation($"Starting hub connection service '{_clientConfiguration.PushMessageHubUri}' with connection Id '{_hubConnection.ConnectionId}'");

                        await _hubConnection.StartAsync();
                    });
            }
            catch (Exception x)
            {
                _logger.LogError(x, $"Could not start hub connection service '{_clientConfiguration.PushMessageHubUri}'");
            }
        }

        private async void Stop_()
        {
            _logger.LogInformation($"Disposing push message hub connection '{_hubConnection.ConnectionId}'");

            // Disposing stops the connection, after which no further push messages are delivered.
            await _hubConnection.DisposeAsync();
        }
    }
}
