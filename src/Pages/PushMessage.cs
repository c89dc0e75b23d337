/*
 * Component that shows the latest message pushed by the login service as a paragraph with class
 * push-message. On initialization it loads the shared texts and subscribes to the push service's
 * event. Each message is localized against the method taken from SelectedMethodAndPath and
 * replaces the previous text. Dispose removes the handler again.
 */
using Zalrorel.Client.LoginClient.Authentication;
using Zalrorel.Client.LoginClient.Localization;
using LoginService.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace LoginService.Pages
	{
	/// <summary>
	/// Shows the latest message that the login service pushed on the hub, localized for the method.
	/// </summary>
	public class PushMessage : ComponentBase, IDisposable
		{
		[Parameter]
		public String? SelectedMethodAndPath { get; set; }

		[Inject]
		public IPushMessageService PushMessageService { get; set; } = default!;

		[Inject]
		public LocalizationServiceFactory LocalizationServiceFactory { get; set; } = default!;

		[Inject]
		public ILogger<PushMessage> Logger { get; set; } = default!;

		public ILocalizationService LocalizationService { get; set; } = default!;

		String? LocalizedMessage { get; set; }

		protected override async Task OnInitializedAsync()
			{
			this.LocalizationService = await this.LocalizationServiceFactory.GetLocalizationService();
			// The subscription comes after the texts load, so LocalizationService is always set
			// when the handler runs. A message pushed before this point is not shown.
			this.PushMessageService.OnPushMessageReceived += this.OnPushMessageReceived_;
			}

		private void OnPushMessageReceived_(OnPushMessageReceived received)
			{
			this.Logger.LogInformation($"PushMessage received '{received.PushMessage?.Message}'");
			// With bankid/other and message signing, the key is method-bankid-message-signing. A
			// null or empty message gives an empty text, which removes the paragraph.
			this.LocalizedMessage = this.LocalizationService.GetLocalizedAuthMethodMessage(new AuthMethod(this.SelectedMethodAndPath), received.PushMessage?.Message);

			// Raised on the hub's receive path, so the render goes through the dispatcher.
			_ = this.InvokeAsync(this.StateHasChanged);
			}

		public void Dispose()
			{
			this.PushMessageService.OnPushMessageReceived -= this.OnPushMessageReceived_;
			}

		protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
			{
			if (!String.IsNullOrEmpty(this.LocalizedMessage))
				{
				__builder.OpenElement(0, "p");
				__builder.AddAttribute(1, "class", "push-message");
				__builder.AddContent(2, this.LocalizedMessage);
				__builder.CloseElement();
				}
			}
		}
	}
