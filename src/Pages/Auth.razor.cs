/*
 * Drives a multi-step login form for the auth method named in the route. Each round sends the
 * current AuthResponse, holding the user's attribute values, through AuthService.AuthAsync and
 * redraws the form from the attributes that come back. OnInitializedAsync sets up a one-shot poll
 * timer and the localization service before the first round, which alone carries the startup
 * parameters. Later rounds come from the submit button, the cancel and back links, or the timer
 * while answers ask for polling. After each round the method id is stored in browser local
 * storage, focus moves to the first text or password input, and the router service gets the auth
 * state.
 */
using Blazored.LocalStorage;
using Common;
using Zalrorel.Client.LoginClient;
using Zalrorel.Client.LoginClient.Authentication;
using Zalrorel.Client.LoginClient.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using LoginService.Services;

namespace LoginService.Pages
	{
	/// <summary>
	/// The catch-all parameter takes the whole rest of the path after auth/, slashes included, so a
	/// method and any sub-path arrive in SelectedMethodAndPath as one string.
	/// </summary>
	[Route("auth/{*SelectedMethodAndPath}")]
	[DynamicLayout]
	public class Auth : ComponentBase, IDisposable
		{
		[Parameter]
		public String? SelectedMethodAndPath { get; set; }

		[Inject]
		public ILogger<Auth> Logger { get; set; } = default!;

		[Inject]
		public IJSRuntime JsRuntime { get; set; } = default!;

		[Inject]
		public IClientConfiguration ClientConfiguration { get; set; } = default!;

		[Inject]
		public LocalizationServiceFactory LocalizationServiceFactory { get; set; } = default!;

		/// <summary>
		/// Not injected: it is set in OnInitializedAsync, and Blazor can render once that method
		/// first yields, before it is set. LoadingMessage is the only text property that copes with
		/// null, and it is the only one read while AuthModel is still null.
		/// </summary>
		public ILocalizationService LocalizationService { get; set; } = default!;

		[Inject]
		public IAuthRouterService AuthRouterService { get; set; } = default!;

		[Inject]
		public IAuthService AuthService { get; set; } = default!;

		[Inject]
		public NavigationManager NavigationManager { get; set; } = default!;

		[Inject]
		public ILocalStorageService LocalStore { get; set; } = default!;

		/// <summary>
		/// One-shot timer because AutoReset is off. Each elapse runs a single poll round, and
		/// AuthenticateEx starts it again only when that round's answer still has PollServer set.
		/// </summary>
		public System.Timers.Timer PollTimer = default!;

		/// <summary>
		/// Holds both the request and the latest answer. The inputs bind to this object's
		/// ChallengeAttributes, and the same object is sent as the next request, so typed values
		/// travel back to the server.
		/// </summary>
		public AuthResponse? AuthModel { get; set; }
		/// <summary>
		/// Set at the start of every round and cleared only by a round that ends without polling.
		/// It disables the submit button, so the button stays disabled for the whole of a polling
		/// sequence.
		/// </summary>
		public bool InProgress { get; set; }

		public String LoadingMessage => LocalizationService?.GetString("auth-loading-message", "Loading...") ?? "Loading...";

		public String RememberMeMessage => LocalizationService.GetString("auth-form-remember-me", "Remember me");

		/// <summary>
		/// Each text property builds a fresh AuthMethod from the route string and asks the
		/// localization service for that method's text. BuildRenderTree hides the back link, cancel
		/// button or submit button when its text is empty.
		/// </summary>
		public String SubTitle => LocalizationService.GetMethodSubTitle(new(SelectedMethodAndPath));

		public String Title => LocalizationService.GetMethodTitle(new(SelectedMethodAndPath));

		public String BackLinkText => LocalizationService.GetMethodBackButton(new(SelectedMethodAndPath));

		public String SubmitButton => LocalizationService.GetMethodSubmitButton(new(SelectedMethodAndPath));

		public String CancelButton => LocalizationService.GetMethodCancelButton(new(SelectedMethodAndPath));

		public String InfoDescription => LocalizationService.GetMethodInfoDescription(new(SelectedMethodAndPath));

		public String InfoUrl => LocalizationService.GetMethodInfoUri(new(SelectedMethodAndPath));

		public String InfoUrlText => LocalizationService.GetMethodInfoUriText(new(SelectedMethodAndPath));

		private String GetAttributeInputType(AuthAttribute attribute) => LocalizationService.GetAttributeInputType(new(SelectedMethodAndPath), attribute);

		private String GetAttributeName(AuthAttribute attribute) => LocalizationService.GetAttributeName(new(SelectedMethodAndPath), attribute);

		/// <summary>
		/// For image attributes, Value holds an id. The client configuration turns it into a
		/// relative request URI and then an absolute path, which is used as the img src.
		/// </summary>
		public String GetUrlAttributeValue(AuthAttribute attribute)
			{
			var id = attribute.Value;
			Console.WriteLine("GetUrlAttributeValue " + id);
			return ClientConfiguration.GetRelativeRequestUri(id).ToAbsolutePath();
			}

		public String GetAttributePlaceHolder(AuthAttribute attribute) => LocalizationService.GetAttributePlaceHolder(new(SelectedMethodAndPath), attribute);

		private String GetAttributeValidationError(AuthAttribute attribute) => LocalizationService.GetLocalizedAuthMethodMessage(new(SelectedMethodAndPath), attribute.ValidationError);

		protected override async Task OnInitializedAsync()
			{
			// The interval comes from configuration. The timer is created one-shot and disabled,
			// and only AuthenticateEx starts it, when an answer asks for polling.
			this.PollTimer = new System.Timers.Timer(ClientConfiguration.AuthPollIntervalMilliseconds);
			this.PollTimer.Elapsed += this.PollTimerExpired_;
			this.PollTimer.AutoReset = false;
			this.PollTimer.Enabled = false;

			// This must finish before the first round, because AuthenticateEx requests a redraw
			// that reads the localized titles and button texts.
			this.LocalizationService = await this.LocalizationServiceFactory.GetLocalizationService();

			// The first round carries the configured startup parameters; every later call passes
			// null.
			await this.AuthenticateEx(false, ClientConfiguration.StartupParams);
			}

		/// <summary>
		/// async void because Timers.Timer raises Elapsed from a pool thread and cannot await a
		/// handler; the poll runs on the renderer's dispatcher, and its exceptions go to the
		/// renderer as those of an event handler do.
		/// </summary>
		private async void PollTimerExpired_(Object? sender, System.Timers.ElapsedEventArgs e)
			{
			try
				{
				await this.InvokeAsync(() => this.AuthenticateEx(false, null));
				}
			catch (Exception x)
				{
				await this.DispatchExceptionAsync(x);
				}
			}

		/// <summary>
		/// Leaving the page ends polling; a poll answer still on its way re-arms a timer that no
		/// longer calls back.
		/// </summary>
		public void Dispose()
			{
			this.PollTimer.Elapsed -= this.PollTimerExpired_;
			this.PollTimer.Stop();
			}

		/// <summary>
		/// Stops polling, then sends one round with Cancel set. The stored method is removed only
		/// after that round returns, which also undoes the SetItem that the round itself just made
		/// for this method.
		/// </summary>
		private async void Cancel()
			{
			this.PollTimer.Stop();
			this.InProgress = false;
			await this.AuthenticateEx(true, null);

			// Cancel cancels everything:
			await this.LocalStore.RemoveItemAsync("last-login-method");
			}

		/// <summary>
		/// Runs the same steps as Cancel and then navigates to the base path. Because the stored
		/// method is removed before navigating, the new page load finds no last-login-method entry.
		/// </summary>
		private async void Back()
			{
			this.PollTimer.Stop();
			this.InProgress = false;
			await this.AuthenticateEx(true, null);

			// Cancel cancels everything:
			await this.LocalStore.RemoveItemAsync("last-login-method");

			// Also trigger a new login attempt which will start the auth from scratch
			this.NavigationManager.NavigateTo("");
			}

		/// <summary>
		/// Bound to the submit button. It runs a plain round with no cancel flag and no startup
		/// parameters, sending whatever the inputs have written into AuthModel's attributes.
		/// </summary>
		public async Task Authenticate() => await this.AuthenticateEx(false, null);

		/// <summary>
		/// Runs one round trip: fills the request fields on AuthModel and replaces it with the
		/// answer. When HandleFidoCommands reports true, it sends one more round, and that later
		/// answer drives storage, navigation, polling, focus and routing.
		/// </summary>
		private async Task AuthenticateEx(Boolean cancel, String? startupParams)
			{
			this.InProgress = true;

			// Created only on the first round. Later rounds reuse the previous answer, so its
			// attributes, with the user's input, go back with the request.
			this.AuthModel ??= new();
			this.AuthModel.SelectedMethodAndPath = this.SelectedMethodAndPath;
			this.AuthModel.Cancel = cancel;
			this.AuthModel.StartupParams = startupParams;
			// The request never carries the message from the previous answer.
			this.AuthModel.Message = null;

			this.AuthModel = await this.AuthService.AuthAsync(this.AuthModel);

			// The answer must carry an attribute list and a method path before anything is stored
			// or redrawn. The render tree reads a null attribute list as still loading.
			DesignByContract.Requires<ArgumentException>(this.AuthModel.ChallengeAttributes != null);
			DesignByContract.Requires<ArgumentException>(this.AuthModel.SelectedMethodAndPath != null);

			this.Logger.LogWarning($"AuthState:{this.AuthModel.AuthState} PollServer:{this.AuthModel.PollServer}");

			// When the FIDO handler returns true, the model it was given is sent once more, and
			// only that second answer is used below.
			if (await this.AuthService.HandleFidoCommands(this.AuthModel))
				{
				this.AuthModel = await this.AuthService.AuthAsync(this.AuthModel);
				}

			// Requests a redraw with the new answer's attributes ahead of the focus call below,
			// which looks up an input by id in the page.
			this.StateHasChanged();

			// Built from the route string rather than from the answer, so the stored id is always
			// the method in the current URL.
			var abstractMethod = new AuthMethod(this.SelectedMethodAndPath);

			// This tells the browser to remember the selected method so it can be auto-selected next time
			await this.LocalStore.SetItemAsStringAsync("last-login-method", abstractMethod.Id);

			// For an external launch, the stored choice is dropped again and the browser does a
			// full page load of LaunchUri. LaunchUri must be set whenever LaunchExternal is; the
			// steps below still run afterwards.
			if (this.AuthModel.LaunchExternal)
				{
				await this.LocalStore.RemoveItemAsync("last-login-method"); // Remove any previous setting

				this.NavigationManager.NavigateTo(this.AuthModel.LaunchUri!, true);
				}

			// Polling re-arms the one-shot timer for exactly one more round, and InProgress stays
			// true.
			if (this.AuthModel.PollServer)
				{
				this.PollTimer.Enabled = true;
				this.PollTimer.Start();
				}
			else
				{
				// Stopping here also disarms a timer that an earlier polling round had started.
				this.PollTimer.Stop();
				this.InProgress = false;
				}

			await this.SetFocusOnFirstVisibleInput(this.AuthModel);

			// Only the returned flag is used here, and only for logging.
			var redirecting = AuthRouterService.HandleAuthState(this.AuthModel.AuthState);

			this.Logger.LogInformation($"Redirecting:{redirecting}");
			}

		/// <summary>
		/// Picks the first attribute whose localized type is text or password and calls the page
		/// script blazorFocusElement with its name, which the render tree uses as the input id.
		/// Hidden, image and button attributes are passed over, and nothing is called when no
		/// attribute matches.
		/// </summary>
		private async Task SetFocusOnFirstVisibleInput(AuthResponse response)
			{
			var attribute = response.ChallengeAttributes?.FirstOrDefault((e) => this.GetAttributeInputType(e) == "text" || this.GetAttributeInputType(e) == "password");

			if (attribute != null)
				{
				await this.JsRuntime.InvokeVoidAsync("blazorFocusElement", attribute.Name);
				}
			}

		/// <summary>
		/// Either Enter key calls the page script blazorFocusNextInput with the submit button's id;
		/// the key press itself sends no round.
		/// </summary>
		public async Task OnKeyPress(KeyboardEventArgs e)
			{
			if (e.Code == "Enter" || e.Code == "NumpadEnter")
				{
				await this.JsRuntime.InvokeVoidAsync("blazorFocusNextInput", "auth.submitButton");
				}
			}

		/// <summary>
		/// Only these three attribute names get a remember-me checkbox next to their input.
		/// </summary>
		private bool CanBePersisted(string attributeName) => attributeName == "attr-pwd-username" || attributeName == "attr-bankid-pnr" || attributeName == "attr-fido2-username";

		#region UI Render Tree
		/// <summary>
		/// Builds the markup by hand. Each call site has a fixed sequence number that the renderer
		/// uses to match elements between renders, so the loop below reuses the same numbers for
		/// every attribute.
		/// </summary>
		protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
			{
			// AuthModel is created empty when the first request is sent, and has no attributes until
			// the first AuthAsync answer arrives, so only the loading text is shown during startup.
			if (AuthModel?.ChallengeAttributes == null)
				{
				__builder.OpenElement(0, "p");
				__builder.OpenElement(1, "em");
				__builder.AddContent(2, this.LoadingMessage);
				__builder.CloseElement(); // em
				__builder.CloseElement(); // p
				return;
				}
			__builder.OpenElement(3, "div");
			__builder.AddAttribute(4, "class", "auth-form-panel");

			// form panel
			__builder.OpenElement(5, "div");
			__builder.AddAttribute(6, "class", "auth-form-content");

			__builder.OpenElement(7, "div");
			__builder.AddAttribute(8, "class", "form-header-panel");
			// The href is a placeholder, and its default navigation is prevented, so a click only
			// runs Back.
			if (!string.IsNullOrEmpty(this.BackLinkText))
				{
				__builder.OpenElement(9, "a");
				__builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.Back));
				__builder.AddEventPreventDefaultAttribute(11, "onclick", true);
				__builder.AddAttribute(12, "href", "about:blank");
				__builder.AddContent(13, this.BackLinkText);
				__builder.CloseElement(); // a
				}

			__builder.OpenElement(14, "h1");
			__builder.AddContent(15, this.Title);
			__builder.CloseElement(); // h1

			__builder.AddMarkupContent(16, "\r\n                ");
			__builder.OpenElement(17, "h2");
			__builder.AddContent(18, this.SubTitle);
			__builder.CloseElement(); // h2
			__builder.CloseElement(); // header

			__builder.AddMarkupContent(19, "\r\n            ");
			__builder.OpenElement(20, "div");
			__builder.AddAttribute(21, "class", "form-group-panel");
			// ChallengeAttributes was checked for null at the top of this method.
			foreach (var attribute in AuthModel.ChallengeAttributes!)
				{
				var inputType = this.GetAttributeInputType(attribute);

				__builder.OpenElement(22, "div");
				__builder.AddAttribute(23, "class", "form-inputs");

				// The localized input type chooses the markup. Any other type still gets an empty
				// form-inputs div.
				switch (inputType)
					{
					case "text":
					case "password":
						__builder.OpenElement(24, "label");
						__builder.AddAttribute(25, "for", attribute.Name);
						__builder.AddContent(26, this.GetAttributeName(attribute));
						__builder.CloseElement();

						__builder.AddMarkupContent(27, "\r\n\t                            ");
						__builder.OpenElement(28, "div");
						__builder.AddAttribute(29, "class", "auth-form-panel-input");
						__builder.OpenElement(30, "input");
						// While remember-me is ticked for this attribute, its input is disabled.
						__builder.AddAttribute(31, "disabled", attribute.Persisted);
						__builder.AddAttribute(32, "type", inputType);
						__builder.AddAttribute(33, "autocomplete", "off");
						__builder.AddAttribute(34, "id", attribute.Name);
						__builder.AddAttribute(35, "placeholder", GetAttributePlaceHolder(attribute));
						__builder.AddAttribute(36, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, this.OnKeyPress));

						// The value attribute and the oninput binder form a two-way binding: each
						// keystroke writes attribute.Value, which the next round sends.
						// SetUpdatesAttributeName tells the renderer that the browser changes
						// value itself.
						__builder.AddAttribute(37, "value", BindConverter.FormatValue(attribute.Value));
						__builder.AddAttribute(38, "oninput", EventCallback.Factory.CreateBinder<String?>(this, __value => attribute.Value = __value, attribute.Value));

						__builder.SetUpdatesAttributeName("value");

						__builder.CloseElement();

						// Remember me
						if (this.CanBePersisted(attribute.Name)) // Can only be persisted if it's a credential/username for which we know if the user decided to remember or not
							{
							__builder.OpenElement(39, "div");
							__builder.OpenElement(40, "p");
							__builder.AddContent(41, this.RememberMeMessage);
							__builder.CloseElement();

							__builder.AddMarkupContent(42, "\r\n\t\t\t                                ");
							__builder.OpenElement(43, "input");
							__builder.AddAttribute(44, "tabindex", "-1"); // Don't allow to focus this checkbox
							__builder.AddAttribute(45, "type", "checkbox");
							__builder.AddAttribute(46, "autocomplete", "off");
							__builder.AddAttribute(47, "id", $"{attribute.Name}-persisted");
							__builder.AddAttribute(48, "checked", BindConverter.FormatValue(attribute.Persisted));
							// Binds Persisted both ways. A change triggers a redraw that toggles
							// the disabled state of the input above.
							__builder.AddAttribute(49, "onchange", EventCallback.Factory.CreateBinder(this, __value => attribute.Persisted = __value, attribute.Persisted));

							__builder.SetUpdatesAttributeName("checked");

							__builder.CloseElement();
							__builder.CloseElement();
							}

						__builder.CloseElement(); // Close the prepended div.auth-form-panel-input

						__builder.AddMarkupContent(50, "\r\n                                ");
						__builder.OpenElement(51, "p");
						__builder.AddAttribute(52, "class", "error");
						// The validation text from the answer, localized for this method. The p
						// element is written even when the text is empty.
						__builder.AddContent(53, this.GetAttributeValidationError(attribute));
						__builder.CloseElement();
						break;

					// Bound on change to attribute.Value, so a value placed in the field goes back
					// with the next round.
					case "hidden":
						__builder.OpenElement(54, "input");
						__builder.AddAttribute(55, "id", attribute.Name);
						__builder.AddAttribute(56, "type", "hidden");
						__builder.AddAttribute(57, "value", BindConverter.FormatValue(attribute.Value));
						__builder.AddAttribute(58, "onchange", EventCallback.Factory.CreateBinder<String?>(this, __value => attribute.Value = __value, attribute.Value));
						__builder.SetUpdatesAttributeName("value");
						__builder.CloseElement();
						break;

					case "image":
						__builder.OpenElement(59, "span");
						__builder.OpenElement(60, "img");
						__builder.AddAttribute(61, "alt", attribute.Name);
						__builder.AddAttribute(62, "src", GetUrlAttributeValue(attribute));
						__builder.CloseElement();
						__builder.CloseElement();
						break;

					case "button":
						// NB *NOT* an <input type="button"> here
						__builder.OpenElement(63, "button");
						// The attribute value is the button's text, and no click handler is
						// attached.
						__builder.AddContent(64, attribute.Value);
						__builder.CloseElement();
						break;
					}

				// This closes the *external* div... not *every* attrribute
				__builder.CloseElement();
				}

			__builder.OpenElement(65, "div");
				// Show any user messages container
				__builder.OpenComponent<Pages.AuthMessage>(66);
				__builder.AddAttribute(67, "SelectedMethodAndPath", this.SelectedMethodAndPath);
				// Each round's answer passes a new Message, which makes AuthMessage localize and
				// redraw it in OnParametersSetAsync.
				__builder.AddAttribute(68, "Message", this.AuthModel.Message);
				__builder.CloseComponent();
				__builder.AddMarkupContent(69, "\r\n                    ");

				__builder.OpenComponent<Pages.PushMessage>(70);
				__builder.AddAttribute(71, "SelectedMethodAndPath", this.SelectedMethodAndPath);
				__builder.CloseComponent();
			__builder.CloseElement();

			__builder.AddMarkupContent(72, "\r\n                ");
			__builder.OpenElement(73, "div");
			__builder.AddAttribute(74, "class", "form-buttons");

			// An empty localized cancel text hides the button; a click runs Cancel.
			if (!String.IsNullOrEmpty(this.CancelButton))
				{
				__builder.OpenElement(75, "span");
				__builder.OpenElement(76, "button");
				__builder.AddAttribute(77, "id", "auth.cancelButton");
				__builder.AddAttribute(78, "class", "btn");
				__builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.Cancel));
				__builder.AddContent(80, this.CancelButton);
				__builder.CloseElement(); // button
				__builder.CloseElement(); // span
				}

			if (!String.IsNullOrEmpty(this.SubmitButton))
				{
				__builder.OpenElement(81, "span");
				__builder.OpenElement(82, "button");
				__builder.AddAttribute(83, "id", "auth.submitButton");
				__builder.AddAttribute(84, "class", "btn btn-primary");

				__builder.AddAttribute(85, "disabled", this.InProgress); // Protect against repeated clicks
				__builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.Authenticate));
				__builder.AddContent(87, this.SubmitButton);
				__builder.CloseElement(); // button
				__builder.CloseElement(); // span
				}

			__builder.CloseElement(); // div.form-buttons
			__builder.CloseElement(); // div.form-group-panel
			__builder.CloseElement(); // form-panel-content

			__builder.CloseElement(); // form-panel

			__builder.AddMarkupContent(88, "\r\n    ");
			__builder.OpenElement(89, "div");
			__builder.AddAttribute(90, "class", "auth-info-panel");

			// INFO
			__builder.OpenElement(91, "div");
			__builder.AddAttribute(92, "class", "auth-info-content");

			__builder.OpenElement(93, "p");
			__builder.AddContent(94, this.InfoDescription);
			__builder.CloseElement();

			__builder.AddMarkupContent(95, "\r\n            ");
			__builder.OpenElement(96, "a");
			// The info link's target and text both come from the localization service for this
			// method.
			__builder.AddAttribute(97, "href", this.InfoUrl);
			__builder.AddContent(98, this.InfoUrlText);
			__builder.CloseElement();

			__builder.CloseElement(); // info-panel-content
			__builder.CloseElement(); // info-panel
			}
		#endregion
		}
	}
