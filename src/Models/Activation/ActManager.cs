/*
 * Wraps the license web calls: each method except getuserDetails builds a ReqLicense stamped with
 * the machine id from SysFingerPrint.Generate, and each hands its request or email to a new
 * HttpCom and returns that call's task unawaited. Any exception thrown while building or starting
 * a request is swallowed. The Task-returning methods then return null rather than a task, so
 * callers must check before awaiting. Only ActivateLicense fills deviceName and deviceType, and
 * only it writes to the shared Configuration.
 */
using MusicApp.Models.APIModels;
using System;
using System.Threading.Tasks;

namespace MusicApp.Models.Activation
{
    public class ActManager
    {
        /// <summary>
        /// Shared Configuration instance taken when the manager is built; ActivateLicense writes
        /// the key and email into it.
        /// </summary>
        Configuration config = Configuration.GetInstance;

        public Task<int> ActivateLicense(string key, string email)
        {
            try
            {
                LogWriter.Log("ActivateLicense", "1");
                SysFingerPrint fp = new SysFingerPrint();
                ReqLicense req = new ReqLicense
                {
                    AppName = "SongwritersdB",
                    LicenseKey = key,
                    MachineId = fp.Generate(),
                    RegisteredEmail = email,
                    deviceName = Environment.MachineName,
                    deviceType = 0
                };
                // Key and email are stored before the request goes out and are not rolled back, so
                // they stay in Configuration even if the returned task later reports failure.
                config.LicenseKey = key;
                config.Email = email;
                HttpCom com = new HttpCom();
                Task<int> t = com.ActivateLicense(req);
                return t;
            }
            catch (Exception ex)
            {
            }
            // Reached only when an exception was caught above; the caller gets null, not a faulted
            // task.
            return null;
        }

        public Task<int> CheckActivation(string key, string email)
        {
            try
            {
                SysFingerPrint fp = new SysFingerPrint();
                ReqLicense req = new ReqLicense
                {
                    AppName = "SongwritersdB",
                    LicenseKey = key,
                    MachineId = fp.Generate(),
                    RegisteredEmail = email
                };
                HttpCom com = new HttpCom();
                Task<int> t = com.CheckLicense(req);
                return t;
            }
            catch (Exception ex)
            {
            }
            return null;
        }


        public Task<returnKeytype> CheckActivationKeyType(string key, string email)
        {
            try
            {
                SysFingerPrint fp = new SysFingerPrint();
                ReqLicense req = new ReqLicense
                {
                    AppName = "SongwritersdB",
                    LicenseKey = key,
                    MachineId = fp.Generate(),
                    RegisteredEmail = email
                };
                HttpCom com = new HttpCom();
                Task<returnKeytype> t = com.CheckKeytype(req);
                return t;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        public Task<userDetails> getuserDetails(string email)
        {
            try
            {
                SysFingerPrint fp = new SysFingerPrint();
                HttpCom com = new HttpCom();
                Task<userDetails> t = com.getUserDetails(email);
                return t;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        public bool RemoveSecondLicense(string key, string email)
        {
            bool isRemove = false;
            try
            {
                SysFingerPrint fp = new SysFingerPrint();
                ReqLicense req = new ReqLicense
                {
                    AppName = "SongwritersdB",
                    LicenseKey = key,
                    MachineId = fp.Generate(),
                    RegisteredEmail = email
                };
                HttpCom com = new HttpCom();
                // The call's outcome is not checked; isRemove becomes true as soon as
                // removeSecondLicense returns without throwing, so false means an exception was
                // raised during setup or the call.
                com.removeSecondLicense(req);
                isRemove = true;
            }
            catch (Exception ex)
            {
            }
            return isRemove;
        }
    }
}
