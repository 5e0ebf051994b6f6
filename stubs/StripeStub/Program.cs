// Stand-in for the Stripe API (a billing service is not rebuilt here). The app's Stripe.net client
// is pointed at it by the setting Stripe:ApiBase. It creates checkout sessions whose payment page
// offers no payment and leads back to the session's cancel URL, and it reports every session
// unpaid, so no coach is ever activated through it.
using System.Collections.Concurrent;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var sessions = new ConcurrentDictionary<string, (string SuccessUrl, string CancelUrl, long Created)>();

object Session(HttpRequest request, string id, (string SuccessUrl, string CancelUrl, long Created) s) => new Dictionary<string, object>
{
    ["id"] = id,
    ["object"] = "checkout.session",
    ["created"] = s.Created,
    ["mode"] = "payment",
    ["status"] = "open",
    ["payment_status"] = "unpaid",
    ["success_url"] = s.SuccessUrl,
    ["cancel_url"] = s.CancelUrl,
    ["url"] = $"{request.Scheme}://{request.Host}/pay/{id}"
};

IResult NotFound(string id) => Results.Json(
    new { error = new { type = "invalid_request_error", message = $"No such checkout.session: '{id}'" } }, statusCode: 404);

app.MapPost("/v1/checkout/sessions", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var id = "cs_local_" + Guid.NewGuid().ToString("N");
    var session = (form["success_url"].ToString(), form["cancel_url"].ToString(), DateTimeOffset.UtcNow.ToUnixTimeSeconds());
    sessions[id] = session;
    return Results.Json(Session(request, id, session));
});

app.MapGet("/v1/checkout/sessions/{id}", (HttpRequest request, string id) =>
    sessions.TryGetValue(id, out var s) ? Results.Json(Session(request, id, s)) : NotFound(id));

app.MapGet("/pay/{id}", (string id) =>
{
    if (!sessions.TryGetValue(id, out var s))
        return NotFound(id);
    var cancel = System.Net.WebUtility.HtmlEncode(s.CancelUrl);
    return Results.Content($"<!DOCTYPE html><html lang=\"cs\"><head><meta charset=\"utf-8\"><title>Platba</title></head><body>" +
        $"<h1>Testovací platební brána</h1><p>Tato náhrada platby nepřijímá; relace {id} zůstává nezaplacená.</p>" +
        $"<p><a href=\"{cancel}\">Zpět do aplikace</a></p></body></html>", "text/html; charset=utf-8");
});

app.Run();
