/*
 * Runs a caller-supplied action on a worker thread behind a modal progress window sized to the
 * owner, then reports the outcome. Run builds and shows the window. Window_Loaded starts the
 * action, stores any exception in _Error and closes the window by setting DialogResult. Run then
 * shows either the error or the completion message. The action receives the window and can update
 * the bar through SetProgress and SetIsIndeterminate, which marshal to the owner's UI thread.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using CSCommon.WPF;

namespace FacePicker.Views
{
    /// <summary>
    /// Progress.xaml の相互作用ロジック
    /// </summary>
    public partial class Progress : Window
    {
        private bool _AutoClose = true;
        private Action<Progress> _Action = null;
        private Exception _Error = null;
        public Progress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Entry point. With autoClose false the window stays open after success. An empty
        /// completeMessage suppresses the success box, and when the action threw, its error message
        /// is shown instead.
        /// </summary>
        public static void Run(Window owner, Action<Progress> action, bool autoClose = true, string completeMessage = "")
        {
            // タスク待機中は表示するウィンドウ
            var wnd = new Progress()
            {
                PrgProgressBar = { Visibility = System.Windows.Visibility.Visible, IsIndeterminate = false },
                _AutoClose = autoClose,
                Height = owner.ActualHeight,
                Width = owner.ActualWidth,
                _Action = action,
            };
            // _Error is read only after this call returns.
            wnd.ShowDialog(owner);

            if (wnd._Error != null)
            {
                MessageBox.Show(wnd._Error.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (completeMessage != "")
            {
                MessageBox.Show(completeMessage, "顔写真トリミング（体験版）", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// Can be called from the worker thread running the action: Invoke runs the update
        /// synchronously on the owner's dispatcher, the thread that owns the controls.
        /// </summary>
        public void SetProgress(Window owner, int current, int total)
        {
            owner.Dispatcher.Invoke(() =>
            {
                PrgProgressBar.Value = current;
                PrgProgressBar.Maximum = total;
            });
        }
        public void SetIsIndeterminate(Window owner, bool isIndeterminate = true)
        {
            owner.Dispatcher.Invoke(() =>
            {
                PrgProgressBar.IsIndeterminate = isIndeterminate;
            });
        }

        /// <summary>
        /// An async void handler, so the UI thread stays responsive while the action runs, and the
        /// action's exceptions are caught here.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_Action == null)
            {
                return;
            }
            try
            {
                await Task.Run(() =>
                {
                    _Action(this);
                    // Keeps the window up about half a second after the action finishes, on the
                    // worker thread, so even a very short action shows the overlay briefly.
                    Thread.Sleep(500);
                });
            }
            catch (Exception ex)
            {
                // The overlay closes and Run shows the error in place of the completion message.
                _Error = ex;
            }
            // With autoClose false the overlay stays open after the action succeeds, and some
            // other code must close it.
            if (_AutoClose || _Error != null)
            {
                // Setting DialogResult closes the modal window and lets Run continue.
                DialogResult = true;
            }
        }

    }
}
