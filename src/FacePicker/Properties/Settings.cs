/*
 * Holds settings through ApplicationSettingsBase: three read-only application-scoped strings
 * written as comma-separated text, and five writable user-scoped values for the window and the
 * last used folders. Each value is read and written through the indexer by its property name, so
 * every string key must match its property name. One synchronized instance is reached through
 * Default.
 */
using System.Configuration;

namespace FacePicker.Properties
{
    /// <summary>
    /// アプリケーション構成（user.config に保存される値と既定値）
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a thread-safe wrapper, which is cast back to Settings.
        /// </summary>
        private static readonly Settings _Default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return _Default; }
        }

        /// <summary>読み込み対象の拡張子（ドット付き、カンマ区切り）</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue(".jpg,.jpeg,.png")]
        public string AcceptFileKind
        {
            get { return (string)this["AcceptFileKind"]; }
        }

        /// <summary>保存画像の解像度の候補（カンマ区切り）</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("96,150,300,350,600")]
        public string DpiList
        {
            get { return (string)this["DpiList"]; }
        }

        /// <summary>保存ファイルの形式</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue(".jpg")]
        public string SavedFileFormat
        {
            get { return (string)this["SavedFileFormat"]; }
        }

        /// <summary>
        /// The "0,0" default goes through the Point type converter, so a window position that was
        /// never stored reads as (0,0).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0,0")]
        public System.Windows.Point LastWindowPosition
        {
            get { return (System.Windows.Point)this["LastWindowPosition"]; }
            set { this["LastWindowPosition"] = value; }
        }

        /// <summary>
        /// Likewise an unset size reads as 0 by 0.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0,0")]
        public System.Windows.Size LastWindowSize
        {
            get { return (System.Windows.Size)this["LastWindowSize"]; }
            set { this["LastWindowSize"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LastWindowState
        {
            get { return (int)this["LastWindowState"]; }
            set { this["LastWindowState"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastOpenedFolderPath
        {
            get { return (string)this["LastOpenedFolderPath"]; }
            set { this["LastOpenedFolderPath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastSavedFolderPath
        {
            get { return (string)this["LastSavedFolderPath"]; }
            set { this["LastSavedFolderPath"] = value; }
        }
    }
}
