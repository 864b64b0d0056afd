// Stand-in for the ink host application's shared helpers: settings, system checks, locale,
// skins, DPI, logging, help links and the strings of its resources.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Win32;

namespace SMARTInkBase
{
    /// <summary>
    /// Reads the settings from the per-user key, each a value named by its subtype.
    /// </summary>
    public static class Settings
    {
        public const string SHOWFOREGROUNDONLY_SUBTYPE = "ShowForegroundOnly";
        public const string OFFICEACETATEMODE_SUBTYPE = "OfficeAcetateMode";
        public const string OFFICEPENERASERPOPUPMODE_SUBTYPE = "OfficePenEraserPopupMode";
        public const string OFFICE_UPGRADE_WARNING_SHOWN = "OfficeUpgradeWarningShown";

        public enum OFFICEOVERLAYMODE
        {
            OFFICE_DISABLED,
            OFFICE_ENABLED
        }

        public enum OFFICPENERASERPOPUPMODE
        {
            OFFICEPENERASERPOP_DISABLED,
            OFFICEPENERASERPOP_ENABLED
        }

        private const string KeyName = "Software\\SMART Technologies\\SMART Ink";

        /// <summary>
        /// The host keeps its settings under the per-user key, so it is made when missing.
        /// </summary>
        static Settings()
        {
            Registry.CurrentUser.CreateSubKey(KeyName).Close();
        }

        /// <summary>
        /// A section, when given, is a subkey of the per-user key. A missing key or value gives
        /// defaultValue.
        /// </summary>
        public static object GetSettingValue(string section, string subType, object defaultValue)
        {
            string keyName = KeyName + (section == null ? "" : "\\" + section);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName))
            {
                return key == null ? defaultValue : key.GetValue(subType, defaultValue);
            }
        }
    }

    public static class SettingsHelper
    {
        /// <summary>
        /// An activation check of another product, kept in force: this stand-in answers that it
        /// is not installed and activated.
        /// </summary>
        public static bool IsMPPEInstalledAndActivated()
        {
            return false;
        }
    }

    public static class Constants
    {
        public static bool IsWindowsXP()
        {
            OperatingSystem system = Environment.OSVersion;
            return system.Platform == PlatformID.Win32NT && system.Version.Major == 5 && system.Version.Minor >= 1;
        }
    }

    /// <summary>
    /// The user interface culture of the system.
    /// </summary>
    public class LocalizationUtils
    {
        private static readonly LocalizationUtils s_instance = new LocalizationUtils();

        public static LocalizationUtils GetInstance()
        {
            return s_instance;
        }

        /// <summary>
        /// The language, with its region for Chinese, as in "ja", "fr" or "zh_TW".
        /// </summary>
        public string GetLocale()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            return culture.TwoLetterISOLanguageName == "zh" ? culture.Name.Replace('-', '_') : culture.TwoLetterISOLanguageName;
        }

        public bool CheckLangRtoL()
        {
            return CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
        }
    }

    /// <summary>
    /// The host's texts are not here: each string is its own name, as when a resource is missing.
    /// </summary>
    public static class StringConstants
    {
        public static readonly string STR_ACTIVATESMARTINK = nameof(STR_ACTIVATESMARTINK);
        public static readonly string STR_CURSOR_TOOL = nameof(STR_CURSOR_TOOL);
        public static readonly string STR_PEN = nameof(STR_PEN);
        public static readonly string STR_HIGHLIGHTER = nameof(STR_HIGHLIGHTER);
        public static readonly string STR_ERASER = nameof(STR_ERASER);
        public static readonly string STR_COLOR_SELECT = nameof(STR_COLOR_SELECT);
        public static readonly string STR_OFFICE_PENS_MESSAGE = nameof(STR_OFFICE_PENS_MESSAGE);
        public static readonly string STR_OFFICE_WHY_SMART_INK = nameof(STR_OFFICE_WHY_SMART_INK);
        public static readonly string STR_OFFICE_WHY_MICROSOFT_INK = nameof(STR_OFFICE_WHY_MICROSOFT_INK);
        public static readonly string STR_OFFICE_OVERLAY_WARN = nameof(STR_OFFICE_OVERLAY_WARN);
        public static readonly string STR_OFFICE_OVERLAY_TOUCH = nameof(STR_OFFICE_OVERLAY_TOUCH);
        public static readonly string STR_PEN_NOTI = nameof(STR_PEN_NOTI);
        public static readonly string STR_PEN_NOTI_BUTTON = nameof(STR_PEN_NOTI_BUTTON);
        public static readonly string STR_ERASER_NOTI = nameof(STR_ERASER_NOTI);
        public static readonly string STR_ERASER_NOTI_EXPLAIN = nameof(STR_ERASER_NOTI_EXPLAIN);
    }

    public enum SkinType
    {
        Classic,
        Themed
    }

    public static class XAMLHelpers
    {
        [DllImport("uxtheme.dll")]
        private static extern bool IsThemeActive();

        /// <summary>
        /// Classic when the system runs without visual styles.
        /// </summary>
        public static SkinType GetCurrentSkinType()
        {
            return IsThemeActive() ? SkinType.Themed : SkinType.Classic;
        }

        /// <summary>
        /// The dictionary name.xaml of an assembly, for the current skin when skinned; null when
        /// the assembly has none.
        /// </summary>
        public static ResourceDictionary GetDictionary(string assemblyName, string name, bool skinned)
        {
            string path = skinned ? GetCurrentSkinType() + "/" + name : name;
            try
            {
                return new ResourceDictionary { Source = new Uri("pack://application:,,,/" + assemblyName + ";component/" + path + ".xaml") };
            }
            catch (Exception ex)
            {
                Logger.LogException("XAMLHelpers.GetDictionary", ex);
                return null;
            }
        }

        public static void AddSkinnedResource(this FrameworkElement element, string assemblyName, string name, bool skinned)
        {
            ResourceDictionary dictionary = GetDictionary(assemblyName, name, skinned);
            if (dictionary != null)
            {
                element.Resources.MergedDictionaries.Add(dictionary);
            }
        }
    }

    /// <summary>
    /// The system's scale: screen pixels per device-independent unit.
    /// </summary>
    public static class DPIUtils
    {
        public static readonly double DPIX;
        public static readonly double DPIY;

        static DPIUtils()
        {
            using (Graphics screen = Graphics.FromHwnd(IntPtr.Zero))
            {
                DPIX = screen.DpiX / 96.0;
                DPIY = screen.DpiY / 96.0;
            }
        }

        public static System.Windows.Point DivideByDPI(System.Windows.Point point)
        {
            return new System.Windows.Point(point.X / DPIX, point.Y / DPIY);
        }
    }

    public static class Logger
    {
        public static void LogException(string where, Exception ex)
        {
            Trace.WriteLine(where + ": " + ex);
        }
    }

    public static class SMARTAppLauncher
    {
        /// <summary>
        /// The help page of a topic, in the Help folder beside the host.
        /// </summary>
        public static string GetHelpURL(string topic)
        {
            return new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", topic + ".html")).AbsoluteUri;
        }
    }
}
