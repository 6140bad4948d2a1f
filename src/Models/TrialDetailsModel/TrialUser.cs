/*
 * Sends a user's trial request to the server through HttpCom and hands back the pending result as
 * a task. TrialDetails carries the request, TrialUserDetails holds licence and install fields, and
 * TrialUser copies the caller's input into a fresh TrialDetails before making the call.
 */
using System;
using System.Threading.Tasks;

namespace MusicApp.Models.TrialDetailsModel
{
    public class TrialDetails
    {
        public string email { get; set; }
        public string trialReason { get; set; }
        public string trialDesc { get; set; }
    }

    public class TrialUserDetails
    {
        public string email { get; set; }
        public string incrypkey { get; set; }
        public string InstallDt { get; set; }
        public int Licence_Type { get; set; }
        public int TrialLicence_Count { get; set; }
    }
    public class TrialUser
    {
        /// <summary>
        /// Returns HttpCom's task directly; if anything throws while building the request or
        /// starting the call, such as a null input, it is caught and a completed task holding false
        /// is returned.
        /// </summary>
        public Task<Boolean> addUserTrialDetails(TrialDetails input)
        {
            try
            {
                Activation.SysFingerPrint sysFingerPrint = new Activation.SysFingerPrint();

                // Only the three request fields are copied, so the object sent is separate from
                // the caller's instance.
                TrialDetails t = new TrialDetails()
                {
                    email = input.email,
                    trialDesc = input.trialDesc,
                    trialReason = input.trialReason
                };

                HttpCom httpCom = new HttpCom();

                return httpCom.addUserTrialDetails(t);
            }
            catch (Exception ex)
            {

            }

            return Task.FromResult(false);

        }
    }
}
