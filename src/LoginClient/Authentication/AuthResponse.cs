namespace Zalrorel.Client.LoginClient.Authentication
{
    /// <summary>
    /// The model sent to the login service's auth endpoint and returned by it, one per round trip.
    /// </summary>
    public class AuthResponse
    {
        public string? SelectedMethodAndPath { get; set; }

        public bool Cancel { get; set; }

        public string? StartupParams { get; set; }

        public UserMessage? Message { get; set; }

        public List<AuthAttribute>? ChallengeAttributes { get; set; }

        public AuthState AuthState { get; set; }

        public bool PollServer { get; set; }

        public bool LaunchExternal { get; set; }

        public string? LaunchUri { get; set; }

        /// <summary>
        /// WebAuthn options as JSON, for the browser to sign in with an existing credential.
        /// </summary>
        public string? FidoLoginChallenge { get; set; }

        /// <summary>
        /// WebAuthn options as JSON, for the browser to create a credential.
        /// </summary>
        public string? FidoAttestationChallenge { get; set; }

        /// <summary>
        /// The browser's credential as JSON, answering either challenge.
        /// </summary>
        public string? FidoAnswer { get; set; }
    }

    public class AuthAttribute
    {
        public string Name { get; set; } = default!;

        public string? Value { get; set; }

        public bool Persisted { get; set; }

        public string? ValidationError { get; set; }
    }

    public enum AuthState
    {
        Ok,
        Started,
        AuthMethodList,
        Success,
        FedSuccess,
        Restart,
        Failure,
        ErrorPlugin,
        TransactionFailed
    }

    public enum UserMessageType
    {
        Information,
        Warning,
        Error,
        Success
    }

    public class UserMessage
    {
        public UserMessageType MessageType { get; set; }

        public string? Message { get; set; }

        public string? DetailedMessage { get; set; }

        public string? IncidentId { get; set; }

        public override string ToString() => $"{MessageType}: {Message}";
    }

    public class PushMessage
    {
        public string? Message { get; set; }

        public string? Source { get; set; }
    }

    /// <summary>
    /// A method and its path as the address names it, such as "bankid/other"; the method is the
    /// first segment.
    /// </summary>
    public class AuthMethod
    {
        public AuthMethod(string? selectedMethodAndPath)
        {
            Id = selectedMethodAndPath?.Split('/', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        }

        public string? Id { get; }
    }
}
