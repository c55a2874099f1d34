/*
 * Carries the outcome of a login check, with a failure reason, trial days left and an admin-mode
 * flag.
 */
namespace Melreren.AlvaDex
{
    public class LoginResult
    {
        public bool Successful { get; set; }

        public LoginResult.FailureReasons FailureReason { get; set; }

        /// <summary>
        /// Used by non-purchased instances to count down the trial days.
        /// </summary>
        public int TrialDaysToRun { get; set; }

        public bool AllowAdminMode { get; set; }

        public LoginResult()
        {
            // Defaults report success, so a failure needs Successful set to false; FailureReason
            // stays Other unless it is set.
            Successful = true;
            FailureReason = FailureReasons.Other;

            TrialDaysToRun = 0;
            AllowAdminMode = false;

        }

        public enum FailureReasons
        {
            Other,
            TrialExpired
        }

    }
}
