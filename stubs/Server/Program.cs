// Stand-in for the company backend and the CEP service: on loopback (--urls), it serves App.Folder
// (mobile/v2/*.php, see Backend), App.Painel (painel/assets/img/docs/<file>, the uploaded pictures)
// and ws/<cep>/json (viacep's form; an unknown CEP answers nothing), from seed.json beside it, kept
// in memory. One line per request on stdout; GET /_state/<collection> shows what it holds.
using Microsoft.AspNetCore.StaticFiles;
using Server;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var app = builder.Build();
var backend = new Backend(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));

app.Use(async (ctx, next) =>
{
    var path = ctx.Request.Path.Value ?? "";
    if (path.StartsWith("/_state")) { await next(); return; }
    var line = $"{ctx.Request.Method} {path}";
    if (ctx.Request.HasFormContentType)
    {
        var form = await ctx.Request.ReadFormAsync();
        foreach (var field in form) line += $" {field.Key}={Backend.Short(field.Value.ToString())}";
        foreach (var file in form.Files) line += $" {file.Name}=<{file.Length} bytes>";
    }
    await next();
    line += $" -> {ctx.Response.StatusCode} {ctx.Items["answer"]}";
    lock (backend) backend.Db.Log.Add(line);
    Console.WriteLine(line);
});

app.MapMethods("/mobile/v2/{name}.php", new[] { "GET", "POST" }, async (HttpContext ctx, string name) =>
{
    var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
    string body;
    lock (backend) body = backend.Handle(name, form);
    if (body == null) return Results.NotFound();
    ctx.Items["answer"] = body.Length == 0 ? "(empty)" : Backend.Short(body);
    return Results.Text(body, "application/json");
});

app.MapGet("/ws/{cep}/json", (HttpContext ctx, string cep) =>
{
    Cep found;
    lock (backend) found = backend.Db.Ceps.Find(c => c.Codigo.Replace("-", "") == cep);
    ctx.Items["answer"] = found == null ? "(empty)" : found.Logradouro;
    return found == null ? Results.Text("") : Results.Json(found, Db.Json);
});

app.MapGet("/painel/assets/img/docs/{file}", (string file) =>
{
    byte[] bytes;
    lock (backend) backend.Uploads.TryGetValue(file, out bytes);
    new FileExtensionContentTypeProvider().TryGetContentType(file, out var type);
    return bytes == null ? Results.NotFound() : Results.File(bytes, type ?? "application/octet-stream");
});

app.MapGet("/_state/{name}", (string name) =>
{
    string json;
    lock (backend) json = backend.State(name);
    return json == null ? Results.NotFound() : Results.Text(json, "application/json");
});

app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("DaldeVel backend stand-in listening on " + string.Join(", ", app.Urls)));
app.Run();
