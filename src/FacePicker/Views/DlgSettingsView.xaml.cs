/*
 * Code-behind for a settings window: checking the edit checkbox shows an OK/Cancel warning about
 * internal settings, and the box is unchecked again unless the user confirms with OK.
 */
using System.Windows;

namespace FacePicker.Views
{
    /// <summary>
    /// DlgSettingsView.xaml の相互作用ロジック
    /// </summary>
    public partial class DlgSettingsView : Window
    {
        #region コンストラクタ

        public DlgSettingsView()
        {
            // Builds the window from its XAML and assigns named controls such as ChkEdit, so it
            // must run before any handler touches them.
            InitializeComponent();
        }

        #endregion

        #region イベント

        // ChkEditチェック
        private void ChkEdit_Checked(object sender, RoutedEventArgs e)
        {
            // チェックの場合
            if (MessageBox.Show("内部処理に関係する特殊な設定です。\r\n通常は変更する必要はありません。\r\n\r\n変更を有効にしますか？", "特殊設定", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK) ChkEdit.IsChecked = false;
        }

        #endregion
    }
}
