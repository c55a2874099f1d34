/*
 * Each member forwards its arguments unchanged to the same operation on Channel and returns its
 * result. There is no caching, retry or error handling, so any communication or service exception
 * reaches the caller. Most operations carry a UserInfo that identifies the caller to the service.
 */
using System.ServiceModel;
using Melreren.AlvaDex;

namespace Melreren.AlvaDexClient.PsService
{
    /// <summary>
    /// The front end's proxy to the service's WCF API. It reuses the service's own contract and data
    /// types; the endpoint is the client endpoint in the front end's App.config.
    /// </summary>
    internal class WcfServiceClient : ClientBase<IWcfService>, IWcfService
    {
        public LoginResult UserLogin(UserInfo userInfo) { return Channel.UserLogin(userInfo); }
        public bool IsAdminModeAllowed(UserInfo userInfo) { return Channel.IsAdminModeAllowed(userInfo); }
        public bool UserLogout() { return Channel.UserLogout(); }
        public string GetCurrentProfileGuid(UserInfo userInfo) { return Channel.GetCurrentProfileGuid(userInfo); }
        public ProfileInfo GetCurrentProfileInfo(UserInfo userInfo) { return Channel.GetCurrentProfileInfo(userInfo); }
        public bool SetCurrentProfile(string profileId, UserInfo userInfo) { return Channel.SetCurrentProfile(profileId, userInfo); }
        public ProfileSummaryCollection GetProfileSummaryCollection(UserInfo userInfo) { return Channel.GetProfileSummaryCollection(userInfo); }
        public ProfileCollection GetProfileCollection(UserInfo userInfo) { return Channel.GetProfileCollection(userInfo); }
        public ProfileSummaryInfo GetCurrentProfileSummaryInfo(UserInfo info) { return Channel.GetCurrentProfileSummaryInfo(info); }

        /// <summary>
        /// The three flags go to the service as given, and their effect is decided there.
        /// </summary>
        public bool SaveProfiles(ProfileCollection profileCollection, bool designMode, bool saveToRegistry, bool detectActiveProfile, UserInfo userInfo)
        {
            return Channel.SaveProfiles(profileCollection, designMode, saveToRegistry, detectActiveProfile, userInfo);
        }

        public ProfileSummaryInfo EvaluateProfile(UserInfo userInfo) { return Channel.EvaluateProfile(userInfo); }
        public Settings GetSettings(UserInfo userInfo) { return Channel.GetSettings(userInfo); }
        public Settings GetLocalSettings(UserInfo userInfo) { return Channel.GetLocalSettings(userInfo); }
        public bool SaveSettings(Settings settings, UserInfo userInfo, bool saveToRegistry) { return Channel.SaveSettings(settings, userInfo, saveToRegistry); }
        /// <summary>
        /// The file name is passed through unchanged, so the service resolves it.
        /// </summary>
        public string ExportToAdmx(string admxFilename) { return Channel.ExportToAdmx(admxFilename); }
        public bool RefreshConfigurationFromRegistry() { return Channel.RefreshConfigurationFromRegistry(); }
        public bool RunAction(ActionInfo actionInfo, UserInfo userInfo) { return Channel.RunAction(actionInfo, userInfo); }
        public bool RunActions(ProfileInfo profileInfo, UserInfo userInfo) { return Channel.RunActions(profileInfo, userInfo); }
    }
}
