// Stand-in for the book service, not the real one: answers the five POST endpoints that APIDataSO
// names, in the JSON shape the app's models read, and serves the book files (HEAD, ranged GET).
// Everything is worked out from the request and the library folder: users.json, books.json with the
// book files beside it, release.json. Tokens live in memory from login to logout.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public static class BookService
{
    record User(string email, string password, int userId);
    record Book(int id, int projectId, string title, string author, string version, string file);
    record Release(string release, string minimum, string[] allowedDevices);

    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        var library = Path.GetFullPath(builder.Configuration["library"] ?? Path.Combine(AppContext.BaseDirectory, "library"));
        var app = builder.Build();
        var tokens = new ConcurrentDictionary<string, int>();

        T Read<T>(string file) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(library, file)));
        IResult Answer(string code, string message, object data = null) =>
            Results.Json(new { response = code == "000" ? "success" : "error", responseCode = code, message, data });
        bool Valid(IFormCollection form) => tokens.TryGetValue(form["authToken"], out var id) && id.ToString() == form["userId"];

        app.MapPost("/api/deviceLastRelease", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var release = Read<Release>("release.json");
            string version = form["buildVersion"];
            var data = new { release = release.release };
            if (!release.allowedDevices.Contains((string)form["device"])) return Answer("010", "This device is not allowed to read vbooks.", data);
            if (Older(version, release.minimum)) return Answer("022", "This version is no longer supported: please update the app.", data);
            if (Older(version, release.release)) return Answer("021", $"Version {release.release} is available: update to download new vbooks.", data);
            return Answer("000", "", data);
        });

        app.MapPost("/api/login", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var user = Read<User[]>("users.json").FirstOrDefault(u => u.email == form["email"] && u.password == form["password"]);
            if (user == null) return Answer("001", "Wrong email or password.", new { userId = 0, authToken = "" });
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            tokens[token] = user.userId;
            return Answer("000", "", new { userId = user.userId, authToken = token });
        });

        app.MapPost("/api/logout", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (!Valid(form)) return Answer("002", "Session expired: please log in again.");
            tokens.TryRemove(form["authToken"], out _);
            return Answer("000", "");
        });

        app.MapPost("/api/tokenValidation", async (HttpRequest request) =>
            Valid(await request.ReadFormAsync()) ? Answer("000", "", new object[0]) : Answer("002", "Session expired: please log in again.", new object[0]));

        app.MapPost("/api/getUserVBooks", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (!Valid(form)) return Answer("002", "Session expired: please log in again.");
            int index = int.Parse(form["index"]), perPage = Math.Max(1, int.Parse(form["itemsPerPage"]));
            var books = Read<Book[]>("books.json");
            var baseUrl = $"{request.Scheme}://{request.Host}";
            var page = books.Skip((index - 1) * perPage).Take(index < 1 ? 0 : perPage).Select(b =>
            {
                var path = Path.Combine(library, b.file);
                return new
                {
                    b.id, b.projectId, b.title, b.author, urlCover = "", urlFile = $"{baseUrl}/files/{b.file}",
                    sizeFile = Readable(new FileInfo(path).Length),
                    hashFile = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))).ToLowerInvariant(),
                    versionFile = b.version
                };
            });
            return Answer("000", "", new { books = page, total = books.Length, index = index.ToString(), lastIndex = (books.Length + perPage - 1) / perPage });
        });

        app.MapMethods("/files/{name}", new[] { "GET", "HEAD" }, (string name) =>
            Results.File(Path.Combine(library, Path.GetFileName(name)), "application/octet-stream", enableRangeProcessing: true));

        return app;
    }

    static bool Older(string version, string than)
    {
        int[] Parts(string v) => (v ?? "").Split('.').Select(p => int.TryParse(p, out var n) ? n : 0).ToArray();
        int[] a = Parts(version), b = Parts(than);
        for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
        {
            int x = i < a.Length ? a[i] : 0, y = i < b.Length ? b[i] : 0;
            if (x != y) return x < y;
        }
        return false;
    }

    static string Readable(long bytes) => bytes >= 1 << 20 ? $"{bytes / 1048576.0:0.0} MB" : $"{bytes / 1024.0:0} KB";
}
