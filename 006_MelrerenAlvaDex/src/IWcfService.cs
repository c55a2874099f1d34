using System.ServiceModel;

namespace Melreren.AlvaDex
{
    /// <summary>
    /// Local service contract that clients use to view, edit and save profiles and settings.
    /// </summary>
    [ServiceContract]
    public interface IWcfService
    {
        [OperationContract]
        LoginResult UserLogin(UserInfo userInfo);

        [OperationContract]
        bool IsAdminModeAllowed(UserInfo userInfo);

        [OperationContract]
        bool UserLogout();

        [OperationContract]
        string GetCurrentProfileGuid(UserInfo userInfo);

        [OperationContract]
        ProfileInfo GetCurrentProfileInfo(UserInfo userInfo);

        [OperationContract]
        bool SetCurrentProfile(string profileId, UserInfo userInfo);

        [OperationContract]
        ProfileSummaryCollection GetProfileSummaryCollection(UserInfo userInfo);

        [OperationContract]
        ProfileCollection GetProfileCollection(UserInfo userInfo);

        [OperationContract]
        ProfileSummaryInfo GetCurrentProfileSummaryInfo(UserInfo info);

        /// <summary>
        /// userProfiles picks user or admin profiles; saveToRegistry also writes them to the
        /// registry; the last flag asks for active profile detection after saving.
        /// </summary>
        [OperationContract]
        bool SaveProfiles(ProfileCollection profileCollection, bool userProfiles, bool saveToRegistry, bool DetectActiveProfile, UserInfo userInfo);

        [OperationContract]
        ProfileSummaryInfo EvaluateProfile(UserInfo userInfo);

        [OperationContract]
        Settings GetSettings(UserInfo userInfo);

        [OperationContract]
        Settings GetLocalSettings(UserInfo userInfo);

        /// <summary>
        /// SaveToRegistry also writes the settings to the registry.
        /// </summary>
        [OperationContract]
        bool SaveSettings(Settings settings, UserInfo userInfo, bool SaveToRegistry);

        [OperationContract]
        string ExportToAdmx(string admxFilename);

        [OperationContract]
        bool RefereshConfigurationFromRegistry();

        /// <summary>
        /// Runs one action; RunActions runs every action of the given profile.
        /// </summary>
        [OperationContract]
        bool RunAction(ActionInfo actionInfo, UserInfo userInfo);

        [OperationContract]
        bool RunActions(ProfileInfo profileInfo, UserInfo userInfo);
    }
}
