using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using MusicApp.Models;
using MusicApp.Models.Activation;
using MusicApp.Models.APIModels;
using MusicApp.Models.ContactDetails;
using Xunit;

namespace MusicApp.Tests
{
    /// <summary>
    /// Starts stubs/ApiServer on a free 127.0.0.1 port with a fresh data folder. MUSICAPP_API_URL is
    /// set when the test assembly loads, before AppInfo builds its API addresses from it.
    /// </summary>
    public sealed class ApiServerFixture : IDisposable
    {
        public static readonly string Url;
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "musicapp-apiserver-" + Guid.NewGuid().ToString("N"));
        readonly Process _Server;

        static ApiServerFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
        }

        [ModuleInitializer]
        internal static void PointApiAtStandIn() => Environment.SetEnvironmentVariable("MUSICAPP_API_URL", Url);

        public ApiServerFixture()
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "ApiServer")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
            string config = AppContext.BaseDirectory.Contains("Release") ? "Release" : "Debug";
            string dll = Path.Combine(dir, "stubs", "ApiServer", "bin", config, "net10.0", "ApiServer.dll");
            _Server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url} --DataDir \"{DataDir}\"") { UseShellExecute = false });
            var deadline = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try { using (new TcpClient("127.0.0.1", new Uri(Url).Port)) break; }
                catch (SocketException) when (DateTime.Now < deadline) { Thread.Sleep(200); }
            }
        }

        public void Dispose()
        {
            _Server.Kill();
            _Server.WaitForExit();
        }
    }

    public class AccountTests : IClassFixture<ApiServerFixture>
    {
        readonly ApiServerFixture _Api;
        readonly Configuration config = Configuration.GetInstance;

        public AccountTests(ApiServerFixture api)
        {
            _Api = api;
            config.OpenConnection();
        }

        static string NewEmail() => Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";

        async Task<string> SignIn()
        {
            string email = NewEmail();
            var com = new HttpCom();
            await com.SignupAsync("Ann Writer", email);
            await com.LoginAsync(email);
            return email;
        }

        [Fact]
        public async Task SignInAndRegister()
        {
            var com = new HttpCom();
            string email = NewEmail();
            config.Token = null;

            Assert.Equal(1, (await com.LoginAsync(email)).error);
            Assert.Null(config.Token);

            Assert.Equal(0, (await com.SignupAsync("Ann Writer", email)).error);
            var again = await com.SignupAsync("Ann Writer", email);
            Assert.NotEqual(0, again.error);
            Assert.False(string.IsNullOrEmpty(again.msg));

            var res = await com.LoginAsync(email);
            Assert.Equal(0, res.error);
            Assert.Equal("Ann Writer", config.UserFullName);
            Assert.False(string.IsNullOrEmpty(config.Token));
            // The device, share and trial calls read Email: sign-in sets it with UserEmail.
            Assert.Equal(email, config.UserEmail);
            Assert.Equal(email, config.Email);

            Assert.Equal(0, (await com.ForgotPwAsync(email)).error);
            Assert.Equal("Ann Writer", (await new ActManager().getuserDetails(email)).userName);
        }

        [Fact]
        public async Task ActivationRefusedLeavesLicenceUnregistered()
        {
            string email = await SignIn();
            config.IsRegistered = false;
            config.SubscriptionStatus = 0;
            config.Licence_ActiveDate = null;
            config.LicenseCreatedDate = null;
            var act = new ActManager();
            // The activation window refuses an empty e-mail field before calling the server.
            Assert.False(Utility.IsValid(""));

            Assert.Equal(4877, await act.ActivateLicense("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", email));
            Assert.Equal("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", config.LicenseKey);
            Assert.Null(await act.CheckActivationKeyType(config.LicenseKey, email));
            Assert.NotEqual(3754, await act.CheckActivation(config.LicenseKey, email));

            await new HttpCom().ValidateSubscription();
            Assert.False(config.IsRegistered);

            // No licence dates yet: the licence row is still written and reads back unregistered.
            config.FreeSongCount = 7;
            config.SetLicenseData();
            config.FreeSongCount = 0;
            config.GetLicenseSettings();
            Assert.Equal(7, config.FreeSongCount);
            Assert.Equal(email, config.Email);
            Assert.False(config.IsRegistered);
        }

        [Fact]
        public async Task ShareSongReadHistoryAndUnshare()
        {
            string email = await SignIn();
            var com = new HttpCom();
            Assert.True(await com.SendSongShareDetails(new ReqSongShareHistory
            {
                Email = config.Email,
                SongName = Uri.EscapeDataString("My Song"),
                ShredToEmails = new List<string> { "bo@example.org", "cy@example.org" },
                CloudFileShareId = "file-1",
                SharedOnDT = 1700000000
            }));

            var history = await com.GetShareHistory(new ReqShareHistory { Email = config.Email });
            Assert.Equal(new[] { "bo@example.org", "cy@example.org" }, history.Select(h => h.SharedToEmail).OrderBy(e => e));
            Assert.All(history, h => Assert.Equal("My%20Song", h.SongName));

            string code = history.First(h => h.SharedToEmail == "bo@example.org").SharingCode;
            Assert.True(await com.SongUnshare(new ReqSongUnshare { Email = email, SongSharingCode = code }));
            Assert.False(await com.SongUnshare(new ReqSongUnshare { Email = email, SongSharingCode = code }));
            Assert.Equal("cy@example.org", Assert.Single(await com.GetShareHistory(new ReqShareHistory { Email = email })).SharedToEmail);
        }

        [Fact]
        public async Task ListSwitchAndDeleteDevice()
        {
            await SignIn();
            var com = new HttpCom();
            string machineId = new SysFingerPrint().Generate();

            var device = Assert.Single(await com.GetActiveDevice(new DeviceList { UserEmail = config.Email }));
            Assert.Equal(machineId, device.MachineId);
            Assert.Equal(Environment.MachineName, device.DeviceName);
            Assert.Equal(1, device.Activated);

            var request = new Activatedeactivatedevice { UserEmail = config.Email, MachineId = machineId };
            Assert.Equal(3420, await com.ActiveDeactivateDevice(request));
            Assert.Equal(0, Assert.Single(await com.GetActiveDevice(new DeviceList { UserEmail = config.Email })).Activated);
            Assert.Equal(3420, await com.ActiveDeactivateDevice(request));
            Assert.Equal(1, Assert.Single(await com.GetActiveDevice(new DeviceList { UserEmail = config.Email })).Activated);

            Assert.Equal(3420, await com.DeleteDevice(request));
            Assert.Empty(await com.GetActiveDevice(new DeviceList { UserEmail = config.Email }));
            Assert.Equal(9221, await com.DeleteDevice(request));
            Assert.Equal(8820, await com.ActiveDeactivateDevice(request));
        }

        [Fact]
        public async Task UpdateCheckReadsUpdateIni()
        {
            Assert.NotNull(config.AppVersion);
            string updateDir = Path.Combine(_Api.DataDir, "update");
            string ini = Path.Combine(updateDir, "update.ini");
            File.Delete(ini);
            Assert.False((await new Updater().CheckForUpdate()).HasAppUpdateAvailable);

            string zip = Path.Combine(updateDir, "IxnoNor.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                archive.CreateEntry("IxnoNor/9.0.0/setup.exe");
            var newer = new Version(config.AppVersion.Major + 1, 0, 0, 0);
            File.WriteAllText(ini, $"[application]\nprogram_version={newer}\nprogram_hash=\nprogram_size={new FileInfo(zip).Length}\n" +
                $"program_url={ApiServerFixture.Url}/update/IxnoNor.zip\nforce_update=0\nprogram_desc=Faster sync#Fixes\n");

            var updater = new Updater();
            Assert.True((await updater.CheckForUpdate()).HasAppUpdateAvailable);
            Assert.False(updater.ForceUpdate);
            var com = new HttpCom();
            var version = new InputVersioncontrol { DeviceType = 0, Version = config.AppVersion.ToString() };
            Assert.False((await com.CheakVersion(version)).versioncheak);
            Assert.Equal("Faster sync#Fixes", await com.GetVersionDesc(version));

            // The package lands under the name UpdateWin unpacks.
            string package = AppInfo.AppDataDirPath + "\\" + AppInfo.AppzipName;
            File.Delete(package);
            Assert.True(await updater.DownloadAppUpdate());
            Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(package));

            File.WriteAllText(ini, $"[application]\nprogram_version={config.AppVersion}\nprogram_size=1\nprogram_url=x\nforce_update=1\n");
            Assert.False((await new Updater().CheckForUpdate()).HasAppUpdateAvailable);
        }

        [Fact]
        public void RememberedSignInSurvivesARestart()
        {
            config.UserEmail = "dee@example.org";
            config.Token = "token-1";
            config.RememberMe = true;
            config.SaveSettings();

            // Restart, a later save, restart again.
            config.RememberMe = false;
            config.UserEmail = config.Token = null;
            config.GetSettings();
            config.SaveSettings();
            config.RememberMe = false;
            config.UserEmail = config.Token = config.Email = null;
            config.GetSettings();
            Assert.Equal("dee@example.org", config.UserEmail);
            Assert.Equal("token-1", config.Token);
            // The device, share and trial calls read Email, also when no licence row holds it.
            Assert.Equal("dee@example.org", config.Email);
        }

        [Fact]
        public void FeedbackLinkCarriesASignedToken()
        {
            string token = new MusicApp.Models.productroad.productroadJwtManager().CreateProductRoadJwtToken("dee@example.org", "Dee");
            // The token goes into the feedback address as it is, so it holds only URL-safe characters.
            Assert.Matches("^[A-Za-z0-9_-]+\\.[A-Za-z0-9_-]+\\.[A-Za-z0-9_-]+$", token);
            string payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
            payload = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=')));
            Assert.Contains("\"email\":\"dee@example.org\"", payload);
            Assert.Contains("\"name\":\"Dee\"", payload);
        }

        [Fact]
        public void ContactsAddEditDelete()
        {
            var db = config._SqliteManager;
            Assert.True(db.InsertContact(new ContactDetailsModel { FirstName = "Eve", LastName = "Lane", Email = "eve@example.org" }));
            var contact = db.GetAllContacts().Single(c => c.Email == "eve@example.org");
            Assert.Equal("Eve Lane", contact.FullName);

            contact.LastName = "Stone";
            Assert.True(db.UpdateContact(contact));
            Assert.Equal("Stone", db.GetAllContacts().Single(c => c.ContactId == contact.ContactId).LastName);

            Assert.True(db.DeleteContact(contact.ContactId));
            Assert.DoesNotContain(db.GetAllContacts(), c => c.ContactId == contact.ContactId);
            Assert.False(db.DeleteContact(contact.ContactId));
        }
    }
}
