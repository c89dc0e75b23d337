// A plain stand-in for the login service, not the service itself: it serves the app and answers
// the app's calls under /ls/{tenant}/ from the data files in Tenants/{tenant}/, keeping each
// browser's transactions in memory for as long as it runs.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.StaticFiles;
using Zalrorel.Client.LoginClient.Authentication;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://localhost:5080");
builder.Services.AddSignalR();

var app = builder.Build();
var tenants = Path.Combine(app.Environment.ContentRootPath, "Tenants");
var transactions = new ConcurrentDictionary<string, Transaction>();
var fidoCredentials = new ConcurrentDictionary<string, string>();
var contentTypes = new FileExtensionContentTypeProvider();

// An unknown tenant is not found anywhere under /ls.
app.Use(async (context, next) =>
{
    var segments = context.Request.Path.Value!.Split('/', StringSplitOptions.RemoveEmptyEntries);
    if (segments.Length > 1 && segments[0] == "ls" && !Directory.Exists(Path.Combine(tenants, segments[1])))
    {
        context.Response.StatusCode = StatusCodes.Status404NotFound;
        return;
    }
    await next();
});

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();

IResult TenantFile(string tenant, string path)
{
    var file = Path.GetFullPath(Path.Combine(tenants, tenant, path));
    return File.Exists(file)
        ? Results.File(file, contentTypes.TryGetContentType(file, out var type) ? type : "application/octet-stream")
        : Results.NotFound();
}

app.MapGet("/ls/{tenant}/about/version", () => "1.0.0-stand-in");
app.MapGet("/ls/{tenant}/methods", (string tenant) => TenantFile(tenant, "methods.json"));
app.MapGet("/ls/{tenant}/assets/{**path}", (string tenant, string path) => TenantFile(tenant, Path.Combine("assets", path)));
app.MapGet("/_shared/branding/{tenant}/{file}", (string tenant, string file) => TenantFile(tenant, Path.Combine("branding", file)));
app.MapHub<PushMessageHub>("/ls/{tenant}/pushMessageHub");

app.MapPost("/ls/{tenant}/auth", async (string tenant, AuthResponse request, HttpContext context, IHubContext<PushMessageHub> hub) =>
{
    var session = context.Request.Cookies["ls-session"];
    if (session == null)
    {
        session = Guid.NewGuid().ToString("N");
        context.Response.Cookies.Append("ls-session", session);
    }

    var method = new AuthMethod(request.SelectedMethodAndPath).Id ?? string.Empty;
    var key = $"{tenant}/{session}/{method}";
    var transaction = transactions.GetOrAdd(key, _ => new Transaction());
    transaction.ReturnUri ??= request.StartupParams;

    var answer = new AuthResponse
    {
        SelectedMethodAndPath = request.SelectedMethodAndPath,
        ChallengeAttributes = new List<AuthAttribute>(),
        AuthState = AuthState.Ok
    };

    string[] names = method switch
    {
        "pwd" => ["attr-pwd-username", "attr-pwd-password"],
        "bankid" => ["attr-bankid-pnr"],
        "fido2" => ["attr-fido2-username"],
        _ => []
    };
    if (names.Length == 0)
    {
        answer.AuthState = AuthState.AuthMethodList;
        return answer;
    }

    string Value(string name) => request.ChallengeAttributes?.FirstOrDefault(a => a.Name == name)?.Value ?? string.Empty;

    void Message(UserMessageType type, string message, string? incidentId = null) =>
        answer.Message = new UserMessage { MessageType = type, Message = message, IncidentId = incidentId };

    AuthResponse Succeed()
    {
        transactions.TryRemove(key, out _);
        answer.AuthState = transaction.ReturnUri == null ? AuthState.Success : AuthState.FedSuccess;
        answer.LaunchExternal = transaction.ReturnUri != null;
        answer.LaunchUri = transaction.ReturnUri;
        return answer;
    }

    // A fresh form, or one after cancel, starts the method again with the remembered values.
    var start = request.ChallengeAttributes == null || request.ChallengeAttributes.Count == 0 || request.Cancel;
    if (start)
    {
        foreach (var name in names)
        {
            var remembered = context.Request.Cookies[$"remember-{name}"];
            answer.ChallengeAttributes.Add(new AuthAttribute { Name = name, Value = remembered, Persisted = remembered != null });
        }
        if (request.Cancel)
        {
            transactions.TryRemove(key, out _);
            Message(UserMessageType.Information, "cancelled");
        }
        return answer;
    }

    // The form as sent comes back, with what is remembered or forgotten as the user chose.
    foreach (var name in names)
    {
        var sent = request.ChallengeAttributes!.FirstOrDefault(a => a.Name == name) ?? new AuthAttribute { Name = name };
        if (sent.Persisted && !string.IsNullOrEmpty(sent.Value))
        {
            context.Response.Cookies.Append($"remember-{name}", sent.Value, new CookieOptions { Expires = DateTimeOffset.UtcNow.AddYears(1) });
        }
        else if (context.Request.Cookies.ContainsKey($"remember-{name}"))
        {
            context.Response.Cookies.Delete($"remember-{name}");
        }
        answer.ChallengeAttributes.Add(new AuthAttribute
        {
            Name = name,
            Value = name == "attr-pwd-password" ? null : sent.Value,
            Persisted = sent.Persisted,
            ValidationError = string.IsNullOrEmpty(sent.Value) ? "empty" : null
        });
    }

    if (method == "bankid" && transaction.Polls >= 0)
    {
        transaction.Polls++;
        var status = transaction.Polls switch { 1 => "push-opened", 2 => "push-signing", _ => "push-complete" };
        await hub.Clients.Group(session).SendAsync("pushMessageMethod", new PushMessage { Message = status, Source = method });
        if (transaction.Polls >= 3)
        {
            return Succeed();
        }
    }

    if (answer.ChallengeAttributes.Any(a => a.ValidationError != null))
    {
        return answer;
    }

    switch (method)
    {
        case "pwd":
            var users = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(tenants, tenant, "users.json")))!;
            if (users.TryGetValue(Value("attr-pwd-username"), out var password) && password == Value("attr-pwd-password"))
            {
                return Succeed();
            }
            if (++transaction.Failures >= 3)
            {
                transactions.TryRemove(key, out _);
                answer.AuthState = AuthState.Failure;
                Message(UserMessageType.Error, "locked", Guid.NewGuid().ToString("N")[..8]);
                return answer;
            }
            Message(UserMessageType.Error, "wrong-password");
            return answer;

        case "bankid":
            if (transaction.Polls < 0)
            {
                transaction.Polls = 0;
                Message(UserMessageType.Information, "started");
            }
            answer.ChallengeAttributes.Add(new AuthAttribute { Name = "attr-bankid-qr", Value = "assets/images/bankid-qr.svg" });
            answer.PollServer = true;
            answer.AuthState = AuthState.Started;
            return answer;

        default:
            var user = $"{tenant}/{Value("attr-fido2-username")}";
            if (request.FidoAnswer != null && transaction.FidoChallenge != null)
            {
                var credential = JsonNode.Parse(request.FidoAnswer)!;
                var clientData = JsonNode.Parse(Base64Url.DecodeFromChars(credential["response"]!["clientDataJSON"]!.GetValue<string>()))!;
                if (clientData["challenge"]?.GetValue<string>() == transaction.FidoChallenge)
                {
                    fidoCredentials.TryAdd(user, credential["id"]!.GetValue<string>());
                    return Succeed();
                }
                transaction.FidoChallenge = null;
                Message(UserMessageType.Error, "fido-rejected");
                return answer;
            }

            transaction.FidoChallenge = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
            var options = new JsonObject
            {
                ["challenge"] = transaction.FidoChallenge,
                ["timeout"] = 60000,
                ["userVerification"] = "discouraged"
            };
            if (fidoCredentials.TryGetValue(user, out var credentialId))
            {
                options["allowCredentials"] = new JsonArray(new JsonObject { ["type"] = "public-key", ["id"] = credentialId });
                answer.FidoLoginChallenge = options.ToJsonString();
            }
            else
            {
                var name = Value("attr-fido2-username");
                options["rp"] = new JsonObject { ["name"] = tenant };
                options["user"] = new JsonObject { ["id"] = Base64Url.EncodeToString(System.Text.Encoding.UTF8.GetBytes(user)), ["name"] = name, ["displayName"] = name };
                options["pubKeyCredParams"] = new JsonArray(new JsonObject { ["type"] = "public-key", ["alg"] = -7 }, new JsonObject { ["type"] = "public-key", ["alg"] = -257 });
                options["attestation"] = "none";
                answer.FidoAttestationChallenge = options.ToJsonString();
            }
            return answer;
    }
});

app.MapFallbackToFile("index.html");
app.Run();

/// <summary>
/// One browser's progress through one method.
/// </summary>
class Transaction
{
    public int Failures;
    public int Polls = -1;
    public string? FidoChallenge;
    public string? ReturnUri;
}

/// <summary>
/// Push messages go to every connection of the browser whose session cookie they carry.
/// </summary>
class PushMessageHub : Hub
{
    public override async Task OnConnectedAsync()
    {
        await Groups.AddToGroupAsync(Context.ConnectionId, Context.GetHttpContext()?.Request.Cookies["ls-session"] ?? string.Empty);
        await base.OnConnectedAsync();
    }
}
