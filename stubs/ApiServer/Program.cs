// Stands in for the vendor backend (which cannot be had): serves, on 127.0.0.1, only the routes the app calls.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;

var builder = WebApplication.CreateBuilder(args);
// The feedback page uploads attachments of up to 50 MiB; the room above that is for the multipart framing.
builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = 64 * 1024 * 1024);
var app = builder.Build();

var update = builder.Configuration.GetSection("Update");
var version = new
{
    url = update["Url"] ?? string.Empty,
    upgrade_type = update["UpgradeType"] ?? string.Empty,
    version_string = update["Version"] ?? string.Empty,
    version_info = update["Notes"] ?? string.Empty
};
var models = JsonSerializer.Deserialize<Dictionary<string, DeviceModel>>(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "models.json")),
    new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, PropertyNameCaseInsensitive = true })!;
models = new Dictionary<string, DeviceModel>(models, StringComparer.OrdinalIgnoreCase);
var uploads = Path.Combine(Path.GetTempPath(), "QuaroTia.ApiServer", "uploads");
Directory.CreateDirectory(uploads);

var codes = new ConcurrentDictionary<string, string>();
var userIds = new ConcurrentDictionary<string, string>();
var feedbacks = new List<JsonObject>();

app.MapGet("/auth/sendCode", (string? phone) =>
{
    if (string.IsNullOrWhiteSpace(phone))
        return Results.Json(new { code = "400", msg = "phone is required", data = (object?)null });
    var code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
    codes[phone] = code;
    // The console stands in for the SMS.
    Console.WriteLine($"SMS code for {phone}: {code}");
    return Results.Json(new { code = "200", msg = "sent", data = (object?)null });
});

app.MapPost("/auth/login", async (HttpRequest request) =>
{
    var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
    // The body may arrive as the object itself or as a JSON string holding it.
    if (body is JsonValue value && value.TryGetValue<string>(out var inner))
        body = JsonNode.Parse(inner);
    var phone = body?["phone"]?.ToString() ?? string.Empty;
    var code = body?["code"]?.ToString() ?? string.Empty;
    if (!codes.TryGetValue(phone, out var sent) || sent != code || !codes.TryRemove(phone, out _))
        return Results.Json(new { code = "401", msg = "wrong phone or code", data = (object?)null });
    var user = new
    {
        userId = userIds.GetOrAdd(phone, _ => (10000 + userIds.Count + 1).ToString()),
        phone,
        userName = phone,
        nickName = "user" + phone[Math.Max(0, phone.Length - 4)..],
        userHeadImg = string.Empty,
        token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
        tokenTimeout = DateTime.Now.AddDays(7).ToString("yyyy-MM-dd HH:mm:ss")
    };
    return Results.Json(new { code = "200", msg = "ok", data = user });
});

app.MapGet("/info/getUpdates", (string? source) => Results.Json(new { code = "200", msg = "ok", data = version }));

app.MapGet("/getmodel", (string? model) =>
    model != null && models.TryGetValue(model.Trim(), out var found)
        ? Results.Json(new { code = "0", msg = "ok", data = found })
        : Results.Json(new { code = "404", msg = $"unknown model: {model}", data = (object?)null }));

app.MapPost("/feedback/upload", async (HttpRequest request) =>
{
    var file = request.HasFormContentType ? (await request.ReadFormAsync()).Files["file"] : null;
    if (file == null)
        return Results.Json(new { code = 400, msg = "file is required" }, statusCode: 400);
    var name = Guid.NewGuid().ToString("N") + Path.GetExtension(file.FileName);
    await using (var stream = File.Create(Path.Combine(uploads, name)))
        await file.CopyToAsync(stream);
    var url = $"{request.Scheme}://{request.Host}/feedback/files/{name}";
    return Results.Json(new { code = 200, msg = "ok", data = new { url } });
});

app.MapGet("/feedback/files/{name}", (string name) =>
{
    var path = Path.Combine(uploads, name);
    if (!File.Exists(path))
        return Results.NotFound();
    if (!new FileExtensionContentTypeProvider().TryGetContentType(name, out var type))
        type = "application/octet-stream";
    return Results.File(path, type);
});

app.MapPost("/feedback", async (HttpRequest request) =>
{
    if (JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) is not JsonObject record)
        return Results.Json(new { code = 400, msg = "a JSON object is required" }, statusCode: 400);
    record["createTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    lock (feedbacks)
        feedbacks.Add(record);
    return Results.Json(new { code = 200, msg = "ok" });
});

app.MapGet("/feedback/list", (int? pageNum, int? pageSize, string? snCode) =>
{
    var size = Math.Max(1, pageSize ?? 10);
    List<JsonObject> rows;
    lock (feedbacks)
        rows = feedbacks.Where(f => f["snCode"]?.ToString() == snCode).Reverse().ToList();
    var page = rows.Skip((Math.Max(1, pageNum ?? 1) - 1) * size).Take(size);
    return Results.Json(new { code = 200, msg = "ok", data = new { rows = page, total = rows.Count } });
});

app.Run();

record DeviceModel(string Product, string Series);
