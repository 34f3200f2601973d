/*
 * A dialog for choosing one of the candidate images by list index. The chosen index is stored as
 * ContentsManager.Contents.TrimmingPattern before the dialog closes with a true result.
 * Construction also points the shared CoordinateManager at a fixed 180 by 180 canvas and sets the
 * window height from the number of candidates.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CSCommon.Draw;
using FacePicker.Models;

namespace FacePicker.Views
{
    /// <summary>
    /// DlgCandidateView.xaml の相互作用ロジック
    /// </summary>
    public partial class DlgCandidateView : Window
    {
        public DlgCandidateView()
        {
            InitializeComponent();

            // The canvas is kept out of layout, so its ActualWidth and ActualHeight stay 0 and
            // CoordinateManager uses these 180 values instead.
            Canvas obj = new Canvas();
            obj.Width = 180;
            obj.Height = 180;

            CoordinateManager.Coordinate.DisplayTarget = obj;

            // すべてのリストが表示されるように画面高さを調整
            int height = 325;
            // More than four candidates get the taller window so every list entry is shown.
            if (ContentsManager.Contents.CandidateImageItems.Count > 4)
            {
                height = 545;
            }
            this.Height = height;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // With no selection, the dialog stays open.
            if (listView.SelectedItem == null)
            {
                return;
            }
            ContentsManager.Contents.TrimmingPattern = listView.SelectedIndex;
            // Setting DialogResult closes a window that was shown with ShowDialog.
            DialogResult = true;
        }

        private void listView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (listView.SelectedItem == null)
            {
                return;
            }
            ContentsManager.Contents.TrimmingPattern = listView.SelectedIndex;
            DialogResult = true;
        }
    }
}
