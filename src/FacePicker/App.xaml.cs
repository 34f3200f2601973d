/*
 * Gives the app two static folder paths: the per-user data folder from Windows Forms, and a
 * FacePicker subfolder of the system temp path, which is only combined here, not created.
 */
using System.IO;
using System.Windows;

namespace FacePicker
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// ユーザー毎のアプリケーションデータフォルダ（設定ファイルの置き場所）
        /// </summary>
        public static string LocalUserAppDataPath
        {
            get { return System.Windows.Forms.Application.LocalUserAppDataPath; }
        }

        /// <summary>
        /// 回転した画像の一時保存フォルダ
        /// </summary>
        public static string TemporaryFolderPath
        {
            get { return Path.Combine(Path.GetTempPath(), "FacePicker"); }
        }
    }
}
