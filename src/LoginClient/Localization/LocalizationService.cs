/*
 * Turns sign-in methods, form attributes and server messages into display texts by building a key
 * and looking it up in one string table. Method texts use keys of the form method-{id}-{name}, and
 * attribute texts use {attribute name}-{suffix}. Server messages use
 * method-{id}-message-{message}; for example, message wrong on method pwd reads
 * method-pwd-message-wrong. A missing key gives an empty string, except for a server message,
 * which falls back to the message itself.
 */
using Zalrorel.Client.LoginClient.Authentication;

namespace Zalrorel.Client.LoginClient.Localization
{
    public interface ILocalizationService
    {
        string GetString(string key);

        string GetString(string key, string fallback);

        string GetMethodTitle(AuthMethod method);

        string GetMethodSubTitle(AuthMethod method);

        string GetMethodBackButton(AuthMethod method);

        string GetMethodSubmitButton(AuthMethod method);

        string GetMethodCancelButton(AuthMethod method);

        string GetMethodInfoDescription(AuthMethod method);

        string GetMethodInfoUri(AuthMethod method);

        string GetMethodInfoUriText(AuthMethod method);

        string GetAttributeInputType(AuthMethod method, AuthAttribute attribute);

        string GetAttributeName(AuthMethod method, AuthAttribute attribute);

        string GetAttributePlaceHolder(AuthMethod method, AuthAttribute attribute);

        string GetLocalizedAuthMethodMessage(AuthMethod method, string? message);
    }

    /// <summary>
    /// Looks texts up in one flat table of keys (the key scheme is in the README); a missing text is
    /// empty unless the caller gives a fallback.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        /// <summary>
        /// Only read here. When no language file loads, the factory passes an empty table, so every
        /// lookup then gives its fallback.
        /// </summary>
        private readonly Dictionary<string, string> _texts;

        public LocalizationService(Dictionary<string, string> texts)
        {
            _texts = texts;
        }

        /// <summary>
        /// The empty fallback makes a missing key render as nothing rather than as the key.
        /// </summary>
        public string GetString(string key) => GetString(key, string.Empty);

        /// <summary>
        /// A null key makes the dictionary throw ArgumentNullException.
        /// </summary>
        public string GetString(string key, string fallback) => _texts.TryGetValue(key, out var text) ? text : fallback;

        /// <summary>
        /// With method id pwd this reads method-pwd-title. An AuthMethod with no id reads
        /// method--title, which is normally absent and so gives an empty string.
        /// </summary>
        public string GetMethodTitle(AuthMethod method) => GetMethodString(method, "title");

        public string GetMethodSubTitle(AuthMethod method) => GetMethodString(method, "subtitle");

        public string GetMethodBackButton(AuthMethod method) => GetMethodString(method, "back");

        public string GetMethodSubmitButton(AuthMethod method) => GetMethodString(method, "submit");

        public string GetMethodCancelButton(AuthMethod method) => GetMethodString(method, "cancel");

        public string GetMethodInfoDescription(AuthMethod method) => GetMethodString(method, "info-description");

        public string GetMethodInfoUri(AuthMethod method) => GetMethodString(method, "info-uri");

        public string GetMethodInfoUriText(AuthMethod method) => GetMethodString(method, "info-uri-text");

        /// <summary>
        /// The method takes no part in attribute keys, so an attribute has one text across all
        /// methods. For example, attr-pwd-username looks up attr-pwd-username-type.
        /// </summary>
        public string GetAttributeInputType(AuthMethod method, AuthAttribute attribute) => GetString($"{attribute.Name}-type");

        public string GetAttributeName(AuthMethod method, AuthAttribute attribute) => GetString($"{attribute.Name}-name");

        public string GetAttributePlaceHolder(AuthMethod method, AuthAttribute attribute) => GetString($"{attribute.Name}-placeholder");

        /// <summary>
        /// A server message is a key under its method; one with no text is shown as it came.
        /// </summary>
        public string GetLocalizedAuthMethodMessage(AuthMethod method, string? message) =>
            string.IsNullOrEmpty(message) ? string.Empty : GetString($"method-{method.Id}-message-{message}", message);

        /// <summary>
        /// Shared by the method text getters: id bankid with name submit gives the key
        /// method-bankid-submit.
        /// </summary>
        private string GetMethodString(AuthMethod method, string name) => GetString($"method-{method.Id}-{name}");
    }
}
