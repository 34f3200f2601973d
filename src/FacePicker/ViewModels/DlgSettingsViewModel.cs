/*
 * Backs the settings dialog. It edits the trimming presets stored in the shared
 * Models.Settings.settings object, and it previews the selected preset. The preview fits the
 * preset's proportions into a display panel, then places a face square and a scaled sample face
 * image inside that area. The panel is captured by CmdInitDisplay, and until then DisplayImageSize
 * is an empty size. Every preview value is computed on read from the current preset, so each
 * change to it goes through CurrentTrimingSettingChanged to refresh the bindings. Edits act on the
 * shared settings object directly; closing with unsaved changes either reloads the settings
 * through Models.Settings.Refresh or cancels the close.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace FacePicker.ViewModels
{
    public class DlgSettingsViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Element whose Width and Height bound the preview; it stays null until CmdInitDisplay
        /// runs, and while it is null the preview size is 0 by 0.
        /// </summary>
        private FrameworkElement _DisplayPanel = null;
        /// <summary>
        /// Preset being edited. It starts as a new TrimingParameter that is not in TrimingSettings,
        /// so the delete command stays disabled until a listed preset is selected.
        /// </summary>
        private Models.TrimingParameter _CurrentTrimingItem = new Models.TrimingParameter();

        /// <summary>
        /// Set once in the constructor; later assignments raise no notification, so
        /// AdminSettingVisibility is not refreshed by them.
        /// </summary>
        public bool IsAdmin { get; set; }
        /// <summary>
        /// ウィンドウ表示時
        /// </summary>
        public DlgSettingsViewModel() : base()
        {
            // True only if both left Alt and left Ctrl are held down at the moment the view model
            // is built; the right-hand keys do not count.
            IsAdmin = ((Keyboard.GetKeyStates(System.Windows.Input.Key.LeftAlt) & KeyStates.Down) > 0 && (Keyboard.GetKeyStates(System.Windows.Input.Key.LeftCtrl) & KeyStates.Down) > 0);
        }

        public Visibility AdminSettingVisibility
        {
            get
            {
                if(!IsAdmin)
                {
                    // Hidden rather than Collapsed, so the admin controls keep their layout space
                    // while invisible.
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        public Models.Settings Settings
        {
            get
            {
                return Models.Settings.settings;
            }
        }
        /// <summary>
        /// The current preset is the same object held in TrimingSettings, so writing here changes
        /// the stored list at once.
        /// </summary>
        public double CurrentSettingWidth
        {
            get
            {
                return CurrentTrimingItem.ImageWidth;
            }
            set
            {
                CurrentTrimingItem.ImageWidth = value;
                CurrentTrimingSettingChanged();
            }
        }

        public double CurrentSettingHeight
        {
            get
            {
                return CurrentTrimingItem.ImageHeight;
            }
            set
            {
                CurrentTrimingItem.ImageHeight = value;
                CurrentTrimingSettingChanged();
            }
        }

        /// <summary>
        /// Shows the fractional Ratio as a whole percent: 0.85 reads as 85, and writing 85 stores
        /// 0.85; reads round to the nearest percent.
        /// </summary>
        public int CurrentSettingRatio
        {
            get { return (int)System.Math.Round(_CurrentTrimingItem.Ratio * 100); }
            set
            {
                _CurrentTrimingItem.Ratio = value / 100.0;
                CurrentTrimingSettingChanged();
            }
        }
        /// <summary>
        /// These limit properties discard any written value, so the limits come only from the
        /// preset; they use the same percent scale as CurrentSettingRatio.
        /// </summary>
        public double CurrentSettingMaxRatio { get { return (int)System.Math.Round(_CurrentTrimingItem.MaxRatio * 100); } set { } }
        /// <summary>
        /// Percent view of Position, converted like CurrentSettingRatio; a positive Position moves
        /// the face square upward in DisplayFaceRect.
        /// </summary>
        public int CurrentSettingPosition
        {
            get { return (int)System.Math.Round(_CurrentTrimingItem.Position * 100); }
            set
            {
                _CurrentTrimingItem.Position = value / 100.0;
                CurrentTrimingSettingChanged();
            }
        }
        public int CurrentSettingMaxPosition { get { return (int)System.Math.Round(_CurrentTrimingItem.MaxPosition * 100); } set { } }
        public int CurrentSettingMinPosition { get { return (int)System.Math.Round(_CurrentTrimingItem.MinPosition * 100); } set { } }

        /// <summary>
        /// Face rectangle located inside the 960 by 960 sample image; DisplayFaceImageRect scales
        /// and shifts the image so this rectangle lands on DisplayFaceRect.
        /// </summary>
        private readonly Rect _SampleImageRecognizedRect = new Rect(280, 220, 402, 402);
        private readonly Size _SampleImageSize = new Size(960, 960);

        /// <summary>
        /// Largest size with the preset's width-to-height proportion that fits the panel; the
        /// height branch truncates the panel height to a whole number. Example: panel 400 by 300,
        /// preset 300 by 400 (0.75); 1.333 &gt; 0.75, so height = 300 and width = 300 × 300 / 400 =
        /// 225.
        /// </summary>
        public Size DisplayImageSize
        {
            get
            {
                double width = 0;
                double height = 0;
                try
                {
                    if (_DisplayPanel != null)
                    {
                        if (_DisplayPanel.Width / _DisplayPanel.Height > CurrentSettingWidth / CurrentSettingHeight)
                        {
                            // 横長の画像なら高さに合わせて計算
                            height = (int)_DisplayPanel.Height;
                            width = height * CurrentSettingWidth / CurrentSettingHeight;
                        }
                        else
                        {
                            // 縦長 or 正方形の画像なら幅に合わせて計算
                            width = _DisplayPanel.Width;
                            height = width * CurrentSettingHeight / CurrentSettingWidth;
                        }
                    }
                }
                catch
                {
                    return new Size();
                }
                return new Size(width, height);
            }
        }

        /// <summary>
        /// Square whose side is Ratio times the preview height for presets wider than tall, else
        /// the preview width; it is centred horizontally, and its centre sits Position × height
        /// above the middle. Example: preview 225 by 300, Ratio 0.5, Position 0.1 gives side 112.5,
        /// left 56.25, top 300 × 0.4 − 56.25 = 63.75.
        /// </summary>
        public Rect DisplayFaceRect
        {
            get
            {
                double faceSize = 0;
                if (CurrentSettingWidth > CurrentSettingHeight)
                {
                    faceSize = DisplayImageSize.Height * _CurrentTrimingItem.Ratio;
                }
                else
                {
                    faceSize = DisplayImageSize.Width * CurrentTrimingItem.Ratio;
                }

                double top = DisplayImageSize.Height * (0.5 - _CurrentTrimingItem.Position) - faceSize / 2;

                return new Rect((DisplayImageSize.Width - faceSize) / 2, top, faceSize, faceSize);
            }
        }

        /// <summary>
        /// Scales the sample image by faceSide / 402 so its known face rectangle matches
        /// DisplayFaceRect. With the 112.5 square at (56.25, 63.75): width = 960 × 112.5 / 402 ≈
        /// 268.7, left = 56.25 − 280 × 112.5 / 402 ≈ −22.1, top = 63.75 − 220 × 112.5 / 402 ≈ 2.2,
        /// so the image overhangs the preview.
        /// </summary>
        public Rect DisplayFaceImageRect
        {
            get
            {
                try
                {
                    var rect = DisplayFaceRect;
                    double width = ((_SampleImageSize.Width * rect.Width) / _SampleImageRecognizedRect.Width);
                    double height = (_SampleImageSize.Height * rect.Height) / _SampleImageRecognizedRect.Height;
                    double top = (rect.Top - (_SampleImageRecognizedRect.Top * rect.Width) / _SampleImageRecognizedRect.Width);
                    double left = rect.Left - ((_SampleImageRecognizedRect.Left * rect.Height) / _SampleImageRecognizedRect.Height);
                    return new Rect(left, top, width, height);
                }
                catch
                {
                    return new Rect();
                }
            }
        }

        public ObservableCollection<Models.TrimingParameter> TrimingSettings
        {
            get { return Models.Settings.settings.TrimingSettingItems; }
        }

        /// <summary>
        /// Null assignments are ignored, so the preview always has a preset to read.
        /// </summary>
        public Models.TrimingParameter CurrentTrimingItem
        {
            get
            {
                return _CurrentTrimingItem;
            }
            set
            {
                if (value != null)
                {
                    _CurrentTrimingItem = value;
                    CurrentTrimingSettingChanged();
                }
            }
        }

        /// <summary>
        /// Read-only; it is refreshed through CurrentTrimingSettingChanged when the preset
        /// switches.
        /// </summary>
        public string CurrentTrimingItemDescription
        {
            get { return CurrentTrimingItem.Description; }
        }

        /// <summary>
        /// The command parameter must be the preview panel element. It is only stored, so the
        /// preview properties recompute on the next preset change, not here.
        /// </summary>
        public ICommand CmdInitDisplay
        {
            get
            {
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand<object>((sender) =>
                {
                    _DisplayPanel = (FrameworkElement)sender;
                });
            }
        }

        /// <summary>
        /// Every derived preview property is computed on read, so any setter that changes the
        /// current preset or its fields must call this to refresh the bindings.
        /// </summary>
        private void CurrentTrimingSettingChanged()
        {
            this.RaisePropertyChanged("CurrentSettingWidth");
            this.RaisePropertyChanged("CurrentSettingHeight");
            this.RaisePropertyChanged("CurrentSettingRatio");
            this.RaisePropertyChanged("CurrentSettingPosition");
            this.RaisePropertyChanged("CurrentSettingDisplayRect");
            this.RaisePropertyChanged("DisplayImageSize");
            this.RaisePropertyChanged("DisplayFaceRect");
            this.RaisePropertyChanged("DisplayFaceImageRect");
            this.RaisePropertyChanged("CurrentSettingMaxRatio");
            this.RaisePropertyChanged("CurrentSettingMaxPosition");
            this.RaisePropertyChanged("CurrentSettingMinPosition");
            this.RaisePropertyChanged("CurrentTrimingItemDescription");
        }

        /// <summary>
        /// Each read builds a new RelayCommand. The parameter is the dialog window, which is closed
        /// on success. At 600 DPI the first preset wider or taller than 150 blocks the save and is
        /// selected, and nothing is written.
        /// </summary>
        public ICommand CmdSave
        {
            get
            {
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand<Window>((Window owner) =>
                {
                    if (Settings.CurrentDpi == 600)
                    {
                        foreach (var setting in TrimingSettings)
                        {
                            if (setting.ImageWidth > 150 || setting.ImageHeight > 150)
                            {
                                MessageBox.Show("解像度が600Dpiの場合、保存画像サイズを150mm以下に設定はしてください。", "オプション", MessageBoxButton.OK, MessageBoxImage.Warning);
                                CurrentTrimingItem = setting;
                                return;
                            }
                        }
                    }

                    // With no pending change the dialog closes without prompting; cancelling the
                    // prompt leaves it open and unsaved.
                    if (Models.Settings.settings.Changed)
                    {
                        if (MessageBox.Show("変更内容を保存します。よろしいですか？", "オプション", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            // The reload flag is copied before Save runs, so the candidate list is
                            // marked for rebuilding only when the settings report a trimming
                            // parameter change.
                            Models.ContentsManager.Contents.RequiredReloadCandidate = Models.Settings.settings.TrimingParameterChanged;
                            Models.Settings.settings.Save();
                            owner.Close();
                        }
                    }
                    else
                    {
                        owner.Close();
                    }
                });
            }
        }

        public ICommand CmdAddTrimingSetting
        {
            get
            {
                // Adds a 300 by 300 preset with Ratio 1 and Position 0, then selects it; Add
                // appends, so Last is the new preset. CanExecute disables the command once the
                // list holds 8 presets.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(() =>
                {
                    Models.TrimingParameter param = new Models.TrimingParameter();
                    var desc = "設定1";
                    int i = 1;
                    // Takes the first unused name: with 設定1 and 設定2 taken the loop ends on 設定3,
                    // and with only 設定2 taken it keeps 設定1.
                    while(Models.Settings.settings.TrimingSettingItems.Any(x=>x.Description == desc))
                    {
                        desc = string.Format("設定{0}", ++i);
                    }
                    param.Description = desc;
                    param.ImageWidth = 300;
                    param.ImageHeight = 300;
                    param.Ratio = 1;
                    param.Position = 0;
                    Models.Settings.settings.TrimingSettingItems.Add(param);
                    CurrentTrimingItem = Models.Settings.settings.TrimingSettingItems.Last();
                }, () => Models.Settings.settings.TrimingSettingItems.Count < 8);
            }
        }

        public ICommand CmdDelTrimingSetting
        {
            get
            {
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(() =>
                {
                    // The index is taken before the selection is replaced, so RemoveAt drops the
                    // preset that was selected. Afterwards the selection is a preset outside the
                    // list, which disables this command.
                    var index = Models.Settings.settings.TrimingSettingItems.IndexOf(CurrentTrimingItem);
                    if (index >= 0)
                    {
                        if (MessageBox.Show("トリミング設定を削除します。よろしいですか？", "オプション", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            CurrentTrimingItem = new Models.TrimingParameter();
                            Models.Settings.settings.TrimingSettingItems.RemoveAt(index);
                        }
                    }
                }, () => Models.Settings.settings.TrimingSettingItems.IndexOf(CurrentTrimingItem) >= 0);
            }
        }

        /// <summary>
        /// Runs on the dialog's closing event with its CancelEventArgs. With no unsaved change it
        /// does nothing and the close proceeds; otherwise the user either drops the edits by
        /// reloading the settings or keeps the window open.
        /// </summary>
        public ICommand CmdCloseWindow
        {
            get
            {
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand<CancelEventArgs>(arg =>
                {
                    if (Models.Settings.settings.Changed)
                    {
                        if (MessageBox.Show("変更内容が破棄されます。よろしいですか？", "オプション", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            Models.Settings.Refresh();
                        }
                        else
                        {
                            // ×ボタンが押されたのが発火元なら、キャンセルイベントを設定
                            arg.Cancel = true;
                        }
                    }
                });
            }
        }

    }
}
