/*
 * Wraps the app's calls to its web services: sign-in, sign-up and password reset, subscription and
 * license checks, device lists and device changes, song sharing, version info, trial details and
 * rhyme lookup. Each public method builds a request model, serialises it with Newtonsoft.Json into
 * a UTF-8 JSON body or a query string, sends it through a fresh HttpClient and parses the reply
 * into a typed model. State is shared through the Configuration object. LoginAsync writes the
 * token, user id and email into it, and every call other than login, sign-up and password reset
 * reads Token back for a Bearer header, so a successful login should come first.
 * ValidateSubscription writes license fields back and saves settings. Each method catches its own
 * exceptions, so callers get null, false, string.Empty or a fixed integer code instead of an
 * exception.
 */
using MusicApp.Models;
using MusicApp.Models.APIModels;
using MusicApp.Models.APIModels.LicenseResposeModel;
using MusicApp.Models.Activation;
using MusicApp.Models.TrialDetailsModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MusicApp.Models
{
    /// <summary>
    /// Keeps no connection between calls: each method creates and disposes its own HttpClient
    /// inside a using block. The only state carried across calls is the cts field and the
    /// Configuration object.
    /// </summary>
    public class HttpCom
    {
        /// <summary>
        /// Passed as the cancellation token to several of the POST calls. Nothing in the class
        /// assigns it, so it keeps its default value, which never signals cancellation.
        /// </summary>
        private CancellationToken cts;

        /// <summary>
        /// Fetched once when the HttpCom is constructed. Its Token and UserEmail are read at the
        /// moment each request is built, so values written by LoginAsync are picked up by calls
        /// made afterwards on the same object.
        /// </summary>
        private Configuration config = Configuration.GetInstance;

        /// <summary>
        /// Posts the email with a generated device id and the machine name, and returns the parsed
        /// reply. The result is null when the request throws, the body is empty or the body does
        /// not parse. The HTTP status is not examined, so any body that parses into
        /// ResLoginRegister is returned, and a reply without a token is still handed back for the
        /// caller to inspect.
        /// </summary>
        public async Task<ResLoginRegister> LoginAsync(string email)
        {
            ResLoginRegister res = null;

            try
            {
                // ServicePointManager.SecurityProtocol is a process-wide setting, so this
                // assignment also governs every later connection in the process. Each method here
                // sets it again before opening its client.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                SysFingerPrint fp = new SysFingerPrint();
                // Password is sent as null and deviceType as 0. deviceId is whatever
                // SysFingerPrint.Generate returns for this machine.
                ReqLogin req = new ReqLogin
                {
                    UserEmail = email,
                    Password = null,
                    deviceId = fp.Generate(),
                    deviceName = System.Environment.MachineName,
                    deviceType = 0
                };

                using (var httpClient = new HttpClient())
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");

                    var httpResponseMessage = await httpClient.PostAsync(AppInfo.LoginAPI, httpContent);

                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            res = JsonConvert.DeserializeObject<ResLoginRegister>(responseContent);

                            // The token check gates every write below. With a missing or
                            // whitespace-only token, the values already in Configuration stay
                            // exactly as they were.
                            if(res != null && !string.IsNullOrWhiteSpace(res.token))
                            {
                                config.UserFullName = res.userFullName;
                                // The email stored is the one the caller passed in, not a value
                                // from the reply. The device, share and trial calls read Email.
                                config.UserEmail = email;
                                config.Email = email;
                                config.UserId = res.userId;
                                // This token is what the later requests in this class put into
                                // their Bearer Authorization header.
                                config.Token = res.token;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return res;
        }

        /// <summary>
        /// Posts the user name and email to the register endpoint and returns the parsed reply, or
        /// null on an exception or an empty body. Unlike LoginAsync it writes nothing to
        /// Configuration, so signing up does not by itself leave a token for later calls.
        /// </summary>
        public async Task<ResLoginRegister> SignupAsync(string userName, string email)
        {
            ResLoginRegister res = null;

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                ReqRegister req = new ReqRegister
                {
                    Username = userName,
                    UserEmail = email,
                };

                using (var httpClient = new HttpClient())
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");

                    var httpResponseMessage = await httpClient.PostAsync(AppInfo.RegisterAPI, httpContent);

                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            res = JsonConvert.DeserializeObject<ResLoginRegister>(responseContent);
                        }
                    }
                }
            }
            catch (Exception) { }

            return res;
        }

        /// <summary>
        /// Reuses the login request model with only UserEmail set, leaving its other fields at
        /// their defaults, and posts it to the password-reset endpoint. No Bearer header is sent
        /// and Configuration is untouched. The parsed reply, or null, is returned.
        /// </summary>
        public async Task<ResLoginRegister> ForgotPwAsync(string email)
        {
            ResLoginRegister res = null;

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                SysFingerPrint fp = new SysFingerPrint();
                ReqLogin req = new ReqLogin
                {
                    UserEmail = email
                };

                using (var httpClient = new HttpClient())
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");

                    var httpResponseMessage = await httpClient.PostAsync(AppInfo.ForgotPwAPI, httpContent);

                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            res = JsonConvert.DeserializeObject<ResLoginRegister>(responseContent);
                        }
                    }
                }
            }
            catch (Exception) { }

            return res;
        }

        /// <summary>
        /// Asks the server for the subscription tied to the stored UserEmail and this machine's
        /// fingerprint, and acts on a single accepted reply shape. On that reply it marks the app
        /// registered and stores the license fields. A null UserEmail makes EscapeDataString throw,
        /// and that failure, like any failure before the license block, is swallowed with
        /// Configuration unchanged.
        /// </summary>
        public async Task ValidateSubscription()
        {
            try
            {
                SysFingerPrint fp = new SysFingerPrint();
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                using (HttpClient httpClient = new HttpClient())
                {
                    string email = config.UserEmail;
                    string fingerprint = fp.Generate();
                    // Both values are percent-encoded, so a plus sign goes out as %2B and an
                    // ampersand as %26. Neither can split the query or be read back as a space.
                    string url = AppInfo.ValidateSubscriptionURL + "?email=" + Uri.EscapeDataString(email) + "&machineId=" + Uri.EscapeDataString(fingerprint);
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);
                    var httpResponseMessage = await httpClient.GetAsync(url);
                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            ResAPI res = JsonConvert.DeserializeObject<ResAPI>(responseContent);
                            // All four tests must pass: a parsed reply, error equal to 0, code
                            // exactly 3754 and a non-empty msg. Any other reply, including one
                            // that parses cleanly, is ignored and changes nothing.
                            if (res != null && res.error == 0 && res.code == 3754 && !string.IsNullOrEmpty(res.msg))
                            {
                                // msg is treated as Base64 text decoded as UTF-8. Malformed Base64
                                // throws FormatException before this assignment, and the outer
                                // catch skips everything below.
                                config.LicenseKey = Encoding.UTF8.GetString(Convert.FromBase64String(res.msg));
                                LicenseResposeModel response = JsonConvert.DeserializeObject<LicenseResposeModel>(res.data.ToString());

                                config.IsRegistered = true;
                                config.Licence_Type = response.License_Type;
                                config.LicenseKey = response.License_Key;
                                // Created_Date must match the pattern in the invariant culture.
                                // That means month and day, a four-digit year, and a 12-hour time
                                // with an AM or PM designator. A differently shaped string throws
                                // FormatException here. The assignments above then stay in memory,
                                // but SetLicenseData and SaveSettings are skipped.
                                config.LicenseCreatedDate = DateTime.ParseExact(response.Created_Date, "M/d/yyyy h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
                                config.LicenseRemainingDays = response.Remaining_Days;
                                config.SubscriptionStatus = (int) LicenscActivationSource.SWBD_Login;
                                // SetLicenseData and SaveSettings come after all the license
                                // values are assigned, so both see the new values rather than the
                                // previous ones.
                                config.SetLicenseData();
                                config.IsDbBackupOn = true;
                                config.SaveSettings();
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the integer from MakeRequest for the activation endpoint; the possible values
        /// are described on MakeRequest.
        /// </summary>
        public Task<int> ActivateLicense(ReqLicense request)
        {
            return MakeRequest(AppInfo.LicenseActivateURL, request);
        }

        /// <summary>
        /// Same handling as ActivateLicense, sent to the license-check endpoint.
        /// </summary>
        public Task<int> CheckLicense(ReqLicense request)
        {
            return MakeRequest(AppInfo.CheckLicenseURL, request);
        }
        /// <summary>
        /// Returns the key-type object or null, as produced by CheakKeyRequest for the key-type
        /// endpoint.
        /// </summary>
        public Task<returnKeytype> CheckKeytype(ReqLicense request)
        {
            return CheakKeyRequest(AppInfo.Keytype, request);
        }


        /// <summary>
        /// Supplies the user-details endpoint to the two-argument getUserDetails below. The two
        /// overloads are told apart by argument count.
        /// </summary>
        public Task<userDetails> getUserDetails(string email)
        {
            return getUserDetails(AppInfo.getUserDetails, email);
        }
        /// <summary>
        /// Returns true only when the server's body parses as a boolean true; see
        /// removeSecondLicenseReq.
        /// </summary>
        public Task<bool> removeSecondLicense(ReqLicense request)
        {
            return removeSecondLicenseReq(AppInfo.removeSecondLicense, request);
        }



        /// <summary>
        /// Posts the request with the Bearer token and expects a bare boolean body, not a JSON
        /// object. bool.TryParse ignores case and surrounding whitespace, so "True" or " false "
        /// both parse. A JSON envelope such as one carrying msg does not parse and yields false, as
        /// do an empty body and any exception.
        /// </summary>
        private async Task<bool> removeSecondLicenseReq(String apiUrl, ReqLicense request)
        {
            bool apiRes = false;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var httpClient = new HttpClient())
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);
                    var httpResponseMessage = await httpClient.PostAsync(apiUrl, httpContent, cts);

                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            if(bool.TryParse(responseContent,out bool value))
                            {
                                apiRes = value;
                            };
                           
                        }
                    }
                }
            }
            catch (Exception e) { }

            return apiRes;
        }
        /// <summary>
        /// Shared by ActivateLicense and CheckLicense. It returns the code field of the parsed
        /// ResAPI whatever its error or msg values are. An HttpRequestException, such as a failed
        /// connection, returns -1, so callers can tell a network failure from other outcomes. A
        /// timeout raises TaskCanceledException rather than HttpRequestException, so it falls to
        /// the general catch.
        /// </summary>
        private async Task<int> MakeRequest(string api, ReqLicense request)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var httpClient = new HttpClient())
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);
                    var httpResponseMessage = await httpClient.PostAsync(api, httpContent);

                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            ResAPI res = JsonConvert.DeserializeObject<ResAPI>(responseContent);

                            if (res != null)
                            {
                                return res.code;
                            }
                        }
                    }
                }
            }
            catch (HttpRequestException httpEx) { return -1; }
            catch (Exception) { }

            // Reached for an empty body, a body that deserialises to null, a JSON parse error or
            // any exception other than HttpRequestException.
            return 1560;
        }

        /// <summary>
        /// Posts the license request and returns the reply's DeviceList member, typed
        /// returnKeytype, only when msg equals "success". The string comparison is ordinal and
        /// case-sensitive, so "Success" yields null, as do an empty body and any exception.
        /// </summary>
        public async Task<returnKeytype> CheakKeyRequest(string api, ReqLicense request)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var httpClient = new HttpClient())
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);
                    var httpResponseMessage = await httpClient.PostAsync(api, httpContent, cts);

                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            ResAPIKeyType res = JsonConvert.DeserializeObject<ResAPIKeyType>(responseContent);

                            if (res != null && res.msg == "success")
                            {
                                return res.DeviceList;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return null;
        }
        /// <summary>
        /// Unlike the other methods, this one checks IsSuccessStatusCode before reading, so a 404
        /// or 500 reply returns null without its body being parsed. A null email makes
        /// EscapeDataString throw, which also ends in null.
        /// </summary>
        public async Task<userDetails> getUserDetails(string api, string email)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var httpClient = new HttpClient())
                {

                    string url = api + "?email=" + Uri.EscapeDataString(email);

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);
                    var httpResponseMessage = await httpClient.GetAsync(url);

                    if (httpResponseMessage.IsSuccessStatusCode)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            userDetailsRes res = JsonConvert.DeserializeObject<userDetailsRes>(responseContent);

                            // Only the userDetails member is returned. The msg field is used
                            // solely as the success test.
                            if (res != null && res.msg == "success")
                            {
                                return res.userDetails;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return null;
        }
        /// <summary>
        /// Returns true only for a reply whose msg is "success". A refused request, an empty body
        /// and any exception all return false, so the caller cannot tell these apart.
        /// </summary>
        public async Task<bool> SendSongShareDetails(ReqSongShareHistory request)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var httpClient = new HttpClient())
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);

                    // The share endpoints use their own host rather than ServerURL.
                    var httpResponseMessage = await httpClient.PostAsync(AppInfo.ApiURL("https://admin.example/api/service/sharesong"), httpContent);

                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            ResAPI res = JsonConvert.DeserializeObject<ResAPI>(responseContent);
                            if (res != null && res.msg == "success")
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return false;
        }
        /// <summary>
        /// Returns the history list from a "success" reply. Null covers every failure. An empty
        /// list, if the server sends one, deserialises as an empty list, so it stays
        /// distinguishable from failure.
        /// </summary>
        public async Task<List<ReqSongShareHistory>> GetShareHistory(ReqShareHistory request)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var httpClient = new HttpClient())
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);
                    var httpResponseMessage = await httpClient.PostAsync(AppInfo.ApiURL("https://admin.example/api/service/songsharehistory"), httpContent, cts);

                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            ResAPIHistory res = JsonConvert.DeserializeObject<ResAPIHistory>(responseContent);

                            if (res != null && res.msg == "success")
                            {
                                return res.history;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return null;
        }


        /// <summary>
        /// Returns the DeviceList of a "success" reply. Any other reply, an empty body or an
        /// exception gives null.
        /// </summary>
        public async Task<List<returnDeviceList>> GetActiveDevice(DeviceList request)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var httpClient = new HttpClient())
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);
                    var httpResponseMessage = await httpClient.PostAsync(AppInfo.ActiveDeviceList, httpContent, cts);

                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            ResAPIDeviceList res = JsonConvert.DeserializeObject<ResAPIDeviceList>(responseContent);

                            if (res != null && res.msg == "success")
                            {
                                return res.DeviceList;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return null;
        }
        /// <summary>
        /// On a "success" reply it returns the reply's error field, so a success is reported as
        /// whatever error value the server placed there. Every other outcome, exceptions included,
        /// returns 8820, which keeps failures distinguishable from parsed successes.
        /// </summary>
        public async Task<int> ActiveDeactivateDevice(Activatedeactivatedevice request)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var httpClient = new HttpClient())
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);
                    var httpResponseMessage = await httpClient.PostAsync(AppInfo.ActiveDeactivateDevice, httpContent, cts);

                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            ResAPIDeviceList res = JsonConvert.DeserializeObject<ResAPIDeviceList>(responseContent);

                            if (res != null && res.msg == "success")
                            {
                                // The msg test decides success; the returned number comes from a
                                // different field of the same reply.
                                return res.error;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return 8820;
        }

        /// <summary>
        /// Returns the whole parsed Versioncontrol only when its msg is "success", so callers read
        /// every version field from one object. Otherwise the result is null.
        /// </summary>
        public async Task<Versioncontrol> CheakVersion(InputVersioncontrol request)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var httpClient = new HttpClient())
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);
                    var httpResponseMessage = await httpClient.PostAsync(AppInfo.CheakVersion, httpContent, cts);

                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            Versioncontrol res = JsonConvert.DeserializeObject<Versioncontrol>(responseContent);

                            if (res != null && res.msg == "success")
                            {
                                return res;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
        /// <summary>
        /// Deserialises to dynamic, which Newtonsoft turns into a JObject for a JSON object, and
        /// reads versionDesc by name at runtime. No msg check is made here, unlike the other
        /// methods. A missing property or any exception returns string.Empty.
        /// </summary>
        public async Task<String> GetVersionDesc(InputVersioncontrol request)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var httpClient = new HttpClient())
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);
                    var httpResponseMessage = await httpClient.PostAsync(AppInfo.versionDesc, httpContent, cts);

                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            dynamic versionRes = JsonConvert.DeserializeObject<dynamic>(responseContent);

                            if (versionRes != null && versionRes.versionDesc != null)
                            {
                                // ToString on the JSON token yields its text for a plain string
                                // value.
                                return versionRes.versionDesc.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }
        /// <summary>
        /// Same reply handling as ActiveDeactivateDevice, sent to the delete endpoint: the error
        /// field on a "success" reply, 8820 otherwise.
        /// </summary>
        public async Task<int> DeleteDevice(Activatedeactivatedevice request)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var httpClient = new HttpClient())
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);
                    var httpResponseMessage = await httpClient.PostAsync(AppInfo.DeleteDevice, httpContent, cts);

                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            ResAPIDeviceList res = JsonConvert.DeserializeObject<ResAPIDeviceList>(responseContent);

                            if (res != null && res.msg == "success")
                            {
                                return res.error;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return 8820;
        }


        /// <summary>
        /// Returns true only for a "success" reply. An empty body, a refusal or an exception gives
        /// false, like SendSongShareDetails.
        /// </summary>
        public async Task<bool> SongUnshare(ReqSongUnshare request)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var httpClient = new HttpClient())
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);
                    var httpResponseMessage = await httpClient.PostAsync(AppInfo.ApiURL("https://admin.example/api/service/songunshare"), httpContent, cts);

                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            ResAPI res = JsonConvert.DeserializeObject<ResAPI>(responseContent);

                            if (res != null && res.msg == "success")
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Copies only email, trialDesc and trialReason from the input into a new TrialDetails, so
        /// any other values on the input are not sent. A null input throws during the copy and
        /// returns false.
        /// </summary>
        public async Task<bool> addUserTrialDetails(TrialDetails input)
        {
            bool res = false;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                SysFingerPrint fp = new SysFingerPrint();
                TrialDetails TD = new TrialDetails
                {
                    email = input.email,
                    trialDesc = input.trialDesc,
                    trialReason = input.trialReason
                };

                using (var httpClient = new HttpClient())
                {
                    
                    var httpContent = new StringContent(JsonConvert.SerializeObject(TD), Encoding.UTF8, "application/json");

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);
                    var httpResponseMessage = await httpClient.PostAsync(AppInfo.addUserTrialDetails, httpContent, cts);

                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            // Any non-empty body counts as success; neither the body's content nor
                            // the HTTP status is examined.
                            res = true;
                        }
                    }
                }
            }
            catch (Exception e) { }

            return res;
        }

        /// <summary>
        /// Sends the word as a percent-encoded query value and expects the body to be a JSON array
        /// of strings. An object or other shape fails to deserialise, and that exception, like a
        /// null word or a network error, returns null.
        /// </summary>
        public async Task<List<string>> GetRhyme(string word)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var httpClient = new HttpClient())
                {
                    string url = AppInfo.getRhymes + "?word=" + Uri.EscapeDataString(word);

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);
                    var httpResponseMessage = await httpClient.GetAsync(url);

                    if (httpResponseMessage != null && httpResponseMessage.Content != null)
                    {
                        var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            List<string> res = JsonConvert.DeserializeObject<List<string>>(responseContent);

                            // A body of the JSON literal null deserialises to null and falls
                            // through to the null return below.
                            if (res != null)
                            {
                                return res;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return null;
        }
    }
}
