/*
 * Implements the IWcfService operations a client calls: login and logout, reading and switching
 * the active profile, saving profiles and settings, exporting configuration and running
 * design-mode actions. Most operations first pass the caller's UserInfo to CheckLoggedInUser,
 * which repeats UserLogin whenever the SID or name differs from the one held in
 * Configuration.OnlyConfiguration, so a user switch is picked up on any such call. All state is
 * shared through that single configuration object, which many of the operations lock before
 * reading or changing it. Where an operation catches exceptions it logs them and reports failure
 * in its result, except IsAdminModeAllowed, which rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melreren.AlvaDex
{
    class WcfService : IWcfService
    {
        #region Login, logout
        /// <summary>
        /// Checks run in order: the stored expiry flag, then the days left from the expiry date
        /// string, then the caller's identity, and the first failure returns at once. A user is
        /// logged in only when userInfo is non-null with non-empty Sid and AppDir; otherwise
        /// Successful is false with no FailureReason set.
        /// </summary>
        public LoginResult UserLogin(UserInfo userInfo)
        {
            LoginResult result = new LoginResult();
            result.Successful = true;
            // This flag lets later logins fail straight away without recomputing the remaining
            // days.
            if (Configuration.OnlyConfiguration.TrialExpired)
            {
                result.Successful = false;
                result.FailureReason = LoginResult.FailureReasons.TrialExpired;
                return result;
            }
            result.TrialDaysToRun = Trial.DaysRemaining(Configuration.OnlyConfiguration.ExpiryDateString);
            // Zero days still allows login; only a negative count, such as -1, fails, and setting
            // TrialExpired latches that failure for every later call.
            if (result.TrialDaysToRun < 0)
            {
                Configuration.OnlyConfiguration.TrialExpired = true;
                result.Successful = false;
                result.FailureReason = LoginResult.FailureReasons.TrialExpired;
                return result;
            }
            try {
                if (userInfo != null && !Utilities.IsEmpty(userInfo.Sid) && !Utilities.IsEmpty(userInfo.AppDir))
                {
                    Utilities.LogInformation(string.Format("Login for {0}", userInfo));
                    // If LogInUser throws, the catch below turns the result into a failure and
                    // AllowAdminMode stays unset.
                    AlvaDexService.LogInUser(userInfo);
                    result.AllowAdminMode = Configuration.OnlyConfiguration.AllowAdminMode;
                }
                else result.Successful = false;
            } catch (Exception ex)
            {
                result.Successful = false;
                Utilities.LogError("ERROR in WcfService.UserLogin()", ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Reads the configuration flag without a user check; a failure is logged and then rethrown
        /// to the caller.
        /// </summary>
        public bool IsAdminModeAllowed(UserInfo userInfo)
        {
            bool result = false;
            try
            {
                result = Configuration.OnlyConfiguration.AllowAdminMode;
            }
            catch (Exception ex)
            {
                Utilities.LogError("ERROR in WcfService.IsAdminModeAllowed()", ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Logout failures are logged and reported as false rather than thrown.
        /// </summary>
        public bool UserLogout()
        {
            bool result = true;
            try
            {
                AlvaDexService.LogOutUser();
            } catch (Exception ex)
            {
                result = false;
                Utilities.LogError(string.Format("ERROR in WcfService.UserLogout(). The exception is:\r\r{0}", ex));
            }
            return result;
        }
        #endregion

        #region Profiles
        /// <summary>
        /// Returns null when no profile is active or reading it fails; this read does not take the
        /// configuration lock.
        /// </summary>
        public string GetCurrentProfileGuid(UserInfo userInfo)
        {
            CheckLoggedInUser(userInfo);
            string result = null;
            try
            {
                if (Configuration.OnlyConfiguration.ActiveProfile != null)
                {
                    result = Configuration.OnlyConfiguration.ActiveProfile.ID;
                }
            } catch (Exception ex)
            {
                Utilities.LogError(string.Format("ERROR in WcfService.GetCurrentProfileGuid(). The exception is:\r\r{0}", ex));
            }
            return result;
        }

        /// <summary>
        /// Looks the active profile's ID up among corporate profiles first and among user profiles
        /// only if none matched, so a corporate profile wins over a user profile with the same ID.
        /// No loop breaks, so within one list the last match counts. Returns null when no profile
        /// is active, its ID is empty, nothing matches, or an exception is logged.
        /// </summary>
        public ProfileInfo GetCurrentProfileInfo(UserInfo userInfo)
        {
            CheckLoggedInUser(userInfo);
            ProfileInfo result = null;
            lock (Configuration.OnlyConfiguration)
            {
                // Repeated while the lock is held, so a user switch detected here completes before
                // the profile is read.
                CheckLoggedInUser(userInfo);
                try
                {
                    if (Configuration.OnlyConfiguration.ActiveProfile != null)
                    {
                        string guid = Configuration.OnlyConfiguration.ActiveProfile.ID;
                        if (!Utilities.IsEmpty(guid))
                        {
                            foreach (Profile p in Configuration.OnlyConfiguration.CorporateProfiles)
                            {
                                if (p.ID == guid)
                                {
                                    result = p.ToProfileInfo();
                                }
                            }
                            if (result == null)
                            {
                                foreach (Profile p in Configuration.OnlyConfiguration.UserProfiles)
                                {
                                    if (p.ID == guid)
                                    {
                                        result = p.ToProfileInfo();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utilities.LogError(string.Format("ERROR in WcfService.GetCurrentProfileInfo(). The exception is:\r\r{0}", ex));
                }
            }
            return result;
        }

        /// <summary>
        /// Same lookup as GetCurrentProfileInfo, corporate profiles before user profiles, but the
        /// result is built with ToSummaryInfo.
        /// </summary>
        public ProfileSummaryInfo GetCurrentProfileSummaryInfo(UserInfo userInfo)
        {
            CheckLoggedInUser(userInfo);
            ProfileSummaryInfo result = null;
            lock (Configuration.OnlyConfiguration)
            {
                CheckLoggedInUser(userInfo);
                try
                {
                    if (Configuration.OnlyConfiguration.ActiveProfile != null)
                    {
                        string guid = Configuration.OnlyConfiguration.ActiveProfile.ID;
                        if (!Utilities.IsEmpty(guid))
                        {
                            foreach (Profile p in Configuration.OnlyConfiguration.CorporateProfiles)
                            {
                                if (p.ID == guid)
                                {
                                    result = p.ToSummaryInfo();
                                }
                            }
                            if (result == null)
                            {
                                foreach (Profile p in Configuration.OnlyConfiguration.UserProfiles)
                                {
                                    if (p.ID == guid)
                                    {
                                        result = p.ToSummaryInfo();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utilities.LogError(string.Format("ERROR in WcfService.GetCurrentProfileInfo(). The exception is:\r\r{0}", ex));
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false without changing the active profile when the GUID matches no profile or an
        /// exception is logged.
        /// </summary>
        public bool SetCurrentProfile(string profileGuid, UserInfo userInfo)
        {
            CheckLoggedInUser(userInfo);
            bool result = true;
            try
            {
                CheckLoggedInUser(userInfo);
                Profile profile = Configuration.OnlyConfiguration.GetProfileByGuid(profileGuid);
                if (profile == null)
                {
                    result = false;
                }
                else
                {
                    Configuration.OnlyConfiguration.ChangeActiveProfileTo(profile, false);
                }
            } catch (Exception ex)
            {
                Utilities.LogError(string.Format("ERROR in WcfService.SetCurrentProfile.Excption is:\r\r{0}", ex));
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Neither locks nor catches, so exceptions from the configuration reach the caller.
        /// </summary>
        public ProfileSummaryCollection GetProfileSummaryCollection(UserInfo userInfo)
        {
            CheckLoggedInUser(userInfo);
            return Configuration.OnlyConfiguration.GetProfileSummaryCollection();
        }

        /// <summary>
        /// The user check and the read both happen inside the lock; exceptions are not caught.
        /// </summary>
        public ProfileCollection GetProfileCollection(UserInfo userInfo)
        {
            ProfileCollection collection = null;
            lock (Configuration.OnlyConfiguration)
            {
                CheckLoggedInUser(userInfo);
                collection = Configuration.OnlyConfiguration.GetAllProfiles();
            }
            return collection;
        }

        /// <summary>
        /// Closes the gap left by a removed profile: every profile whose ordinal is above
        /// removedOrdinal moves down one. For ordinals 1, 2, 3, 4 with 2 removed, the remaining 3
        /// and 4 become 2 and 3, leaving 1, 2, 3.
        /// </summary>
        private static void PackOrdinals(IDictionary<string, Profile> dict, int removedOrdinal)
        {
            foreach(KeyValuePair<string, Profile> pair in dict.Where(p => p.Value.Ordinal > removedOrdinal))
            {
                pair.Value.Ordinal = pair.Value.Ordinal - 1;
            }
        }

        /// <summary>
        /// Replaces the stored profiles with the incoming collection under the configuration lock.
        /// A user failing Utilities.IsValid, or a null collection, gets true with nothing changed;
        /// false comes only from a failed registry save or a logged exception.
        /// </summary>
        public bool SaveProfiles(ProfileCollection profileCollection, bool designMode, bool saveToRegistry, bool detectActiveProfile, UserInfo userInfo)
        {
            bool result = true;
            List<Profile> userProfiles = Configuration.OnlyConfiguration.UserProfiles;
            List<Profile> corporateProfiles = Configuration.OnlyConfiguration.CorporateProfiles;
            if (Utilities.IsValid(userInfo))
            {
                try
                {
                    lock (Configuration.OnlyConfiguration)
                    {
                        if (profileCollection != null)
                        {
                            // Corporate profiles are always cleared; the user profile list is
                            // cleared only when designMode is false.
                            Configuration.OnlyConfiguration.CorporateProfiles.Clear();
                            if (!designMode) { Configuration.OnlyConfiguration.UserProfiles.Clear(); }
                            foreach (ProfileInfo pi in profileCollection.Profiles)
                            {
                                Profile p = new Profile(pi);
                                if (pi != null)
                                {
                                    // Each incoming profile goes to the user or corporate list
                                    // according to its own IsUserProfile flag.
                                    if (p.IsUserProfile) { userProfiles.Add(p); } else { corporateProfiles.Add(p); }
                                }
                            }

                            // Saving and re-detection run only after every profile has been added,
                            // still inside the lock; a failed save sets false but does not stop
                            // re-detection.
                            if (saveToRegistry) { result = Configuration.SaveConfigurationToRegistry(designMode); }
                            if (detectActiveProfile) { EvaluateProfile(userInfo); }
                        }
                    }
                } catch (Exception ex)
                {
                    result = false;
                    Utilities.LogError("Unhandled Error in SaveProfiles().", ex.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// Delegates to Configuration.ProfileCheck(true) after the user check; SaveProfiles calls
        /// this when asked to re-detect the active profile.
        /// </summary>
        public ProfileSummaryInfo EvaluateProfile(UserInfo userInfo)
        {
            CheckLoggedInUser(userInfo);
            return Configuration.ProfileCheck(true);
        }
        #endregion

        #region Settings, and user checking
        /// <summary>
        /// Returns true only when the caller's SID or name differs from the ones held in the
        /// configuration, and in that case runs UserLogin again with the caller's info to switch
        /// the logged-in user. Callers must pass a non-null userInfo, since its fields are read
        /// directly.
        /// </summary>
        private bool CheckLoggedInUser(UserInfo userInfo)
        {
            bool result = false;
            if (userInfo.Sid != Configuration.OnlyConfiguration.UserSid || userInfo.Name != Configuration.OnlyConfiguration.UserName)
            {
                UserLogin(userInfo);
                result = true;
                Utilities.LogInformation(string.Format("Change of logged-in user deteted from {0} to {1}", Configuration.OnlyConfiguration.UserSid, userInfo));
            }
            return result;
        }

        /// <summary>
        /// The user check runs before the lock; inside it, the placeholder Settings is replaced by
        /// whatever the configuration's GetSettings returns.
        /// </summary>
        public Settings GetSettings(UserInfo userInfo)
        {
            CheckLoggedInUser(userInfo);
            var result = new Settings();
            lock (Configuration.OnlyConfiguration)
            {
                result = Configuration.OnlyConfiguration.GetSettings();
            }
            return result;
        }

        public Settings GetLocalSettings(UserInfo userInfo)
        {
            CheckLoggedInUser(userInfo);
            var result = new Settings();
            lock(Configuration.OnlyConfiguration)
            {
                result = Configuration.OnlyConfiguration.GetLocalSettings();
            }
            return result;
        }

        /// <summary>
        /// Settings are written only when saveToRegistry is true; otherwise the call does nothing
        /// beyond the user check and still returns true. An exception leaves the result false.
        /// </summary>
        public bool SaveSettings(Settings settings, UserInfo userInfo, bool saveToRegistry)
        {
            bool result = false;
            try
            {
                lock (Configuration.OnlyConfiguration)
                {
                    CheckLoggedInUser(userInfo);
                    if (saveToRegistry) { Configuration.OnlyConfiguration.SaveSettingsToRegistry(settings); }
                }
                result = true;
            }
            catch (Exception ex)
            {
                Utilities.LogError("Error saving settings", ex);
            }
            return result;
        }

        /// <summary>
        /// Returns ExportConfiguration's string, or a fixed error message when it throws, so the
        /// caller gets a string rather than an exception and must read it to tell the two apart.
        /// </summary>
        public string ExportToAdmx(string admxFilename)
        {
            string result = null;
            try
            {
                result = Configuration.ExportConfiguration(admxFilename);
            }
            catch (Exception ex)
            {
                result = "Error trying to export to ADMX/L files.";
                Utilities.LogError(result, ex);
            }
            return result;
        }

        /// <summary>
        /// Explicit interface implementation, reachable only through an IWcfService reference;
        /// Configuration's result is passed through unchanged.
        /// </summary>
        bool IWcfService.RefreshConfigurationFromRegistry()
        {
            return Configuration.RefreshConfigurationFromRegistry();
        }
        #endregion

        #region Design mode
        /// <summary>
        /// Runs one action under the configuration lock; false covers both a false result and a
        /// logged exception.
        /// </summary>
        public bool RunAction(ActionInfo actionInfo, UserInfo userInfo)
        {
            bool result = false;
            try
            {
                lock (Configuration.OnlyConfiguration)
                {
                    CheckLoggedInUser(userInfo);
                    result = Configuration.OnlyConfiguration.RunAction(actionInfo);
                }
            }
            catch (Exception ex)
            {
                Utilities.LogError("Error running an action in design mode.", ex);
            }
            return result;
        }

        /// <summary>
        /// Same pattern as RunAction, applied to all the actions of the given profile.
        /// </summary>
        public bool RunActions(ProfileInfo profileInfo, UserInfo userInfo)
        {
            bool result = false;
            try
            {
                lock (Configuration.OnlyConfiguration)
                {
                    CheckLoggedInUser(userInfo);
                    result = Configuration.OnlyConfiguration.RunActions(profileInfo);
                }
            }
            catch (Exception ex)
            {
                Utilities.LogError("Error running profile actions in design mode.", ex);
            }
            return result;
        }
        #endregion
    }

}
