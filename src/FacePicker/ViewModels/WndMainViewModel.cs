/*
 * Serves as the main window's view model: it restores the saved window bounds, loads images from a
 * file dialog, a folder dialog or drag and drop into the collection shared through
 * ContentsManager, and drives editing of the selected image. Each load builds candidates, shows
 * the candidate dialog and, once that is accepted, runs recognition, both steps under progress
 * windows, and then selects the first item. Edited values live in ImageItem: the property setters
 * write to the current item and then raise change notifications so bound controls reread them.
 * Mouse commands form a press, move and release sequence that shares a grab offset and two
 * selection flags, with positions measured against the panel registered by CmdInitImageEditer, so
 * that command has to run before dragging. Window bounds and the last used folders are kept in
 * application settings.
 */
using CSCommon.Draw;
using CSCommon.WPF;
using FacePicker.Models;
using FacePicker.Properties;
using FacePicker.Views;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Settings = FacePicker.Properties.Settings;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace FacePicker.ViewModels {
    /// <summary>
    /// WndMainで使用するViewModel
    /// </summary>
    public class WndMainViewModel : ViewModelBase {
        #region 作業用変数定義
        /// <summary>
        /// Item the editor shows and edits; it starts as an item built from an empty string so
        /// getters and the Selected checks in command guards have an object before any image is
        /// loaded.
        /// </summary>
        private ImageItem _CurrentImageItem = new ImageItem("");
        /// <summary>
        /// Backing flag for Editing; the mouse commands read this field directly as their
        /// CanExecute condition.
        /// </summary>
        private bool _Editing = false;
        /// <summary>
        /// Offset between the pointer and the grabbed corner of the frame, set on press and applied
        /// on every move so the frame keeps its distance from the pointer; reset to (0,0) on
        /// release.
        /// </summary>
        private System.Drawing.Point _TargetRectGrabPoint = new System.Drawing.Point();
        /// <summary>
        /// Panel registered by CmdInitImageEditer; every pointer position in the drag commands is
        /// measured relative to it.
        /// </summary>
        private Panel _ImageEditer;
        #endregion
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WndMainViewModel() {
            //最終位置保存から起動位置を決定
            this.InitStartupWindowState();

            // In the designer the editing flag starts on, so controls bound to
            // EditingControlVisibility are visible at design time.
            if (DesignerProperties.GetIsInDesignMode(Application.Current.MainWindow)) {
                this._Editing = true;
            }
        }

        /// <summary>
        /// 起動位置を算出(前回終了時の状態をもとに)
        /// </summary>
        private void InitStartupWindowState() {
            //前回終了時の状態
            Point lastWindowPosition = Settings.Default.LastWindowPosition;
            Size lastWindowSize = Settings.Default.LastWindowSize;
            // The saved state is stored as an int and cast back; a window that was maximized gets
            // the full work area at the origin, and its saved position and size are ignored.
            if ((WindowState)Settings.Default.LastWindowState == WindowState.Maximized) {
                //前回, 最大化して終了している場合は, ウィンドウサイズ＝作業領域にする
                lastWindowPosition = new Point(0, 0);
                lastWindowSize = new Size(SystemParameters.WorkArea.Width,
                    SystemParameters.WorkArea.Height);
            } else {
                //スクリーンサイズより大きい場合はスクリーンに合わせる
                if ((lastWindowSize.Width == 0) || (lastWindowSize.Width > SystemParameters.WorkArea.Width)) {
                    // A width of zero, or one wider than the work area, becomes the work area
                    // width; with a 1920-wide work area, a saved width of 0 gives 1920.
                    lastWindowSize.Width = SystemParameters.WorkArea.Width;
                }
                if ((lastWindowSize.Height == 0) || (lastWindowSize.Height > SystemParameters.WorkArea.Height)) {
                    // Same rule for the height.
                    lastWindowSize.Height = SystemParameters.WorkArea.Height;
                }

                //前回の位置がスクリーン外の場合はスクリーンに合わせる
                if (lastWindowPosition.X < 0) {
                    lastWindowPosition.X = 0;
                } else if (lastWindowPosition.X + lastWindowSize.Width > SystemParameters.WorkArea.Width) {
                    // A window running past the right edge is shifted left until its right edge
                    // meets the work area: work area width 1920, X 1000 and width 1200 give X 720.
                    // Because the width was already clamped, the result is never negative.
                    lastWindowPosition.X = SystemParameters.WorkArea.Width - lastWindowSize.Width;
                }
                if (lastWindowPosition.Y < 0) {
                    lastWindowPosition.Y = 0;
                } else if (lastWindowPosition.Y + lastWindowSize.Height > SystemParameters.WorkArea.Height) {
                    // Same shift for the bottom edge: work area height 1040, Y 900 and height 400
                    // give Y 640.
                    lastWindowPosition.Y = SystemParameters.WorkArea.Height - lastWindowSize.Height;
                }
            }

            //ウィンドウのプロパティに値を設定しておくだけ(ウィンドウの大きさ・位置は, ウィンドウの読み込みにより指定される)
            this.WindowTop = lastWindowPosition.Y;
            this.WindowLeft = lastWindowPosition.X;
            this.WindowWidth = lastWindowSize.Width;
            this.WindowHeight = lastWindowSize.Height;
        }

        #region コマンド定義
        #region ウィンドウ位置・大きさ(XAML呼び出し前に設定しておかないと, RelativeSourceでとれてこない)
        /// <summary>ウィンドウの上端</summary>
        public double WindowTop { get; set; }

        /// <summary>ウィンドウの左端</summary>
        public double WindowLeft { get; set; }

        /// <summary>ウィンドウの幅</summary>
        public double WindowWidth { get; set; }

        /// <summary>ウィンドウの高さ</summary>
        public double WindowHeight { get; set; }
        #endregion

        /// <summary>画像が読み込まれているか(顔検出が終わっているかの判定は行わない)</summary>
        public bool ImageLoaded { get { return ContentsManager.Contents.ImageItems != null; } }

        /// <summary>編集中か</summary>
        public bool Editing {
            get { return _Editing; }
            set {
                _Editing = value;
                // Both names are raised because EditingControlVisibility is computed from this
                // flag and has no setter of its own.
                RaisePropertyChanged("Editing");
                RaisePropertyChanged("EditingControlVisibility");
            }
        }

        /// <summary>編集用コントロールの表示</summary>
        public Visibility EditingControlVisibility { get { return this.Editing ? Visibility.Visible : Visibility.Hidden; } }

        /// <summary>現在選択されている画像</summary>
        public ImageItem CurrentImageItem {
            get { return _CurrentImageItem; }
            set {
                // A null assignment is ignored, so the editor keeps its previous item.
                if (value == null) return;
                _CurrentImageItem = value;
                //z表示位置を更新
                foreach (var item in ContentsManager.Contents.ImageItems) {
                    // Clears Selected on every loaded item before marking the new one, so the new
                    // item ends up as the only one marked.
                    item.Selected = false;
                }
                _CurrentImageItem.Selected = true;
                // ImageItems is raised so the list rereads the Selected flags, then every
                // current-item value is refreshed, including the confirmed image.
                RaisePropertyChanged("ImageItems");
                this.CurrentImageItemPropertyChanged(true);
            }
        }

        /// <summary>顔写真の状態を表示する(確定画像)</summary>
        public BitmapSource CurrentExpandedImage { get { return _CurrentImageItem.ExpandedImage; } }

        /// <summary>顔写真の明るさの補正値</summary>
        public int CurrentImageBrightness {
            // The getter divides the stored value by 10 and rounds with Math.Round's default
            // to-even rule: 25 gives 2, 35 gives 4 and 27 gives 3. The setter multiplies by 10, so
            // 3 is stored as 30, and a stored value that isn't a multiple of ten is replaced on
            // the next write.
            get { return (int)Math.Round(_CurrentImageItem.BrightnessValue / 10.0); }
            set {
                _CurrentImageItem.BrightnessValue = value * 10;
                // Effect setters raise only CurrentExpandedImage, so the confirmed image is reread
                // from the item and shows the new value.
                RaisePropertyChanged("CurrentExpandedImage");
            }
        }

        /// <summary>顔写真のコントラストの補正値</summary>
        public int CurrentImageContrast {
            // Same tenfold scaling and to-even rounding as brightness.
            get { return (int)Math.Round(_CurrentImageItem.ContrastValue / 10.0); }
            set {
                _CurrentImageItem.ContrastValue = value * 10;
                RaisePropertyChanged("CurrentExpandedImage");
            }
        }

        /// <summary>顔写真のシャープネス補正値</summary>
        public int CurrentImageSharpness {
            // Sharpness and the three color values pass through unscaled.
            get { return _CurrentImageItem.SharpnessValue; }
            set {
                _CurrentImageItem.SharpnessValue = value;
                RaisePropertyChanged("CurrentExpandedImage");
            }
        }
        /// <summary>顔写真のカラーエフェクトの赤成分の補正値</summary>
        public int CurrentImageColorEffectRed {
            get { return _CurrentImageItem.ColorEffectRedValue; }
            set {
                _CurrentImageItem.ColorEffectRedValue = value;
                RaisePropertyChanged("CurrentExpandedImage");
            }
        }
        /// <summary>顔写真のカラーエフェクトの緑成分の補正値</summary>
        public int CurrentImageColorEffectGreen {
            get { return _CurrentImageItem.ColorEffectGreenValue; }
            set {
                _CurrentImageItem.ColorEffectGreenValue = value;
                RaisePropertyChanged("CurrentExpandedImage");
            }
        }
        /// <summary>顔写真のカラーエフェクトの青成分の補正値</summary>
        public int CurrentImageColorEffectBlue {
            get { return _CurrentImageItem.ColorEffectBlueValue; }
            set {
                _CurrentImageItem.ColorEffectBlueValue = value;
                RaisePropertyChanged("CurrentExpandedImage");
            }
        }

        /// <summary>画像上端</summary>
        public int CurrentImageTop {
            get { return this.CurrentImageItem.Top; }
            set {
                // Position and size setters write to the item and then refresh every value, so the
                // bound controls show whatever the item holds after the write.
                this.CurrentImageItem.Top = value;
                this.CurrentImageItemPropertyChanged();
            }
        }
        /// <summary>画像上端の最大値</summary>
        public int CurrentImageMaxTop { get { return this.CurrentImageItem.MaxTop; } set { } }

        /// <summary>画像左端</summary>
        public int CurrentImageLeft {
            get { return this.CurrentImageItem.Left; }
            set {
                this.CurrentImageItem.Left = value;
                this.CurrentImageItemPropertyChanged();
            }
        }
        /// <summary>画像左端の最大値</summary>
        public int CurrentImageMaxLeft { get { return CurrentImageItem.MaxLeft; } set { } }

        /// <summary>画像の幅</summary>
        public int CurrentImageWidth {
            get { return this.CurrentImageItem.Width; }
            set {
                this.CurrentImageItem.Width = value;
                this.CurrentImageItemPropertyChanged();
            }
        }
        /// <summary>画像の幅の最大値</summary>
        public int CurrentImageMaxWidth { get { return this.CurrentImageItem.MaxWidth; } set { } }

        /// <summary>画像の高さ</summary>
        public int CurrentImageHeight {
            get { return this.CurrentImageItem.Height; }
            set {
                this.CurrentImageItem.Height = value;
                this.CurrentImageItemPropertyChanged();
            }
        }
        /// <summary>画像の高さの最大値</summary>
        public int CurrentImageMaxHeight { get { return CurrentImageItem.MaxHeight; } set { } }


        /// <summary>編集枠内がドラッグで掴まれているか</summary>
        public bool TargetSelected { get; set; }

        /// <summary>編集枠の辺の部分がドラッグで掴まれているか</summary>
        public bool HandleSelected { get; set; }

        /// <summary>読み込んだ顔写真一覧</summary>
        public System.Collections.ObjectModel.ObservableCollection<ImageItem> ImageItems {
            // Returns the collection held by ContentsManager rather than a copy of its own, so
            // loads done there show up here once ImageItems is raised.
            get { return ContentsManager.Contents.ImageItems; }
        }

        /// <summary>画像をファイルから読み込む</summary>
        public ICommand CmdOpenFiles {
            get {
                // Each command getter builds a new RelayCommand on every read. Candidate selection
                // runs only when the load reports success, so a cancelled dialog stops here.
                return new RelayCommand<Window>(owner => {
                    if (this.OpenFiles()) {
                        this.ShowTrimingPatternSelector(owner);
                    }
                });
            }
        }


        /// <summary>画像をフォルダから読み込む</summary>
        public ICommand CmdOpenFolder {
            get {
                return new RelayCommand<Window>((owner) => {
                    if (this.OpenFolder()) {
                        this.ShowTrimingPatternSelector(owner);
                    }
                });
            }
        }

        /// <summary>加工済みの画像を保存する</summary>
        public ICommand CmdSaveFiles {
            get {
                return new RelayCommand<Window>(owner => {
                    // Shows an informational message and saves nothing; the command is enabled
                    // only while ContentsManager reports contents available.
                    MessageBox.Show("体験版のためトリミング画像の保存は出来ません。",
                        "顔写真トリミング（体験版）",
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                }, owner => ContentsManager.Contents.ContentsAvailabled);
            }
        }

        /// <summary>トリミング領域を再編集し直す</summary>
        public ICommand CmdReTrimingAll {
            get {
                return new RelayCommand<Window>(owner => {
                    // Reruns the selector with reTriming set to true, which is passed on to
                    // DoRecognize.
                    this.ShowTrimingPatternSelector(owner, true);
                }, owner => ContentsManager.Contents.ContentsAvailabled);
            }
        }

        /// <summary>設定画面を開く</summary>
        public ICommand CmdSettings {
            get {
                return new RelayCommand<Window>(owner => {
                    new DlgSettingsView().ShowDialog(owner);
                });
            }
        }

        /// <summary>編集中の画像を確定する</summary>
        public ICommand CmdConfirm {
            get {
                return new RelayCommand<object>(
                arg => {
                    // Reads whether effect values changed before CommitEditing runs, so the
                    // question below reflects the edit being confirmed.
                    var isModify = this.CurrentImageItem.ImageEffectValueChanged;

                    this.CurrentImageItem.CommitEditing();
                    // Offers to copy the effect values to every image only when they changed and
                    // there is more than one image; the copy runs under a progress window owned by
                    // the window containing the sender.
                    if (isModify && ImageItems.Count > 1 && MessageBox.Show("画像処理の値を全ての画像に適用しますか？",
                        "画像編集",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question) == MessageBoxResult.Yes) {
                        Progress.Run(Window.GetWindow(arg as DependencyObject),
                            prog => {
                                ContentsManager.Contents.ImageEffectValueCopyAll(this.CurrentImageItem);
                            },
                            true,
                            "");
                    }
                    //次のアイテムへ
                    int nextNo = 0;
                    // Advances to the next item and wraps to the first after the last: with three
                    // items, confirming index 1 moves to 2, and confirming index 2 moves to 0.
                    // Assigning CurrentImageItem updates selection and refreshes the view, then
                    // editing ends.
                    if (!ImageItems.Last().Equals(this.CurrentImageItem)) {
                        nextNo = ImageItems.IndexOf(this.CurrentImageItem) + 1;
                    }
                    this.CurrentImageItem = ImageItems[nextNo];
                    this.Editing = false;
                },
                arg => _CurrentImageItem.Selected
                );
            }
        }
        /// <summary>編集を開始する</summary>
        public ICommand CmdEditing {
            get {
                return new RelayCommand(
                () => {
                    // Acts only while editing is off: uncommitted changes are discarded with
                    // RollbackEditing and all values are refreshed; while editing is on it does
                    // nothing. This command and CmdConfirm are enabled only when the current item
                    // is marked selected.
                    if (!this._Editing) {
                        this.CurrentImageItem.RollbackEditing();
                        this.CurrentImageItemPropertyChanged();
                    }
                },
                () => _CurrentImageItem.Selected
                );
            }
        }

        /// <summary>編集部分の初期化</summary>
        public ICommand CmdInitImageEditer {
            get {
                return new RelayCommand<object>(sender => {
                    // Expects the editor Panel as its parameter and also makes it the coordinate
                    // manager's display target.
                    this._ImageEditer = (Panel)sender;
                    CoordinateManager.Coordinate.DisplayTarget = _ImageEditer;
                });
            }
        }

        /// <summary>枠線上でホイールをスクロールした際のズーム用イベント</summary>
        public ICommand CmdTargetRectScaling {
            get {
                return new RelayCommand<object>(arg => {
                    // A positive wheel delta widens the frame by 2 and any other delta narrows it
                    // by 2; the change goes through CurrentImageWidth so every value refreshes.
                    // Marking the event handled stops an enclosing control from scrolling too.
                    this.CurrentImageWidth += (arg as MouseWheelEventArgs).Delta > 0 ? 2 : -2;
                    (arg as MouseWheelEventArgs).Handled = true;
                }, arg => this._Editing);
            }
        }

        /// <summary>補助線押下時に, 読み込んだ画像をドラッグ可能状態に初期処理</summary>
        public ICommand CmdTargetRectSelected {
            get {
                return new RelayCommand<MouseButtonEventArgs>(arg => {
                    var point = arg.GetPosition(this._ImageEditer);
                    this.HandleSelected = false;
                    this.TargetSelected = true;
                    // A press inside the frame records the pointer's offset from LeftX and TopX.
                    // With the pointer at (150,120), LeftX 100 and TopX 80, the offset is (50,40),
                    // and a later move to (160,130) puts the frame at LeftX 110 and TopX 90. Both
                    // flags are plain auto-properties, so they are raised by hand.
                    this._TargetRectGrabPoint = new System.Drawing.Point((int)point.X - this.CurrentImageItem.LeftX,
                        (int)point.Y - this.CurrentImageItem.TopX);
                    RaisePropertyChanged("TargetSelected");
                    RaisePropertyChanged("HandleSelected");
                    // The pressed position is kept as text in selectPoint; mousePoint gets the
                    // same treatment on every move.
                    this.selectPoint = string.Format("X:{0},Y:{1}", point.X, point.Y);
                    RaisePropertyChanged("selectPoint");
                }, arg => this._Editing);
            }
        }

        /// <summary>補助線ドラッグ中に状態に応じて画像の位置を移動</summary>
        public ICommand CmdTargetRectMove {
            get {
                return new RelayCommand<MouseEventArgs>(arg => {
                    var point = arg.GetPosition(this._ImageEditer);
                    // With the left button held after a press inside the frame, the top-left
                    // corner follows the pointer; after a press on an edge, the bottom-right
                    // corner moves instead, which changes the size.
                    if (this.TargetSelected && arg.LeftButton == MouseButtonState.Pressed) {
                        this.CurrentImageItem.TopX = (int)point.Y - this._TargetRectGrabPoint.Y;
                        this.CurrentImageItem.LeftX = (int)point.X - this._TargetRectGrabPoint.X;
                        this.CurrentImageItemPropertyChanged();
                    } else if (this.HandleSelected && arg.LeftButton == MouseButtonState.Pressed) {
                        this.CurrentImageItem.BottomX = (int)point.Y - this._TargetRectGrabPoint.Y;
                        this.CurrentImageItem.RightX = (int)point.X - this._TargetRectGrabPoint.X;
                        this.CurrentImageItemPropertyChanged();
                    } else {
                        // A move with no grab or with the left button up clears the drag state
                        // through the release command, so a release the panel never received still
                        // ends the drag at the next move.
                        this.CmdTargetRectRelease.Execute(null);
                    }
                    RaisePropertyChanged("TargetSelected");
                    RaisePropertyChanged("HandleSelected");
                    this.mousePoint = string.Format("X:{0},Y:{1}", point.X, point.Y);
                    RaisePropertyChanged("mousePoint");
                }, arg => this._Editing);
            }
        }
        public string mousePoint { get; set; }
        public string selectPoint { get; set; }
        /// <summary>枠の辺の部分がドラッグ中に状態に応じて画像の大きさを変更</summary>
        public ICommand CmdHandleRectSelected {
            get {
                return new RelayCommand<MouseButtonEventArgs>(arg => {
                    var point = arg.GetPosition(this._ImageEditer);

                    this.TargetSelected = false;
                    this.HandleSelected = true;
                    // A press on an edge takes the offset from RightX and BottomX: with the
                    // pointer at (300,260), RightX 290 and BottomX 250, the offset is (10,10), and
                    // moves keep the bottom-right corner that far from the pointer.
                    this._TargetRectGrabPoint = new System.Drawing.Point((int)point.X - this.CurrentImageItem.RightX,
                        (int)point.Y - this.CurrentImageItem.BottomX);
                    RaisePropertyChanged("TargetSelected");
                    RaisePropertyChanged("HandleSelected");
                }, arg => this._Editing);
            }
        }
        /// <summary>ドラッグ後のデータ再設定</summary>
        public ICommand CmdTargetRectRelease {
            get {
                return new RelayCommand<object>(arg => {
                    // Clears both flags and the offset; it has no editing guard, so it can end a
                    // drag at any time.
                    this.TargetSelected = false;
                    this.HandleSelected = false;
                    this._TargetRectGrabPoint = new System.Drawing.Point();
                    RaisePropertyChanged("TargetSelected");
                    RaisePropertyChanged("HandleSelected");
                });
            }
        }

        /// <summary>顔検出処理のやり直し</summary>
        public ICommand CmdResetDetectResult {
            get {
                return new RelayCommand<bool>(isReset => {
                    // Does nothing unless the current item is marked selected; the argument is
                    // inverted before being passed to ReRecognize, and the confirmed image is
                    // refreshed afterwards.
                    if (!this._CurrentImageItem.Selected) return;
                    this.CurrentImageItem.ReRecognize(!isReset);
                    this.CurrentImageItemPropertyChanged(true);
                });
            }
        }

        /// <summary>ウィンドウ終了</summary>
        public ICommand CmdCloseWindow {
            get {
                return new RelayCommand<Window>(window => {
                    // The window closes only when the user confirms with OK.
                    if (MessageBox.Show("終了します。よろしいですか？",
                        "顔写真トリミング（体験版）",
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Question) == MessageBoxResult.OK)
                        window.Close();
                });
            }
        }

        /// <summary>画像ファイル・フォルダのドラッグ&ドロップ</summary>
        public ICommand CmdFileDrop {
            get {
                return new RelayCommand<DragEventArgs>(e => {
                    // FileDrop data holds paths: files are taken as they are, and folders add only
                    // the files directly inside them, because Directory.GetFiles is called without
                    // searching subfolders.
                    var data = e.Data.GetData(DataFormats.FileDrop);
                    if (data == null) return;

                    var fileList = new List<string>();
                    foreach (var file in data as String[]) {
                        if (File.Exists(file)) {
                            //ファイル
                            fileList.Add(file);
                        } else if (Directory.Exists(file)) {
                            //フォルダの場合
                            foreach (var item in Directory.GetFiles(file)) {
                                if (File.Exists(item)) {
                                    fileList.Add(item);
                                }
                            }
                        }
                    }
                    // Loading is attempted only when at least one file was found, and the selector
                    // opens only if loading succeeds, owned by the window that contains the drop
                    // target.
                    if (fileList.Any() && ContentsManager.Contents.LoadImages(fileList.ToArray())) {
                        this.ShowTrimingPatternSelector(Window.GetWindow(e.Source as FrameworkElement));
                    }
                });
            }
        }

        /// <summary>「バージョン情報」ウィンドウを開く</summary>
        public ICommand CmdShowVersion {
            get {
                return new RelayCommand<Window>(owner => {
                    new DlgVersionView().ShowDialog(owner);
                });
            }
        }

        /// <summary>PDF版規約を表示</summary>
        public ICommand CmdShowPdf {
            get {
                return new RelayCommand(() => {
                    try {
                        // Opens the PDF by a file name relative to the working directory; any
                        // exception, such as a missing file or no program for PDFs, shows an error
                        // message instead.
                        System.Diagnostics.Process.Start("FacePicker.pdf");
                    } catch {
                        MessageBox.Show("ファイルが存在しないか、あるいはPDF表示ソフト(Adobe Reader等)がインストールされていません。",
                            "エラー",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                });
            }
        }

        /// <summary>終了時のウィンドウ状態を保存</summary>
        public ICommand CmdSaveWindowState {
            get {
                return new RelayCommand<Window>(sender => {
                    // Saves Left, Top, Width, Height and WindowState as an int;
                    // InitStartupWindowState reads these back and clamps them at the next start.
                    Settings.Default.LastWindowPosition = new Point(sender.Left, sender.Top);
                    Settings.Default.LastWindowSize = new Size(sender.Width, sender.Height);
                    Settings.Default.LastWindowState = (int)sender.WindowState;
                    Settings.Default.Save();
                });
            }
        }

        /// <summary>画像の回転</summary>
        /// <param name="angle">回転方向を表す値(反時計回りで90度毎に、0、1、2、3)</param>
        public ICommand CmdRotateImage {
            get {
                return new RelayCommand<int>(angle => {
                    // Rotation changes the pixels, so the confirmed image is refreshed along with
                    // the other values.
                    _CurrentImageItem.RotateImage(angle);
                    this.CurrentImageItemPropertyChanged(true);
                });
            }
        }
        #endregion

        #region メソッド定義

        /// <summary>CurrentImageItemのプロパティ変更時</summary>
        /// <param name="withExpandedImage">確定画像の変更も行うか？</param>
        private void CurrentImageItemPropertyChanged(bool withExpandedImage = false) {
            // The confirmed image is raised only on request, so drags and size edits don't make it
            // reread, while selection changes, rotation and re-recognition do.
            if (withExpandedImage) {
                RaisePropertyChanged("CurrentExpandedImage");
            }
            // Raises every value bound to the current item; a new item property bound in the view
            // must be added here or it won't update when the item changes.
            RaisePropertyChanged("CurrentImageItem");
            RaisePropertyChanged("CurrentImageTop");
            RaisePropertyChanged("CurrentImageLeft");
            RaisePropertyChanged("CurrentImageWidth");
            RaisePropertyChanged("CurrentImageHeight");
            RaisePropertyChanged("CurrentImageBrightness");
            RaisePropertyChanged("CurrentImageContrast");
            RaisePropertyChanged("CurrentImageMaxTop");
            RaisePropertyChanged("CurrentImageMaxLeft");
            RaisePropertyChanged("CurrentImageMaxWidth");
            RaisePropertyChanged("CurrentImageMaxHeight");
            RaisePropertyChanged("CurrentImageSharpness");
            RaisePropertyChanged("CurrentImageColorEffectRed");
            RaisePropertyChanged("CurrentImageColorEffectGreen");
            RaisePropertyChanged("CurrentImageColorEffectBlue");
        }

        /// <summary>複数のファイルを選択、読み込む</summary>
        /// <returns>読み込み成功か(キャンセルやファイルの無いフォルダ選択は失敗)</returns>
        private bool OpenFiles() {
            using (var dlg = new System.Windows.Forms.OpenFileDialog()) {
                dlg.InitialDirectory = Settings.Default.LastOpenedFolderPath;
                dlg.Filter = "画像ファイル(*.jpg;*.jpeg;*png)|*.jpg;*.jpeg;*.png|すべてのファイル(*.*)|*.*";
                dlg.Multiselect = true;
                // Cancelling returns false with no change to settings. After OK, FileNames holds
                // at least one path, and the folder of the first one is remembered as the start
                // folder for next time.
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                    return false;
                }
                //前回の保存場所に記録
                var files = dlg.FileNames;
                Settings.Default.LastOpenedFolderPath = Path.GetDirectoryName(files[0]);
                Settings.Default.Save();

                return ContentsManager.Contents.LoadImages(files);
            }
        }

        /// <summary>フォルダ内にあるファイルを読み込む</summary>
        /// <returns>読み込み成功か(キャンセルやファイルの無いフォルダ選択は失敗)</returns>
        private bool OpenFolder() {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog()) {
                dlg.SelectedPath = Settings.Default.LastOpenedFolderPath;
                dlg.Description = "読み込み先のフォルダを選択してください";
                // Same pattern as OpenFiles, but the chosen folder itself is passed to LoadImages,
                // whose result decides whether the selector runs.
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                    return false;
                }
                //前回の保存場所に記録
                var dir = dlg.SelectedPath;
                Settings.Default.LastOpenedFolderPath = dir;
                Settings.Default.Save();

                return ContentsManager.Contents.LoadImages(dir);
            }
        }

        /// <summary>顔写真のトリミングパターンを選択</summary>
        /// <param name="owner">親ウィンドウ</param>
        private void ShowTrimingPatternSelector(Window owner, bool reTriming = false) {
            // Candidates are built first under a progress window, then the candidate dialog is
            // shown modally, and its result decides whether recognition runs.
            Progress.Run(owner, prog => {
                ContentsManager.Contents.MakeCandidate((total, current) => {
                    prog.SetProgress(owner, current, total);
                });
            }, true, "");
            var dlgWindow = new DlgCandidateView();
            var dialogResult = dlgWindow.ShowDialog();
            // Points the shared coordinate manager back at the main editor panel after the dialog
            // closes, whatever target the dialog may have set.
            CoordinateManager.Coordinate.DisplayTarget = _ImageEditer;
            if (dialogResult == true) {
                // On acceptance editing ends and recognition runs under progress with reTriming
                // passed through; only on success does the first item become current and the list
                // and ImageLoaded refresh.
                this.Editing = false;

                var ret = false;
                Progress.Run(owner, prog => {
                    ret = ContentsManager.Contents.DoRecognize(reTriming, (total, current) => {
                        prog.SetProgress(owner, current, total);
                    });
                }, true, "");
                if (ret) {
                    this.CurrentImageItem = ContentsManager.Contents.ImageItems.First();
                    RaisePropertyChanged("ImageItems");
                    RaisePropertyChanged("ImageLoaded");
                }
            }
        }

        /// <summary>加工済みファイルの保存</summary>
        /// <param name="owner">親ウィンドウ</param>
        private void SaveFiles(Window owner) {
            // Asks for a destination folder, remembers it in settings, and saves through
            // ContentsManager under a progress window that ends with a completion message;
            // cancelling returns without saving.
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog()) {
                dlg.SelectedPath = Settings.Default.LastSavedFolderPath;
                dlg.Description = "保存先のフォルダを選択してください";
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                var path = dlg.SelectedPath;
                Settings.Default.LastSavedFolderPath = path;
                Settings.Default.Save();

                Progress.Run(owner,
                    prog => {
                        ContentsManager.Contents.SaveImage(path, (total, current) => {
                            prog.SetProgress(owner, current, total);
                        });
                    },
                    true,
                    "画像の保存が完了しました。"
                );
            }
        }
        #endregion
    }
}
