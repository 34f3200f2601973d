/*
 * Shows a version dialog that binds to itself and builds its text from the file version resource
 * of the running assembly. Hyperlinks in the view are opened by passing their absolute URI to the
 * operating system.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Reflection;

namespace FacePicker.Views
{
    /// <summary>
    /// DlgVersionView.xaml の相互作用ロジック
    /// </summary>
    public partial class DlgVersionView : Window
    {
        private FileVersionInfo _versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
        public DlgVersionView()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public string ProductInfo
        {
            get
            {
                return string.Format("{0}\r\nVer{1}\r\n{2} {3}",
                    _versionInfo.ProductName,
                    _versionInfo.ProductVersion,
                    _versionInfo.LegalCopyright,
                    _versionInfo.CompanyName);
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Process.Start with the URI lets the shell open it in its default handler; Handled
            // stops further routing of the navigation event.
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
