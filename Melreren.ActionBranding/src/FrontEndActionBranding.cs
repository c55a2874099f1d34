/*
 * Applies the branding settings inside the user's session through the Win32 SystemParametersInfo
 * call, reading them directly from the ActionInfo. A wallpaper file that exists is passed as is or
 * first converted to a BMP in the temp folder, then set and saved to the profile. If screen saver
 * management is on, the timeout and secure flag are set for the session only. Each step logs and
 * swallows its own failure, and no deferred action is returned.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using System.Drawing.Imaging;
using Melreren.AlvaDex;
using Melreren.WPF.Controls;
using Melreren.WPF.Controls.ProfileTreeControl;

namespace Melreren.ActionBranding
{
    class FrontEndActionBranding : FrontEndAction
    {
        /// <summary>
        /// SystemParametersInfo action codes and update flags as defined by the Win32 API.
        /// </summary>
        const int SPI_SETDESKWALLPAPER = 20;
        const int SPIF_UPDATEINIFILE = 0x01;
        const int SPIF_SENDWININICHANGE = 0x02;
        const int SPI_SETSCREENSAVEACTIVE = 17;
        const int SPI_SETSCREENSAVESECURE = 119;
        const int SPI_SETSCREENSAVERTIMEOUT = 15;
        
        private ProfileInfo profileInfo;
        private ActionInfo actionInfo;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

        public FrontEndActionBranding(ActionInfo actionInfo, ProfileInfo profileInfo) :
            base(actionInfo, profileInfo)
        {
            this.profileInfo = profileInfo;
            this.actionInfo = actionInfo;
        }

        public override IDeferredAction PerformAction()
        {
            string imagePath = actionInfo[ActionBranding.WallpaperKeyName];
            string screensaver = actionInfo[ActionBranding.ScreensaverKeyName];
            bool bDoWallpaper = !Utilities.IsEmpty(imagePath) && File.Exists(imagePath);
            bool manageScreenSaver = (actionInfo[ActionBranding.ManageScreenSaverKeyName] == "1");
            bool bIsSecure = (actionInfo[ActionBranding.ScreenSaverIsSecureKeyName] == "1");
            // Minutes from the settings become seconds, so "10" gives 600; text that is not a
            // number passes the 10-minute default as the fallback.
            int iInterval = Utilities.ToInteger(actionInfo[ActionBranding.ScreenSaveTimeOutKeyName], ActionBranding.DefaultScreenSaverTimeOut) * 60;
            if (bDoWallpaper)
            {

                string newFilePath = null;
                Version v = System.Environment.OSVersion.Version;
                // The path is passed as is for OS version 6 with a minor number above 2, or when
                // it already ends in .bmp in any letter case; otherwise the image is converted.
                bool isWindows8 = ((v.Major == 6) && (v.Minor > 2));
                if (isWindows8 || imagePath.ToLower().EndsWith(".bmp"))
                {
                    newFilePath = imagePath;
                }
                else
                {
                    try
                    {
                        using (System.Drawing.Image image = System.Drawing.Image.FromFile(Path.GetFullPath(imagePath)))
                        {
                            // Every conversion overwrites the same wallpaper.bmp in the temp
                            // folder, and the using block releases the source image once it is
                            // saved.
                            string tempFilePath = Path.Combine(Path.GetTempPath(), "wallpaper.bmp");
                            image.Save(tempFilePath, ImageFormat.Bmp);
                            newFilePath = tempFilePath;
                        }
                    }
                    catch (Exception e)
                    {
                        // On failure newFilePath stays null, which the next block checks before
                        // calling the system.
                        Utilities.LogError("ACTION.Branding front-end error writing bmp image", e);
                    }
                }
                try
                {
                    // SPIF_UPDATEINIFILE stores the change in the user profile, and
                    // SPIF_SENDWININICHANGE broadcasts it to running windows. An image that could
                    // not be converted leaves the current wallpaper in place.
                    if (newFilePath != null)
                        SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, newFilePath, SPIF_SENDWININICHANGE | SPIF_UPDATEINIFILE);
                }
                catch (Exception e)
                {
                    Utilities.LogError("ACTION.Branding front-end error setting Wallpaper", e);
                }
            }

            if (manageScreenSaver)
            {
                try
                {
                    SetScreenSaverTimeout(iInterval, bIsSecure);
                }
                catch (Exception e)
                {
                    Utilities.LogError("ACTION.Branding front-end error setting Screensaver", e);
                }
            }
            // No work is left to run after the profile's other actions.
            return null;
        }

        /// <summary>
        /// The timeout is in seconds. These two calls omit SPIF_UPDATEINIFILE, so they change the current
        /// session without writing to the profile.
        /// </summary>
        public static void SetScreenSaverTimeout(int seconds, bool isSecure)
        {
            SystemParametersInfo(SPI_SETSCREENSAVERTIMEOUT, seconds, null, SPIF_SENDWININICHANGE);
            // The secure flag is passed in uParam as 1 or 0.
            SystemParametersInfo(SPI_SETSCREENSAVESECURE, isSecure ? 1 : 0, null, SPIF_SENDWININICHANGE);
        }
    }
}
