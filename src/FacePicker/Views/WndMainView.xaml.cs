/*
 * Code-behind for the main window; its only logic scrolls the thumbnail list so that the selected
 * thumbnail stays visible whenever the selection changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace FacePicker.Views
{
    /// <summary>
    /// WndMainView.xaml の相互作用ロジック
    /// </summary>
    public partial class WndMainView : Window
    {
        #region コンストラクタ

        public WndMainView()
        {
            InitializeComponent();
        }

        #endregion

        #region イベント

        // 選択されたサムネイルが見えるように一覧をスクロールする
        private void LstThumbnail_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also fires for selections made from code, so those thumbnails are
            // scrolled into view too.
            LstThumbnail.ScrollIntoView(LstThumbnail.SelectedItem);
        }

        #endregion
    }
}
