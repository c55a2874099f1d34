/*
 * Declares the WCF service contract through which a client logs users in and out, reads, selects,
 * evaluates and saves profiles and settings, exports to ADMX, reloads configuration from the
 * registry and runs actions. Every operation except UserLogout, ExportToAdmx and
 * RefreshConfigurationFromRegistry takes a UserInfo for the caller.
 */
using System.ServiceModel;

namespace Melreren.AlvaDex
{
    [ServiceContract]
    public interface IWcfService
    {
        [OperationContract]
        LoginResult UserLogin(UserInfo userInfo);

        [OperationContract]
        bool IsAdminModeAllowed(UserInfo userInfo);

        [OperationContract]
        bool UserLogout();

        /// <summary>
        /// Returns only the current profile's guid as a string, while GetCurrentProfileInfo returns
        /// the full ProfileInfo.
        /// </summary>
        [OperationContract]
        string GetCurrentProfileGuid(UserInfo userInfo);

        [OperationContract]
        ProfileInfo GetCurrentProfileInfo(UserInfo userInfo);

        [OperationContract]
        bool SetCurrentProfile(string profileId, UserInfo userInfo);

        /// <summary>
        /// Returns summaries only, while GetProfileCollection returns the full ProfileCollection,
        /// the type that SaveProfiles accepts.
        /// </summary>
        [OperationContract]
        ProfileSummaryCollection GetProfileSummaryCollection(UserInfo userInfo);

        [OperationContract]
        ProfileCollection GetProfileCollection(UserInfo userInfo);

        [OperationContract]
        ProfileSummaryInfo GetCurrentProfileSummaryInfo(UserInfo info);

        /// <summary>
        /// designMode picks the corporate profiles rather than the user's; saveToRegistry also
        /// writes them to the registry; detectActiveProfile asks for active profile detection
        /// after saving.
        /// </summary>
        [OperationContract]
        bool SaveProfiles(ProfileCollection profileCollection, bool designMode, bool saveToRegistry, bool detectActiveProfile, UserInfo userInfo);

        [OperationContract]
        ProfileSummaryInfo EvaluateProfile(UserInfo userInfo);

        [OperationContract]
        Settings GetSettings(UserInfo userInfo);

        [OperationContract]
        Settings GetLocalSettings(UserInfo userInfo);

        /// <summary>
        /// saveToRegistry also writes the settings to the registry.
        /// </summary>
        [OperationContract]
        bool SaveSettings(Settings settings, UserInfo userInfo, bool saveToRegistry);

        [OperationContract]
        string ExportToAdmx(string admxFilename);

        [OperationContract]
        bool RefreshConfigurationFromRegistry();

        [OperationContract]
        bool RunAction(ActionInfo actionInfo, UserInfo userInfo);

        /// <summary>
        /// Takes a whole ProfileInfo, unlike RunAction above, which takes a single ActionInfo.
        /// </summary>
        [OperationContract]
        bool RunActions(ProfileInfo profileInfo, UserInfo userInfo);
    }
}
