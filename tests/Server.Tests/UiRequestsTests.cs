/*
 * Checks the UI request endpoint end to end. Two request types marked with UiRequest are served by
 * one handler class, and the test server loads this assembly as an extra controller source. Each
 * test posts JSON to ui-api/requests/ followed by a request type name. The tests check that a
 * request with no access setting is answered without credentials, that an unknown name gives 404,
 * that an Authenticated request without credentials gives 401, and that a signed-in client gets
 * the handler's reply.
 */
using System.Net;
using System.Text;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Server.Tests;

[UiRequest]
public class GreetRequest
{
    public string? Name { get; set; }
}

[UiRequest(Access = UiRequestAccess.Authenticated)]
public class SecretRequest
{
}

public class Greeting
{
    public string? Text { get; set; }
}

/// <summary>
/// Serves both request types through two HandleAsync overloads, chosen by the request's type.
/// </summary>
public class UiRequestHandlers : IRequestHandler<GreetRequest, Greeting>, IRequestHandler<SecretRequest, Greeting>
{
    public Task<Greeting> HandleAsync(GreetRequest request, CancellationToken cancellationToken) =>
        Task.FromResult(new Greeting { Text = "Hello " + request.Name });

    public Task<Greeting> HandleAsync(SecretRequest request, CancellationToken cancellationToken) =>
        Task.FromResult(new Greeting { Text = "secret" });
}

public sealed class UiRequestsTests : IDisposable
{
    /// <summary>
    /// This test assembly is passed so the server can find the request and handler types declared
    /// above. Each test instance gets its own server, which Dispose shuts down.
    /// </summary>
    private readonly RunningServer _server = new(additionalControllerAssemblies: [typeof(UiRequestsTests).Assembly]);

    public void Dispose() => _server.Dispose();

    /// <summary>
    /// The path segment is the request's class name, which is why callers pass nameof of the type.
    /// </summary>
    private Task<HttpResponseMessage> PostAsync(string name, string json) =>
        _server.Client!.PostAsync("ui-api/requests/" + name, new StringContent(json, Encoding.UTF8, "application/json"));

    [Fact]
    public async Task AnUnspecifiedRequestIsAnsweredByItsHandlerWithoutCredentials()
    {
        var response = await PostAsync(nameof(GreetRequest), """{"name":"Ann"}""");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("application/json", response.Content.Headers.ContentType?.MediaType);
        // The lowercase name in the request binds to Name, and the reply comes back with a
        // camel-cased text property.
        Assert.Equal("""{"text":"Hello Ann"}""", await response.Content.ReadAsStringAsync());
    }

    [Theory]
    [InlineData("NoSuchRequest", HttpStatusCode.NotFound)]
    [InlineData(nameof(SecretRequest), HttpStatusCode.Unauthorized)]
    public async Task AnUnknownNameOrAnAuthenticatedRequestWithoutCredentialsIsRefused(string name, HttpStatusCode status)
    {
        var response = await PostAsync(name, "{}");

        Assert.Equal(status, response.StatusCode);
    }

    [Fact]
    public async Task AnAuthenticatedRequestIsAnsweredWithValidCredentials()
    {
        // The user is created first, then the post goes through a client signed in as that user
        // rather than the anonymous one.
        await _server.AddUserAsync("admin@example.com");
        var response = await _server.SignedIn("admin@example.com").PostAsync("ui-api/requests/" + nameof(SecretRequest), new StringContent("{}", Encoding.UTF8, "application/json"));

        Assert.Equal("""{"text":"secret"}""", await response.Content.ReadAsStringAsync());
    }
}
