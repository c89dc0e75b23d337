/*
 * Shows the user message from an auth answer, translated for the current auth method.
 * OnInitializedAsync fetches the localization service. OnParametersSetAsync runs after it and
 * again on each new set of parameters from the parent. It builds a localized copy of the message
 * and stores that copy under LastError in browser local storage, or clears the copy when the
 * message or method path is missing. BuildRenderTree draws a single paragraph whose CSS class
 * follows the message type.
 */
using Blazored.LocalStorage;
using Zalrorel.Client.LoginClient.Authentication;
using Zalrorel.Client.LoginClient.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace LoginService.Pages
	{
	public class AuthMessage : ComponentBase
		{
	    [Parameter]
	    public UserMessage? Message { get; set; }

		[Parameter]
		public String? SelectedMethodAndPath { get; set; }

        [Inject]
		public LocalizationServiceFactory LocalizationServiceFactory { get; set; } = default!;

        [Inject]
		public ILocalStorageService LocalStore { get; set; } = default!;

		[Inject]
		public ILogger<AuthMessage> Logger { get; set; } = default!;

		public ILocalizationService LocalizationService { get; set; } = default!;

		/// <summary>
		/// Rendered in place of Message; when it is null, nothing is drawn.
		/// </summary>
		UserMessage? LocalizedMessage { get; set; }

        protected override async Task OnInitializedAsync()
			{
			this.Logger.LogWarning("AuthMessage:OnInitializedAsync '" + this.Message + "'");
			this.LocalizationService = await this.LocalizationServiceFactory.GetLocalizationService();
			}

		protected override async Task OnParametersSetAsync()
			{
			Logger.LogWarning("AuthMessage:OnParametersSetAsync '" + this.Message + "'");

			// Both values are needed: the method path selects the localization and the message
			// supplies the source text. Only Message is translated; the detail and incident id are
			// copied as they are.
			if (this.Message != null && this.SelectedMethodAndPath != null)
				{
				// Translate failure messages. We only do this when we have received them.
				this.LocalizedMessage = new UserMessage
					{
					MessageType = this.Message.MessageType,
					Message = this.LocalizationService.GetLocalizedAuthMethodMessage(new AuthMethod(this.SelectedMethodAndPath), this.Message.Message),
					DetailedMessage = this.Message.DetailedMessage,
					IncidentId = this.Message.IncidentId
					};

				this.Logger.LogWarning($"Server authenticate returned message '{this.LocalizedMessage}'");

				// This will notify the Method view that *something* has happened
				await this.LocalStore.SetItemAsync("LastError", this.LocalizedMessage);
				}
			else
				{
				// Clearing the copy removes an earlier message when a later round returns none.
				this.LocalizedMessage = null;			
				}
			}

		protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
			{
			if (LocalizedMessage != null)
				{
				// Any type not listed falls into the default branch and renders with the
				// information style.
				switch (LocalizedMessage.MessageType)
					{
					default:
					case UserMessageType.Information:
						__builder.OpenElement(9, "p");
						__builder.AddAttribute(10, "class", "user-message-info");
						__builder.AddContent(11, LocalizedMessage.Message);
						__builder.CloseElement();
						break;

					case UserMessageType.Warning:
						__builder.OpenElement(0, "p");
						__builder.AddAttribute(1, "class", "user-message-warning");
						__builder.AddContent(2, LocalizedMessage.Message);
						__builder.CloseElement();
						break;

					case UserMessageType.Error:
						__builder.OpenElement(3, "p");
						__builder.AddAttribute(4, "class", "user-message-error");
						__builder.AddContent(5, LocalizedMessage.Message);
						__builder.CloseElement();
						break;

					case UserMessageType.Success:
						__builder.OpenElement(6, "p");
						__builder.AddAttribute(7, "class", "user-message-success");
						__builder.AddContent(8, LocalizedMessage.Message);
						__builder.CloseElement();
						break;
					}
				}
			}
		}
	}
