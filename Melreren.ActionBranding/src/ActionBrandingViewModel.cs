/*
 * Backs the WPF editing tab of the branding action with dependency properties that mirror the
 * action's six settings, and moves values between them and the ActionInfo.
 * SetPropertiesFromActionInfo or SetDefaults first scans the system folder for .scr files, filling
 * the screensavers dictionary that maps display names to paths, and builds the TileModes list. The
 * Screensaver property holds a display name, translated from a path on load and back to a path by
 * UpdateActionInfoFromProperties. TileMode is an int that is both an enum value and an index into
 * TileModes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Melreren.AlvaDex;
using Melreren.WPF.Controls.ProfileTreeControl;
using System.Windows;

namespace Melreren.ActionBranding
{
    public class ActionBrandingViewModel : ActionViewModel
    {

        private const string one = "1";
        private const string zero = "0";
        
        private const string blank = "";
        /// <summary>
        /// Thirteen characters, cut from the end of each .scr file's description to form its
        /// display name.
        /// </summary>
        private static readonly int ScreenSaverNameSuffixLength = " Screen Saver".Length;

        /// <summary>
        /// Display name of the entry that maps to an empty path, meaning no screen saver.
        /// </summary>
        private const string NoScreensaverName = "None";

        /// <summary>
        /// Maps display name to full .scr path. It is filled by LoadScreensaverDetails and read by
        /// both path conversions, so those conversions must not run before it is loaded.
        /// </summary>
        private IDictionary<string, string> screensavers;

        #region Dependency Properties

        public static readonly DependencyProperty WallpaperProperty = DependencyProperty.Register("Wallpaper", typeof(string), typeof(ActionBrandingViewModel));
        public static readonly DependencyProperty TileModeProperty = DependencyProperty.Register("TileMode", typeof(int), typeof(ActionBrandingViewModel));
        public static readonly DependencyProperty ScreensaverProperty = DependencyProperty.Register("Screensaver", typeof(string), typeof(ActionBrandingViewModel));
        public static readonly DependencyProperty ScreenSaveTimeOutProperty = DependencyProperty.Register("ScreenSaveTimeOut", typeof(int), typeof(ActionBrandingViewModel));
        public static readonly DependencyProperty ScreenSaverIsSecureProperty = DependencyProperty.Register("ScreenSaverIsSecure", typeof(bool), typeof(ActionBrandingViewModel));
        public static readonly DependencyProperty ManageScreenSaverProperty = DependencyProperty.Register("ManageScreenSaver", typeof(bool), typeof(ActionBrandingViewModel));

        private TabBodyActionBranding tabBody;
        #endregion

        public override bool AllowMultiple { get { return false; } }
        #region Constructor

        /// <summary>
        /// The tab body takes this view model as its DataContext. Assigning Name here has no effect
        /// because the overriding setter discards the value.
        /// </summary>
        public ActionBrandingViewModel(ProfileViewModel pvm, ActionInfo actionInfo) : base(pvm, actionInfo)
        {
            this.tabBody = new TabBodyActionBranding(this);
            this.TabBody = this.tabBody;
            Name = "Branding";
        }

        #endregion

        /// <summary>
        /// Adds names in enum value order starting at 0, so each name's list index equals its
        /// TileModes number.
        /// </summary>
        private void LoadTileModes()
        {
            TileModes = new ObservableCollection<string>();
            for (int i = 0; i < Enum.GetValues(typeof(ActionBranding.TileModes)).Length; i++)
            {
                TileModes.Add(((ActionBranding.TileModes)i).ToString());
            }
        }

        #region Properties
        
        public ObservableCollection<string> TileModes { get; set; }
        public ObservableCollection<string> ScreenSavers { get; set; }

        /// <summary>
        /// Both setters discard the value, so the getters always return fixed strings.
        /// </summary>
        public override string ActionName
        {
            get { return ActionBranding.actionName; }
            set { }
        }

        public override string Name
        {
            get { return "Branding"; }
            set { }
        }
        
        public string Wallpaper
        {
            get { return (string)GetValue(WallpaperProperty); }
            set { SetValue(WallpaperProperty, value); }
        }

        public string Screensaver
        {
            get { return (string)GetValue(ScreensaverProperty); }
            set { SetValue(ScreensaverProperty, value); }
        }

        public int TileMode
        {
            get { return (int)GetValue(TileModeProperty); }
            set { SetValue(TileModeProperty, value); }
        }

        public int ScreenSaveTimeOut
        {
            get { return (int)GetValue(ScreenSaveTimeOutProperty); }
            set { SetValue(ScreenSaveTimeOutProperty, value); }
        }

        public bool ScreenSaverIsSecure
        {
            get { return (bool)GetValue(ScreenSaverIsSecureProperty); }
            set { SetValue(ScreenSaverIsSecureProperty, value); }
        }

        public bool ManageScreenSaver
        {
            get { return (bool)GetValue(ManageScreenSaverProperty); }
            set { SetValue(ManageScreenSaverProperty, value); }
        }
        #endregion

        /// <summary>
        /// The display name is turned back into a path, with "None" mapping to an empty string;
        /// booleans are stored as "1" or "0" to match what ActionBranding reads.
        /// </summary>
        protected override void UpdateActionInfoFromProperties()
        {
            ActionInfo[ActionBranding.WallpaperKeyName] = Wallpaper;
            ActionInfo[ActionBranding.ScreensaverKeyName] = ScreenSaverDescriptionToPath(Screensaver);
            ActionInfo[ActionBranding.TileModeKeyName] = TileMode.ToString();
            ActionInfo[ActionBranding.ScreenSaveTimeOutKeyName] = ScreenSaveTimeOut.ToString();
            ActionInfo[ActionBranding.ScreenSaverIsSecureKeyName] = (ScreenSaverIsSecure ? one : zero);
            ActionInfo[ActionBranding.ManageScreenSaverKeyName] = (ManageScreenSaver ? one : zero);
        }

        /// <summary>
        /// The screen saver list must be loaded before the path lookup below. A tile mode that does
        /// not parse passes Tiled as the fallback.
        /// </summary>
        protected override void SetPropertiesFromActionInfo()
        {
            LoadScreensaverDetails();
            LoadTileModes();
            Wallpaper = ActionInfo[ActionBranding.WallpaperKeyName];
            // A saved path not found among the current .scr files is shown as "None".
            Screensaver = ScreenSaverDescriptionFromPath(ActionInfo[ActionBranding.ScreensaverKeyName]);
            TileMode = Utilities.ToInteger(ActionInfo[ActionBranding.TileModeKeyName], (int)ActionBranding.TileModes.Tiled);
            ScreenSaveTimeOut = Utilities.ToInteger(ActionInfo[ActionBranding.ScreenSaveTimeOutKeyName], ActionBranding.DefaultScreenSaverTimeOut);
            ScreenSaverIsSecure = (ActionInfo[ActionBranding.ScreenSaverIsSecureKeyName] == one);
            ManageScreenSaver = (ActionInfo[ActionBranding.ManageScreenSaverKeyName] == one);
        }

        private void LoadScreensaverDetails()
        {
            screensavers = GetScreenSaversOnSystem();
            ScreenSavers = new ObservableCollection<string>();
            foreach(KeyValuePair<string, string> pair in screensavers)
            {
                ScreenSavers.Add(pair.Key);
            }
        }

        /// <summary>
        /// Screensaver is set to the display name "None", which UpdateActionInfoFromProperties
        /// saves as an empty path.
        /// </summary>
        protected override void SetDefaults()
        {

            Screensaver = NoScreensaverName;
            TileMode = (int)ActionBranding.TileModes.Tiled;
            Wallpaper = blank;
            ScreenSaveTimeOut = ActionBranding.DefaultScreenSaverTimeOut;
            ScreenSaverIsSecure = false;
            LoadScreensaverDetails();
            LoadTileModes();
        }



        /// <summary>
        /// The "None" entry is added first. Each description has its last 13 characters removed
        /// whatever they are, so "Bubbles Screen Saver" becomes "Bubbles". Descriptions that are
        /// null, shorter than 13 characters or empty after the cut are skipped, and a repeated name
        /// keeps the file enumerated last.
        /// </summary>
        private static IDictionary<string, string> GetScreenSaversOnSystem()
        {
            IDictionary<string, string> screenSavers = new Dictionary<string, string>();
            screenSavers[NoScreensaverName] = blank;

            var folder = new System.IO.DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.System));
            var files = folder.EnumerateFiles("*.scr");

            string fullPath;
            string description;
            foreach (var file in files)
            {
                fullPath = file.FullName;
                description = GetFileDescription(fullPath);
                if (description != null && description.Length >= ScreenSaverNameSuffixLength)
                {
                    description = description.Substring(0, description.Length - ScreenSaverNameSuffixLength);
                    if (!Utilities.IsEmpty(description))
                    {
                        screenSavers[description] = fullPath;
                    }
                }
            }
            return screenSavers;
        }


        /// <summary>
        /// Returns null when the version information cannot be read, which the caller treats as no
        /// description.
        /// </summary>
        private static string GetFileDescription(string fullPath)
        {
            string productName = null;
            try
            {
                productName = System.Diagnostics.FileVersionInfo.GetVersionInfo(fullPath).FileDescription;
            }
            catch (Exception)
            {
                // Ignore since some file paths may have a path with no file or extension
            }
            return productName;
        }

        /// <summary>
        /// Looks up by display name; "None" yields the empty string it was stored with.
        /// </summary>
        private string ScreenSaverDescriptionToPath(string description)
        {
            string path = blank;
            screensavers.TryGetValue(description, out path);
            return path;
        }

        
        /// <summary>
        /// A linear reverse search by exact path match. FirstOrDefault returns a default pair whose
        /// Value is null when nothing matches, so that case and an empty path both give "None".
        /// </summary>
        private string ScreenSaverDescriptionFromPath(string path)
        {
            string screenSaverName = NoScreensaverName;
            if (!Utilities.IsEmpty(path))
            {
                var match = screensavers.FirstOrDefault(p => p.Value == path);
                if (match.Value != null)
                {
                    screenSaverName = match.Key;
                }
            }
            return screenSaverName;
        }
    }
}
