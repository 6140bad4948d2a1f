// Stand-in for the maker's web API, for running the program and its tests on this machine.
// Sign-in is plain (a registered email signs in, no password); licence activation, subscription,
// key type and trial extension always refuse; users, devices and shares
// are real records kept in <DataDir>/records.json; update.ini and the update package are the files
// published in <DataDir>/update/. Start: dotnet run --project stubs/ApiServer [--urls URL] [--DataDir DIR]
using System.Security.Cryptography;
using System.Text.Json;
using ApiServer;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);

string dataDir = builder.Configuration["DataDir"] ?? Path.Combine(builder.Environment.ContentRootPath, "data");
var store = new Store(dataDir);
var app = builder.Build();

const string Success = "success";

// Sign-in, register, forgot password
app.MapPost("/api/authservice/login", (LoginReq req) =>
{
    var user = store.Read(r => r.Users.FirstOrDefault(u => Same(u.Email, req.UserEmail)));
    if (user == null)
        return Results.Json(new { code = 404, error = 1, msg = "No account is registered with this email.", data = (object?)null });
    store.Write(r =>
    {
        user.Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        if (!string.IsNullOrEmpty(req.deviceId))
        {
            var dev = r.Devices.FirstOrDefault(d => Same(d.Email, user.Email) && d.MachineId == req.deviceId);
            if (dev == null)
            {
                bool canActivate = r.Devices.Count(d => Same(d.Email, user.Email) && d.Activated == 1) < Store.DeviceLimit;
                r.Devices.Add(new Device { Email = user.Email, MachineId = req.deviceId, DeviceName = req.deviceName,
                    Activated = canActivate ? 1 : 0, ActivatedOnDt = canActivate ? DateTime.Now : null });
            }
            else dev.DeviceName = req.deviceName;
        }
    });
    return Results.Json(new { code = 200, error = 0, msg = "Login successful.", data = (object?)null,
        userId = user.UserId, userFullName = user.Name, token = user.Token });
});

app.MapPost("/api/authservice/signup", (RegisterReq req) =>
{
    if (string.IsNullOrWhiteSpace(req.UserEmail) || string.IsNullOrWhiteSpace(req.Username))
        return Results.Json(new { code = 400, error = 1, msg = "Name and email are required." });
    bool added = store.Write(r =>
    {
        if (r.Users.Any(u => Same(u.Email, req.UserEmail))) return false;
        r.Users.Add(new User { Email = req.UserEmail.Trim(), Name = req.Username.Trim(), UserId = Guid.NewGuid().ToString("N") });
        return true;
    });
    return added ? Results.Json(new { code = 200, error = 0, msg = "Signup successful." })
                 : Results.Json(new { code = 409, error = 1, msg = "An account with this email already exists." });
});

app.MapPost("/api/authservice/forgotpw", (LoginReq req) =>
{
    bool known = store.Read(r => r.Users.Any(u => Same(u.Email, req.UserEmail)));
    return known ? Results.Json(new { code = 200, error = 0, msg = $"A password reset was requested for {req.UserEmail}." })
                 : Results.Json(new { code = 404, error = 1, msg = "No account is registered with this email." });
});

app.MapGet("/api/service/getUserDetails", (string? email) =>
{
    var user = store.Read(r => r.Users.FirstOrDefault(u => Same(u.Email, email)));
    return user == null
        ? Results.Json(new { error = 1, msg = "User not found." }, statusCode: 404)
        : Results.Json(new { error = 0, msg = Success, userDetails = new { userName = user.Name, userEmail = user.Email } });
});

// Licence and subscription: this stand-in grants nothing.
app.MapGet("/api/service/validatesubscriptionWithMachineId", () =>
    Results.Json(new { code = 4877, error = 1, msg = "", data = (object?)null }));
app.MapPost("/api/service/activate", () => Results.Json(new { code = 4877, error = 1, msg = "License key is invalid." }));
app.MapPost("/api/service/checksubscription", () => Results.Json(new { code = 4877, error = 1, msg = "License key is invalid." }));
app.MapPost("/api/service/Keytype", () => Results.Json(new { error = 1, msg = "License key is invalid.", DeviceList = (object?)null }));
app.MapPost("/api/service/addUserTrialDetails", (TrialReq req) =>
{
    store.Write(r => r.TrialRequests.Add(new TrialRequest { email = req.email, trialReason = req.trialReason, trialDesc = req.trialDesc, RequestedOn = DateTime.Now }));
    return Results.StatusCode(403); // recorded, not granted: an empty body is a refusal to the client
});

// Devices
app.MapPost("/api/service/ActiveDeviceList", (DeviceReq req) =>
    Results.Json(new { error = 0, msg = Success, DeviceList = store.Read(r => r.Devices.Where(d => Same(d.Email, req.UserEmail)).Select(DeviceJson).ToList()) }));

app.MapPost("/api/service/ActiveDeactivateDevice", (DeviceReq req) =>
{
    int? code = store.Write(r =>
    {
        var dev = r.Devices.FirstOrDefault(d => Same(d.Email, req.UserEmail) && d.MachineId == req.MachineId);
        if (dev == null) return (int?)null;
        if (dev.Activated == 1) { dev.Activated = 0; return 3420; }
        if (r.Devices.Count(d => Same(d.Email, req.UserEmail) && d.Activated == 1) >= Store.DeviceLimit) return 9221;
        dev.Activated = 1;
        dev.ActivatedOnDt = DateTime.Now;
        return 3420;
    });
    return code == null ? Results.Json(new { error = 1, msg = "Device not found." }) : Results.Json(new { error = code, msg = Success });
});

app.MapPost("/api/service/DeleteDevice", (DeviceReq req) =>
{
    int removed = store.Write(r => r.Devices.RemoveAll(d => Same(d.Email, req.UserEmail) && d.MachineId == req.MachineId));
    return Results.Json(new { error = removed > 0 ? 3420 : 9221, msg = Success });
});

// Sharing
app.MapPost("/api/service/sharesong", (ShareReq req) =>
{
    var recipients = (req.ShredToEmails ?? new List<string>()).Append(req.SharedToEmail)
        .Where(e => !string.IsNullOrWhiteSpace(e)).Select(e => e!.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    if (string.IsNullOrWhiteSpace(req.Email) || recipients.Count == 0)
        return Results.Json(new { code = 400, error = 1, msg = "The sharer's email and at least one recipient are required." });
    store.Write(r =>
    {
        foreach (var to in recipients)
            r.Shares.Add(new Share
            {
                Email = req.Email, SharedToEmail = to, SharingCode = NewCode(r),
                CloudFileShareId = req.CloudFileShareId, SharedCloudUserEmail = req.SharedCloudUserEmail, ShareComments = req.ShareComments,
                Notes = req.Notes, RevisionNotes = req.RevisionNotes, SongName = req.SongName, GenreName = req.GenreName,
                SongDetails = req.SongDetails, DriveShareURL = req.DriveShareURL, ShareStatus = req.ShareStatus,
                CloudDriveUserEmail = req.CloudDriveUserEmail, SharedOnDT = req.SharedOnDT, ExpiredOnDT = req.ExpiredOnDT, SharedToName = req.SharedToName
            });
    });
    return Results.Json(new { code = 200, error = 0, msg = Success });
});

app.MapPost("/api/service/songsharehistory", (HistoryReq req) =>
    Results.Json(new { code = 200, error = 0, msg = Success, history = store.Read(r => r.Shares.Where(s => Same(s.Email, req.Email)).ToList()) }));

app.MapPost("/api/service/songunshare", (UnshareReq req) =>
{
    int removed = store.Write(r => r.Shares.RemoveAll(s => Same(s.Email, req.Email) && s.SharingCode == req.SongSharingCode));
    return removed > 0 ? Results.Json(new { code = 200, error = 0, msg = Success })
                       : Results.Json(new { code = 404, error = 1, msg = "No such shared song." });
});

// Version and update
app.MapPost("/api/service/WinCheakVersion", (VersionReq req) =>
{
    var ini = store.PublishedUpdate();
    if (ini == null)
        return Results.Json(new { code = 200, error = 0, msg = Success, versioncheak = true, deviceList = (object?)null });
    bool current = Version.TryParse(req.Version, out var clientVer) && Version.TryParse(ini.Version, out var pubVer) && clientVer >= pubVer;
    return Results.Json(new
    {
        code = 200, error = 0, msg = Success, versioncheak = current,
        deviceList = new
        {
            versioncontrolId = 1, deviceType = req.DeviceType, version = ini.Version,
            message = $"A new version ({ini.Version}) is available.", winLink = ini.Url, macLink = "", androidLink = "", iosLink = "",
            isActive = true, versionCreatedDt = ini.PublishedOn, versionDesc = ini.Description
        }
    });
});

app.MapPost("/api/service/versionDesc", () => Results.Json(new { msg = Success, versionDesc = store.PublishedUpdate()?.Description ?? "" }));

app.MapGet("/update/{name}", (string name) =>
{
    string path = Path.Combine(store.UpdateDir, Path.GetFileName(name));
    return File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
});

// Rhymes: words of <DataDir>/words.txt (or the system word list) that end like the given word.
app.MapGet("/api/service/GetRhymesAsync", (string? word) => Results.Json(store.Rhymes(word ?? "")));

app.Run();

static bool Same(string? a, string? b) => !string.IsNullOrEmpty(a) && string.Equals(a.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

static object DeviceJson(Device d) => new
{
    code = 0, error = 0, msg = (string?)null, data = (object?)null,
    DeviceNumber = 0, d.DeviceName, d.MachineId, d.ActivatedOnDt, d.Activated
};

static string NewCode(Records r)
{
    string code;
    do code = Convert.ToHexString(RandomNumberGenerator.GetBytes(6)).ToLowerInvariant();
    while (r.Shares.Any(s => s.SharingCode == code));
    return code;
}

record LoginReq(string? UserEmail, string? Password, string? deviceName, string? deviceId, int deviceType);
record RegisterReq(string? Username, string? UserEmail, string? Password);
record TrialReq(string? email, string? trialReason, string? trialDesc);
record DeviceReq(string? UserEmail, string? MachineId);
record HistoryReq(string? Email);
record UnshareReq(string? Email, string? SongSharingCode);
record VersionReq(int DeviceType, string? Version);
record ShareReq(string? Email, string? SharedToEmail, List<string>? ShredToEmails, string? CloudFileShareId, string? SharedCloudUserEmail,
    string? ShareComments, string? Notes, string? RevisionNotes, string? SongName, string? GenreName, string? SongDetails, string? DriveShareURL,
    int ShareStatus, string? CloudDriveUserEmail, int SharedOnDT, int ExpiredOnDT, string? SharedToName);
