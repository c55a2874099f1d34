/*
 * Holds the branding action's settings and writes them into a user's Control Panel\Desktop
 * registry key. The settings are a wallpaper path, its tile mode, a screen saver path, a timeout,
 * a secure flag and a switch to manage the screen saver. Settings come in either from PsMetadata
 * name/value pairs or from an ActionInfo settings collection, and go out the same two ways, always
 * as strings: the tile mode as its enum number, booleans as "1" or "0", the timeout in minutes.
 * PerformAction reads only the fields, so one of the Populate methods must run first for it to
 * apply anything but the initial values.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Melreren.AlvaDex;
using Microsoft.Win32;

namespace Melreren.ActionBranding
{
    public class ActionBranding : PsAction
    {
        /// <summary>
        /// The stored numbers are Tiled 0, Centered 1, Stretched 2, Fill 3, Fit 4. The view model
        /// relies on this order to use list indexes as modes.
        /// </summary>
        public enum TileModes : int { Tiled, Centered, Stretched, Fill, Fit };

        /// <summary>
        /// In minutes; it is multiplied by 60 wherever it is written to the registry or passed to
        /// the system.
        /// </summary>
        public const int DefaultScreenSaverTimeOut = 10;

        /// <summary>
        /// The string forms of true and false in settings, metadata and registry values; only an
        /// exact "1" reads back as true, so "true" or " 1" read as false.
        /// </summary>
        public const string one = "1";
        public const string zero = "0";

        public const TileModes DefaultTileMode = TileModes.Centered;

        private string Wallpaper = "";
        private string Screensaver = "";
        private const string ScreensaverKey = "SCRNSAVE.EXE";
        /// <summary>
        /// Has no initializer, so before any Populate call it holds 0, which is Tiled.
        /// </summary>
        private TileModes TileMode;
        private bool ScreenSaverIsSecure;
        private int ScreenSaveTimeOut = DefaultScreenSaverTimeOut;
        private bool ManageScreenSaver;

        public const string actionName = "ACTION.Branding";
        public override string ActionName { get { return actionName; } }
        #region Parameter Key Names

        /// <summary>
        /// These names are the keys in both metadata and settings; ScreenSaveTimeOut and
        /// ScreenSaverIsSecure are also used as registry value names in PerformAction.
        /// </summary>
        public const string WallpaperKeyName = "Wallpaper";
        public const string TileModeKeyName = "TileMode";
        public const string ScreensaverKeyName = "Screensaver";
        public const string ScreenSaverIsSecureKeyName = "ScreenSaverIsSecure";
        public const string ScreenSaveTimeOutKeyName = "ScreenSaveTimeOut";
        public const string ManageScreenSaverKeyName = "ManageScreenSaver";

        #endregion

        #region Help Strings

        private const string BrandingHelp = "This node represents the Branding action. The key's name must not be changed";
        private const string WallpaperHelp = "The filename and path of the desktop background image file.";
        private const string TileModeHelp = "The tiling mode of the background image.";
        private const string ScreensaverHelp = "The filename and path of the wallpaper .scr file.";
        private const string ScreenSaveTimeOutHelp = "String representation of the time in minutes before the screensaver is active";
        private const string ScreenSaverIsSecureHelp = "Set to \"1\" to force login from screensaver; \"0\" otherwise.";
        private const string ManageScreenSaverHelp = "Set to \"1\" to manage the screensaver.; \"0\" otherwise.";
        protected override string HelpString { get { return BrandingHelp; } }
        protected override bool AllowMultipleInstances { get { return false; } }

        #endregion

        public ActionBranding(ActionInfo info)
            : base(info)
        {
        }

        public ActionBranding(PsMetadata actionMetadata, string profileGuid, String actionGuid)
            : base(actionMetadata, profileGuid, actionGuid)
        {

        }

        /// <summary>
        /// Appends one pair per setting with Add rather than replacing entries, using the same
        /// string forms that PopulateFromActionInfo parses back.
        /// </summary>
        protected override ActionInfo PopulateActionInfo(ActionInfo actionInfo)
        {
            actionInfo._SettingsCollection.Settings.Add(new SerializableKeyValuePair(WallpaperKeyName, Wallpaper));
            actionInfo._SettingsCollection.Settings.Add(new SerializableKeyValuePair(TileModeKeyName, TileModeToString(TileMode)));
            actionInfo._SettingsCollection.Settings.Add(new SerializableKeyValuePair(ScreensaverKeyName, Screensaver));
            actionInfo._SettingsCollection.Settings.Add(new SerializableKeyValuePair(ScreenSaveTimeOutKeyName, ScreenSaveTimeOut.ToString()));
            actionInfo._SettingsCollection.Settings.Add(new SerializableKeyValuePair(ScreenSaverIsSecureKeyName, ScreenSaverIsSecure ? one : zero));
            actionInfo._SettingsCollection.Settings.Add(new SerializableKeyValuePair(ManageScreenSaverKeyName, ManageScreenSaver ? one :zero));
            
            return actionInfo;
        }

        public override void PerformAction()
        {
            // The wallpaper part runs only when a path is set and the file exists right now; a
            // missing file skips it without any log entry.
            bool bOkayToAct = !Utilities.IsEmpty(Wallpaper) && File.Exists(Wallpaper);
            try
            {
                // The key is opened only if at least one of the two parts has work, and the true
                // argument asks for write access.
                if (bOkayToAct || ManageScreenSaver)
                {
                    // Writes under HKEY_USERS at the configured user's SID, so that user's
                    // settings change whichever account runs this code. If the key cannot be
                    // opened, each SetValue below fails and is logged by its own catch.
                    using (RegistryKey regKeyDesktop = Registry.Users.OpenSubKey(Configuration.OnlyConfiguration.UserSid + "\\Control Panel\\Desktop", true))
                    {
                        if (bOkayToAct)
                        {
                            // Each part has its own try, so a failure while setting the wallpaper
                            // style still lets the screen saver part run.
                            try
                            {
                                // WallpaperStyle and TileWallpaper together pick the layout, and
                                // only Tiled sets TileWallpaper to 1. This method writes only the
                                // style here, not the wallpaper path itself.
                                switch (TileMode)
                                {
                                    case TileModes.Stretched:
                                        regKeyDesktop.SetValue("WallpaperStyle", "2");
                                        regKeyDesktop.SetValue("TileWallpaper", "0");
                                        break;
                                    case TileModes.Centered:
                                        regKeyDesktop.SetValue("WallpaperStyle", "0");
                                        regKeyDesktop.SetValue("TileWallpaper", "0");
                                        break;
                                    case TileModes.Fill:
                                        regKeyDesktop.SetValue("WallpaperStyle", "10");
                                        regKeyDesktop.SetValue("TileWallpaper", "0");
                                        break;
                                    case TileModes.Fit:
                                        regKeyDesktop.SetValue("WallpaperStyle", "6");
                                        regKeyDesktop.SetValue("TileWallpaper", "0");
                                        break;
                                    case TileModes.Tiled:
                                        regKeyDesktop.SetValue("WallpaperStyle", "1");
                                        regKeyDesktop.SetValue("TileWallpaper", "1");
                                        break;
                                }
                            }
                            catch (Exception e)
                            {
                                Utilities.LogError("ACTION.Branding error trying to set wallpaper style", e);
                            }
                        }
                        if (ManageScreenSaver)
                        {
                            try
                            {
                                // An empty screen saver path removes SCRNSAVE.EXE; the false
                                // argument means a value that is already absent is not an error.
                                // The timeout and secure values are then left as they were.
                                if (Utilities.IsEmpty(Screensaver))
                                {
                                    regKeyDesktop.DeleteValue(ActionBranding.ScreensaverKey, false);
                                }
                                else
                                {
                                    regKeyDesktop.SetValue(ActionBranding.ScreensaverKey, Screensaver);
                                    // The registry holds seconds, so the default 10 minutes is
                                    // written as "600".
                                    regKeyDesktop.SetValue(ScreenSaveTimeOutKeyName, (ScreenSaveTimeOut * 60).ToString());
                                    regKeyDesktop.SetValue(ScreenSaverIsSecureKeyName, ScreenSaverIsSecure ? one : zero);
                                }
                                // Written in both branches, so the active flag is turned on even
                                // when the screen saver value was just removed.
                                regKeyDesktop.SetValue("ScreenSaveActive", one);
                            }
                            catch(Exception e)
                            {
                                Utilities.LogError("ACTION.Branding error trying to set screensaver", e);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches what the inner blocks do not cover, such as a failure while opening the
                // registry key.
                Utilities.LogError("ACTION ERROR: Setting registry entires in ACTION.Branding.PerformAction().", ex);
            }
        }
        
        /// <summary>
        /// Writes the same six values in the same string forms as PopulateActionInfo; help text for
        /// those keys is added only when withHelp is true.
        /// </summary>
        protected override void AddToMetadata(bool withHelp, PsMetadata metadata)
        {
            metadata[WallpaperKeyName] = Wallpaper;
            metadata[TileModeKeyName] = TileModeToString(TileMode);
            metadata[ScreensaverKeyName] = Screensaver;
            metadata[ScreenSaveTimeOutKeyName] = ScreenSaveTimeOut.ToString();
            metadata[ScreenSaverIsSecureKeyName] = ScreenSaverIsSecure ? one : zero;
            metadata[ManageScreenSaverKeyName] = ManageScreenSaver ? one: zero;

            if (withHelp)
            {
                metadata.HelpNameValuePairs[WallpaperKeyName] = WallpaperHelp;
                metadata.HelpNameValuePairs[TileModeKeyName] = TileModeHelp;
                metadata.HelpNameValuePairs[ScreensaverKeyName] = ScreensaverHelp;
                metadata.HelpNameValuePairs[ScreenSaveTimeOutKeyName] = ScreenSaveTimeOutHelp;
                metadata.HelpNameValuePairs[ScreenSaverIsSecureKeyName] = ScreenSaverIsSecureHelp;
                metadata.HelpNameValuePairs[ManageScreenSaverKeyName] = ManageScreenSaverHelp;
            }
        }
        
        /// <summary>
        /// Applies only the keys that are present and ignores unknown ones, so a missing key keeps
        /// the field's current value.
        /// </summary>
        protected override void PopulateFromMetadata(PsMetadata actionMetadata)
        {
            foreach (var parameter in actionMetadata.GetNameValuePairs())
            {
                switch (parameter.Key)
                {
                    case TileModeKeyName:
                        TileMode = StringToTileMode(parameter.Value);
                        break;
                        
                    case WallpaperKeyName:
                        Wallpaper = parameter.Value;
                        break;

                    case ScreensaverKeyName:
                        Screensaver = parameter.Value;
                        break;

                    case ScreenSaveTimeOutKeyName:
                        // A value that is not an integer passes DefaultScreenSaverTimeOut as the
                        // fallback.
                        ScreenSaveTimeOut = Utilities.ToInteger(parameter.Value, DefaultScreenSaverTimeOut);
                        break;

                    case ScreenSaverIsSecureKeyName:
                        ScreenSaverIsSecure = (parameter.Value == one);
                        break;

                    case ManageScreenSaverKeyName:
                        ManageScreenSaver = (parameter.Value == one);
                        break;
                }
            }
        }

        /// <summary>
        /// Unlike PopulateFromMetadata, this assigns every field whatever keys the collection
        /// holds, taking each value through Utilities.GetValue.
        /// </summary>
        protected override void PopulateFromActionInfo(ActionInfo actionInfo)
        {
            IDictionary<string, string> dictionary = actionInfo._SettingsCollection.ToDictionary();

            Wallpaper = Utilities.GetValue(dictionary, WallpaperKeyName);
            Screensaver = Utilities.GetValue(dictionary, ScreensaverKeyName);
            TileMode = StringToTileMode(Utilities.GetValue(dictionary, TileModeKeyName));
            ScreenSaveTimeOut = Utilities.ToInteger(Utilities.GetValue(dictionary, ScreenSaveTimeOutKeyName), DefaultScreenSaverTimeOut);
            ScreenSaverIsSecure = (Utilities.GetValue(dictionary, ScreenSaverIsSecureKeyName) == one);
            ManageScreenSaver = (Utilities.GetValue(dictionary, ManageScreenSaverKeyName) == one);
        }
        
        /// <summary>
        /// Accepts only the numeric form written by TileModeToString. For example, "3" gives Fill,
        /// while "7" is not a defined value and "Fill" does not parse, so both give Centered.
        /// </summary>
        public TileModes StringToTileMode(string str)
        {

            TileModes mode = TileModes.Centered;
            int number;
            if (int.TryParse(str, out number))
            {
                if (Enum.IsDefined(typeof(TileModes), number))
                {
                    mode = (TileModes)number;
                }
            }
            return mode;

        }

        /// <summary>
        /// Writes the enum number, not its name: Fit becomes "4".
        /// </summary>
        public string TileModeToString(TileModes mode)
        {
            return ((int)mode).ToString();
        }
    }
}
