// Part of the backend stand-in: the answer envelope the app's services parse
// ({"result":"OK","data":...}, else a message in data), the bearer check and request helpers.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer;

public static class Api
{
    public static IResult Ok(object data) => Envelope("OK", data);

    public static IResult Fail(string message) => Envelope("ERROR", message);

    static IResult Envelope(string result, object data) =>
        Results.Text(new JObject { ["result"] = result, ["data"] = data == null ? JValue.CreateNull() : JToken.FromObject(data) }
            .ToString(Formatting.None), "application/json");

    /// <summary>The employee number behind the request's bearer token, or null.</summary>
    public static string User(HttpContext ctx, Store store)
    {
        string header = ctx.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return null;
        lock (store.Sync)
            return store.Tokens.TryGetValue(header.Substring(7).Trim(), out var employee) ? employee : null;
    }

    /// <summary>401 for a request without a valid bearer token.</summary>
    public static IResult Unauthorized() => Results.Text("{\"result\":\"ERROR\",\"data\":\"Sesión no válida\"}", "application/json", statusCode: 401);

    /// <summary>401 when a bearer token is sent and is not valid; null otherwise (the employee then comes from the request).</summary>
    public static IResult Guard(HttpContext ctx, Store store) =>
        ctx.Request.Headers.Authorization.Count > 0 && User(ctx, store) == null ? Unauthorized() : null;

    public static string Query(HttpContext ctx, string name) => ctx.Request.Query[name].ToString();

    public static async Task<JToken> Body(HttpContext ctx)
    {
        using var reader = new StreamReader(ctx.Request.Body);
        string text = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? new JObject() : JToken.Parse(text);
    }
}
