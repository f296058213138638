// Stand-in for the PrivoTra locker server: the locker API the Client's TLockerCliente and TAuthCliente call,
// a sign-in stand-in (GET /signin?user=NAME, the name kept in a cookie), a mail stand-in (the verification code
// is written to this console) and a hardware stand-in (a door opens as a console line). State is in memory.
// It also serves the Client's files, so this one program starts the whole app.
using PrivoTra.Shared.Description;
using PrivoTra.Shared.Locker;
using System.Security.Cryptography;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.Services.AddSingleton(new LockerState(builder.Configuration.GetValue("Boxes", 16)));
var app = builder.Build();
var locker = app.Services.GetRequiredService<LockerState>();
app.UseBlazorFrameworkFiles();
app.UseStaticFiles();

string Me(HttpContext http) => http.Request.Cookies["user"];
LockerUserPerfil Find(string user) => locker.Users.GetValueOrDefault(user ?? "");
bool Held(int box) => locker.Users.Values.Any(x => x.Boxses.Contains(box));

app.MapGet("/signin", (string user, HttpContext http) =>
{
    if (Find(user) == null)
    {
        locker.Users[user] = new LockerUserPerfil { user = user, Boxses = [] };
        locker.Mail(user);
    }
    http.Response.Cookies.Append("user", user);
    return Results.Redirect("/User");
});

app.MapGet("/api/auth/user", (HttpContext http) => Me(http) is { } name
    ? new Dictionary<string, string> { ["name"] = name, ["role"] = name == "Admin" ? "Admin" : "User" }
    : new Dictionary<string, string>());

app.MapPost("/api/auth/confirmation", (HttpContext http) =>
{
    if (Find(Me(http)) is not { } perfil) return Results.BadRequest();
    locker.Mail(perfil.user);
    return Results.Ok();
});

app.MapPost("/api/auth/verify/{code}", (string code, HttpContext http) =>
{
    if (Find(Me(http)) is not { } perfil || locker.Codes.GetValueOrDefault(perfil.user) != code) return Results.BadRequest();
    perfil.Enable = true;
    return Results.Ok();
});

app.MapGet("/api/users", () => locker.Users.Values.ToList());
app.MapGet("/api/search", (string keyword) => locker.Users.Keys.Where(x => x.Contains(keyword, StringComparison.OrdinalIgnoreCase)).ToArray());
app.MapGet("/api/users/{user}", (string user) => Find(user));

app.MapDelete("/api/users/{user}", (string user) =>
{
    if (Find(user) is not { } perfil) return Results.NotFound();
    foreach (var box in perfil.Boxses) locker.Free(box);
    locker.Users.Remove(user);
    return Results.Ok();
});

app.MapPost("/api/users/{user}/lock", (string user) =>
{
    if (Find(user) is not { } perfil) return Results.NotFound();
    perfil.IsLocked = !perfil.IsLocked;
    return Results.Ok();
});

app.MapPost("/api/users/{user}/boxes/{box:int}", (string user, int box) =>
{
    if (Find(user) is not { } perfil || Held(box)) return Results.BadRequest();
    locker.Maps[box].State = "Asignado";
    perfil.Boxses = [.. perfil.Boxses, box];
    return Results.Ok();
});

app.MapDelete("/api/users/{user}/boxes/{box:int}", (string user, int box) =>
{
    if (Find(user) is not { } perfil || !perfil.Boxses.Contains(box)) return Results.BadRequest();
    perfil.Boxses = perfil.Boxses.Where(x => x != box).ToArray();
    locker.Free(box);
    return Results.Ok();
});

app.MapGet("/api/boxes", () => locker.Maps.Select(x => new BoxState { Box = x.Box, IsAssigned = Held(x.Box) }).ToArray());
app.MapGet("/api/boxes/{box:int}", (int box) => locker.Maps[box]);

app.MapPut("/api/boxes", (TLockerMap config) =>
{
    locker.Maps[config.Box].State = config.State;
    return Results.Ok();
});

app.MapPost("/api/boxes/{box:int}/token", (int box) =>
{
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
    locker.Tokens.RemoveAll(x => x.Box == box);
    locker.Tokens.Add(new TokenAccessBox { Box = box, Token = token });
    return token;
});

app.MapGet("/api/my/box", (HttpContext http) => Find(Me(http)) ?? new LockerUserPerfil { Boxses = [] });
app.MapGet("/api/my/tokens", (HttpContext http) =>
{
    var boxes = Find(Me(http))?.Boxses ?? [];
    return locker.Tokens.Where(x => boxes.Contains(x.Box)).ToArray();
});

app.MapPost("/api/locker/{cu:int}/{door:int}", (int cu, int door) =>
{
    locker.Open(cu << 4 | door);
    return Results.Ok();
});

// Where the token links point: the door opens and the box moves on to its next state.
app.MapGet("/QR/index/{token}", (string token) =>
{
    if (locker.Tokens.Find(x => x.Token == token) is not { } access) return Results.NotFound();
    locker.Open(access.Box);
    var map = locker.Maps[access.Box];
    map.State = map.State switch { "Esperando abrir" => "Entregado", "Esperando retiro" => "Asignado", _ => map.State };
    locker.Tokens.Remove(access);
    return Results.Redirect($"/saludo/{access.Box + 1}");
});

app.MapFallbackToFile("index.html");
app.Run();

public class LockerState
{
    public Dictionary<string, LockerUserPerfil> Users { get; } = new();
    public Dictionary<string, string> Codes { get; } = new();
    public List<TokenAccessBox> Tokens { get; } = new();
    public TLockerMap[] Maps { get; }

    public LockerState(int boxes)
    {
        Maps = Enumerable.Range(0, boxes).Select(x => new TLockerMap { Box = x, State = "Libre" }).ToArray();
    }

    // Mail stand-in: a new verification code, written to the console with its recipient.
    public void Mail(string user)
    {
        Codes[user] = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
        Console.WriteLine($"Mail to {user}: verification code {Codes[user]}");
    }

    // Hardware stand-in: control unit box >> 4, door box & 0x0F.
    public void Open(int box)
    {
        Console.WriteLine($"Locker: control unit {box >> 4}, door {box & 0x0F} opened");
    }

    public void Free(int box)
    {
        Maps[box].State = "Libre";
        Tokens.RemoveAll(x => x.Box == box);
    }
}
