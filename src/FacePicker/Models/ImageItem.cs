/*
 * Holds one picture's crop rectangle and its brightness, contrast, sharpness and color settings,
 * and hands rendering, face recognition and saving to an ImageEditer that DoRecognize creates.
 * Each setting is kept twice, as a committed field and as an editing copy. The public properties
 * read and write the copies; BeginEditing (also run when Selected becomes true) and
 * RollbackEditing overwrite the copies from the committed fields, and CommitEditing copies them
 * back. Rectangle setters build a candidate that keeps the aspect ratio of the last recognized
 * rectangle and drop any candidate that leaves the image, while the X-suffixed properties convert
 * through the coordinate manager. Rotation writes to a private copy of the file, and
 * SourceFilePath then points there.
 */
using CSCommon;
using FacePicker.Classes;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;

namespace FacePicker.Models
{
    /// <summary>
    /// 一画像分の情報を保持するモデルクラス。
    /// </summary>
    public class ImageItem : GalaSoft.MvvmLight.ViewModelBase, IDisposable
    {
        /// <summary>
        /// 現在顔が認識されているかどうか
        /// </summary>
        private bool _Detected;

        /// <summary>
        /// 現在の抽出領域を保持。元画像の座標で保持する。また、明るさ、コントラスト、鮮明度も保持する。
        /// </summary>
        private Rectangle _TargetRect;
        /// <summary>
        /// Committed brightness value, paired with the editing copy further down; the same holds
        /// for the five values below. SaveImage uses only committed values, and
        /// ImageEffectValueChanged compares each committed value with its copy.
        /// </summary>
        private int _BrightnessValue;
        private int _ContrastValue;
        private int _SharpnessValue;
        private int _ColorEffectRedValue;
        private int _ColorEffectGreenValue;
        private int _ColorEffectBlueValue;
        /// <summary>
        /// Parameter last passed to DoRecognize. RotateImage, ReRecognize and CommitEditing
        /// recognize again with it, and SaveImage asks it for the output size, so SaveImage needs
        /// DoRecognize to have run first.
        /// </summary>
        private TrimingParameter _TargetTrimingParameter;
        /// <summary>
        /// Rectangle produced by the last DoRecognize. Its height-to-width ratio fixes the aspect
        /// ratio that every resize through Width, Height, BottomX and RightX keeps; editing never
        /// changes it.
        /// </summary>
        private Rectangle _OriginalRect;

        /// <summary>
        /// 抽出領域編集中の値を保持。元画像の座標で保持する。また、明るさ、コントラスト、鮮明度も保持する。
        /// </summary>
        private Rectangle _TargetRectForEditing;

        /// <summary>
        /// Editing copies. The public effect properties read and write only these, so a change
        /// shows in ThumbnailImage and ExpandedImage at once but reaches SaveImage only after
        /// CommitEditing.
        /// </summary>
        private int _BrightnessValueForEditing;
        private int _ContrastValueForEditing;
        private int _SharpnessValueForEditing;
        private int _ColorEffectRedValueForEditing;
        private int _ColorEffectGreenValueForEditing;
        private int _ColorEffectBlueValueForEditing;

        /// <summary>
        /// Null until DoRecognize runs. The image and Max getters return null or 0 while it is
        /// null, but ValidateTargetRect, CommitEditing, ReRecognize and SaveImage use it directly,
        /// so they need it to exist.
        /// </summary>
        private ImageEditer _ImageEditor;
        /// <summary>
        /// Quarter-turn counter changed only through the Angle setter; RotateImage takes its own
        /// argument and does not read it.
        /// </summary>
        private int _Angle;
        /// <summary>
        /// Path given to the constructor; nothing in this class changes it or writes to that file.
        /// </summary>
        private string _SourceFilePath = "";
        /// <summary>
        /// Empty until the first RotateImage; after that it holds the path of the private copy that
        /// rotations overwrite and that SourceFilePath returns.
        /// </summary>
        private string _EditingFilePath = "";

        /// <summary>
        /// ImageItemのコンストラクタ
        /// </summary>
        /// <param name="filePath"></param>
        public ImageItem(string filePath)
        {
            // Only the path is stored; no image is loaded and no editor exists until DoRecognize
            // is called.
            _SourceFilePath = filePath;
        }
        #region ***** プロパティ群 *****
        /// <summary>
        /// 画像処理用のImageEditerクラス
        /// </summary>
        public ImageEditer ImageEditer
        {
            get
            {
                return _ImageEditor;
            }
            set
            {
                // Replacing the editor here neither disposes the old one nor recomputes the
                // rectangles; only DoRecognize resets them from the editor.
                _ImageEditor = value;
            }
        }

        #region ***** 画像編集系 *****
        /// <summary>
        /// 画像の明るさ値
        /// </summary>
        public int BrightnessValue
        {
            get
            {
                return _BrightnessValueForEditing;
            }
            set
            {
                _BrightnessValueForEditing = value;
            }
        }

        /// <summary>
        /// 画像のコントラスト値
        /// </summary>
        public int ContrastValue
        {
            get
            {
                return _ContrastValueForEditing;
            }
            set
            {
                _ContrastValueForEditing = value;
            }
        }
        
        /// <summary>
        /// 画像の鮮明度
        /// </summary>
        public int SharpnessValue
        {
            get
            {
                return _SharpnessValueForEditing;
            }
            set
            {
                _SharpnessValueForEditing = value;
            }
        }

        /// <summary>
        /// 色変更操作の赤の値
        /// </summary>
        public int ColorEffectRedValue
        {
            get
            {
                return _ColorEffectRedValueForEditing;
            }
            set
            {
                _ColorEffectRedValueForEditing = value;
            }
        }

        /// <summary>
        /// 色変更操作の緑の値
        /// </summary>
        public int ColorEffectGreenValue
        {
            get
            {
                return _ColorEffectGreenValueForEditing;
            }
            set
            {
                _ColorEffectGreenValueForEditing = value;
            }
        }

        /// <summary>
        /// 色変更操作の青の値
        /// </summary>
        public int ColorEffectBlueValue
        {
            get
            {
                return _ColorEffectBlueValueForEditing;
            }
            set
            {
                _ColorEffectBlueValueForEditing = value;
            }
        }
        #endregion
        /// <summary>
        /// サムネイル表示用の画像。
        /// サムネイル表示時は抽出枠のみ残す。
        /// </summary>
        public BitmapSource ThumbnailImage
        {
            get
            {
                if (_ImageEditor == null)
                {
                    return null;
                }
                // The editing effect values are combined with the committed rectangle, so effect
                // changes show at once while a crop that is still being edited appears only after
                // CommitEditing.
                return _ImageEditor.GetDisplayImage(
                    BrightnessValue,
                    ContrastValue,
                    SharpnessValue,
                    ColorEffectRedValue,
                    ColorEffectGreenValue,
                    ColorEffectBlueValue,
                    _TargetRect);
            }
        }
        /// <summary>
        /// 拡大表示用の画像。認識枠、抽出枠を表示する。
        /// </summary>
        public BitmapSource ExpandedImage
        {
            get
            {
                if (_ImageEditor == null)
                {
                    return null;
                }
                // Unlike ThumbnailImage, no rectangle is passed, so the whole image is rendered
                // with the current editing effect values.
                return _ImageEditor.GetDisplayImage(
                    BrightnessValue,
                    ContrastValue,
                    SharpnessValue,
                    ColorEffectRedValue,
                    ColorEffectGreenValue,
                    ColorEffectBlueValue);
            }
        }
        /// <summary>
        /// 画像のファイルパス。回転の影響を受けるため、外部でのファイル操作時には注意されたし。
        /// </summary>
        public string SourceFilePath
        {
            get
            {
                // Once a rotated copy exists, every reader, including DoRecognize and SaveImage,
                // works from that copy while the source file stays untouched.
                if (_EditingFilePath != "")
                {
                    return _EditingFilePath;
                }
                return _SourceFilePath;
            }
        }
        /// <summary>
        /// 画像のファイル名。変更後のファイル名ではない点に注意
        /// </summary>
        public string FileName
        {
            get
            {
                // The copy keeps the source's file name in a folder of its own, so this name is
                // the same before and after rotation.
                return Path.GetFileName(SourceFilePath);
            }
        }

        /// <summary>
        /// 選択状態を示すプロパティ。変更時には編集モードへ移行する。
        /// </summary>
        public bool Selected
        {
            get
            {
                return _Selected;
            }
            set
            {
                // Selecting resets the editing copies from the committed values, so edits left
                // uncommitted on this item are lost. Deselecting leaves the copies as they are.
                if (value == true)
                {
                    BeginEditing();
                }
                _Selected = value;
            }
        }
        private bool _Selected;

        /// <summary>
        /// 顔が認識されているかどうか
        /// </summary>
        public bool Detected
        {
            get
            {
                return _Detected;
            }
            set
            {
                _Detected = value;
            }
        }
        /// <summary>
        /// 抽出場所 上部
        /// </summary>
        public int Top
        {
            get
            {
                return _TargetRectForEditing.Top;
            }
            set
            {
                // A move keeps the current size. A position that would push the rectangle outside
                // the image is ignored without any error, and the rectangle stays where it was.
                Rectangle candidateRect = GetCandidateRect(new Point(_TargetRectForEditing.X, value));
                if (ValidateTargetRect(candidateRect))
                {
                    _TargetRectForEditing = candidateRect;
                }
            }
        }
        /// <summary>
        /// Topの最大値
        /// </summary>
        public int MaxTop
        {
            get
            {
                if (_ImageEditor == null)
                {
                    return 0;
                }
                // Largest Top that still fits. With an image 800 high and a rectangle 200 high
                // this gives 600, so Top = 650 would be refused.
                return _ImageEditor.ExpandedImageRect.Height - _TargetRectForEditing.Height;
            }
        }
        /// <summary>
        /// 抽出場所 左部
        /// </summary>
        public int Left
        {
            get
            {
                return _TargetRectForEditing.Left;
            }
            set
            {
                // Same as Top, on the X axis, bounded by MaxLeft.
                Rectangle candidateRect = GetCandidateRect(new Point(value, _TargetRectForEditing.Y));
                if (ValidateTargetRect(candidateRect))
                {
                    _TargetRectForEditing = candidateRect;
                }
            }
        }
        public int MaxLeft
        {
            get
            {
                if (_ImageEditor == null)
                {
                    return 0;
                }
                return _ImageEditor.ExpandedImageRect.Width - _TargetRectForEditing.Width;
            }
        }

        /// <summary>
        /// 抽出場所 横幅
        /// </summary>
        public int Width
        {
            get
            {
                return _TargetRectForEditing.Width;
            }
            set
            {
                // Width keeps the aspect ratio of _OriginalRect and re-centres the rectangle on
                // its old centre, so X and Y can change as well.
                Rectangle candidate = GetCandidateRect(_TargetRectForEditing, value);
                if (ValidateTargetRect(candidate))
                {
                    _TargetRectForEditing = candidate;
                }
            }
        }
        /// <summary>
        /// Widthの最大値
        /// </summary>
        public int MaxWidth
        {
            get
            {
                if (_ImageEditor == null)
                {
                    return 0;
                }
                // Measured from the current left edge. The resulting height must also fit below
                // the top edge, and ValidateTargetRect decides whether the change is applied.
                return _ImageEditor.ExpandedImageRect.Width - _TargetRectForEditing.X;
            }
        }

        /// <summary>
        /// 抽出場所 高さ
        /// </summary>
        public int Height
        {
            get
            {
                return _TargetRectForEditing.Height;
            }
            set
            {
                // Height keeps the aspect ratio like Width, deriving the width by dividing by the
                // ratio, and re-centres the same way.
                Rectangle candidate = GetCandidateRect(_TargetRectForEditing, value, true);
                if (ValidateTargetRect(candidate))
                {
                    _TargetRectForEditing = candidate;
                }
            }
        }
        /// <summary>
        /// Heightの最大値
        /// </summary>
        public int MaxHeight
        {
            get
            {
                if (_ImageEditor == null)
                {
                    return 0;
                }
                return _ImageEditor.ExpandedImageRect.Height - _TargetRectForEditing.Y;
            }
        }

        #region *** 表示用のRectangle座標値。以下の値は保持せず、元画像への反映時に１ピクセル単位に丸められます。 ***
        /// <summary>
        /// 表示用抽出場所 上部
        /// </summary>
        public int TopX
        {
            get
            {
                // The coordinate manager is reached statically and so is shared by every item. The
                // source size is set before each conversion so that it matches this item's image
                // and not the item that set it last.
                SetImageSizeToCoordinateManager();
                // Rounded to whole display units. The setter maps back through the inverse
                // conversion and truncates to whole image pixels, so a get followed by a set may
                // move the edge by a pixel.
                return (int)Math.Round(CSCommon.Draw.CoordinateManager.Coordinate.ImageRect2DisplayRect(_TargetRectForEditing.ToWindowsRect()).Y);
            }
            set
            {
                SetImageSizeToCoordinateManager();
                // Only the Y of the converted point is used; its X of 0 is ignored. The value goes
                // through Top, so it is truncated there and bounds-checked.
                System.Windows.Point before = CSCommon.Draw.CoordinateManager.Coordinate.DisplayPoint2ImagePoint(new System.Windows.Point(0, value));
                Top = (int)before.Y;
            }
        }
        /// <summary>
        /// 表示用抽出場所 左部
        /// </summary>
        public int LeftX
        {
            get
            {
                SetImageSizeToCoordinateManager();
                return (int)Math.Round(CSCommon.Draw.CoordinateManager.Coordinate.ImageRect2DisplayRect(_TargetRectForEditing.ToWindowsRect()).X);
            }
            set
            {
                SetImageSizeToCoordinateManager();
                // Mirror of TopX: only the converted X is used, and it goes through Left.
                var before = CSCommon.Draw.CoordinateManager.Coordinate.DisplayPoint2ImagePoint(new System.Windows.Point(value, 0));
                Left = (int)before.X;
            }
        }
        /// <summary>
        /// 表示用抽出場所 下部
        /// </summary>
        public int BottomX
        {
            get
            {
                SetImageSizeToCoordinateManager();
                return (int)Math.Round(CSCommon.Draw.CoordinateManager.Coordinate.ImageRect2DisplayRect(_TargetRectForEditing.ToWindowsRect()).Bottom);
            }
            set
            {
                SetImageSizeToCoordinateManager();
                var before = CSCommon.Draw.CoordinateManager.Coordinate.DisplayPoint2ImagePoint(new System.Windows.Point(0, value));
                // Dragging the bottom edge keeps the top-left corner fixed, unlike Height, which
                // re-centres. With ratio 1.5, Top 20 and a display value that maps to image Y 170,
                // the height becomes 150 and the width round(150 / 1.5) = 100.
                Rectangle candidate = _TargetRectForEditing;
                double imageRatio = (double)_OriginalRect.Height / _OriginalRect.Width;
                candidate.Height = (int)before.Y - Top;
                candidate.Width = (int)Math.Round(candidate.Height / imageRatio);
                if (ValidateTargetRect(candidate))
                {
                    _TargetRectForEditing = candidate;
                }
            }
        }
        /// <summary>
        /// 表示用抽出場所 右部
        /// </summary>
        public int RightX
        {
            get
            {
                SetImageSizeToCoordinateManager();
                return (int)Math.Round(CSCommon.Draw.CoordinateManager.Coordinate.ImageRect2DisplayRect(_TargetRectForEditing.ToWindowsRect()).Right);
            }
            set
            {
                SetImageSizeToCoordinateManager();
                var before = CSCommon.Draw.CoordinateManager.Coordinate.DisplayPoint2ImagePoint(new System.Windows.Point(value, 0));
                // Mirror of BottomX: the left edge stays, the width is the converted X minus Left,
                // and the height is round(width × ratio).
                Rectangle candidate = _TargetRectForEditing;
                double imageRatio = (double)_OriginalRect.Height / _OriginalRect.Width;
                candidate.Width = (int)before.X - Left;
                candidate.Height = (int)Math.Round(candidate.Width * imageRatio);
                if (ValidateTargetRect(candidate))
                {
                    _TargetRectForEditing = candidate;
                }
            }
        }
        /// <summary>
        /// 表示用抽出場所 横幅
        /// </summary>
        public int WidthX
        {
            get
            {
                SetImageSizeToCoordinateManager();
                return (int)Math.Round(CSCommon.Draw.CoordinateManager.Coordinate.ImageRect2DisplayRect(_TargetRectForEditing.ToWindowsRect()).Width);
            }
            set
            {
                SetImageSizeToCoordinateManager();
                // A square display size is converted and only its width is kept, so the horizontal
                // display-to-image scale decides the result. Width then applies the aspect ratio
                // and re-centres.
                System.Windows.Rect before = CSCommon.Draw.CoordinateManager.Coordinate.DisplayRect2ImageRect(new System.Windows.Rect(new System.Windows.Size(value, value)));
                Width = (int)before.Width;
            }
        }
        /// <summary>
        /// 表示用抽出場所 高さ
        /// </summary>
        public int HeightX
        {
            get
            {
                SetImageSizeToCoordinateManager();
                return (int)Math.Round(CSCommon.Draw.CoordinateManager.Coordinate.ImageRect2DisplayRect(_TargetRectForEditing.ToWindowsRect()).Height);
            }
            set
            {
                SetImageSizeToCoordinateManager();
                // Only the converted height is kept; Height then derives the width and re-centres.
                System.Windows.Rect before = CSCommon.Draw.CoordinateManager.Coordinate.DisplayRect2ImageRect(new System.Windows.Rect(new System.Windows.Size(value, value)));
                Height = (int)before.Height;
            }
        }
        /// <summary>
        /// 抽出位置変更ハンドルの左上位置
        /// </summary>
        public Point HandlePositionX
        {
            get
            {
                // The handle sits 5 display units up and to the left of the bottom-right corner,
                // so it follows both the position and the size of the rectangle.
                return new Point(RightX - 5, BottomX - 5);
            }
        }
        #endregion

        /// <summary>
        /// 現在の抽出パラメータ情報
        /// </summary>
        public TrimingParameter TrimingParameter
        {
            get
            {
                return _TargetTrimingParameter;
            }
        }

        /// <summary>
        /// 画像に対する編集を行なったかどうか
        /// </summary>
        public bool ImageEffectValueChanged
        {
            get
            {
                // Only the six effect values are compared, so a rectangle that was moved or
                // resized on its own does not count as a change.
                return _BrightnessValue != _BrightnessValueForEditing ||
                    _ContrastValue != _ContrastValueForEditing ||
                    _SharpnessValue != _SharpnessValueForEditing ||
                    _ColorEffectRedValue != _ColorEffectRedValueForEditing ||
                    _ColorEffectGreenValue != _ColorEffectGreenValueForEditing ||
                    _ColorEffectBlueValue != _ColorEffectBlueValueForEditing;
            }
        }
        /// <summary>
        /// 回転のための角度
        /// </summary>
        public int Angle
        {
            get
            {
                return _Angle;
            }
            set
            {
                // The value is added to the current angle, not stored. From 3, setting 2 gives (3
                // + 2) % 4 = 1. The C# remainder keeps the sign, so from 0, setting -1 gives -1.
                _Angle = (_Angle + value) % 4;
            }
        }
        #endregion

        #region ***** 抽出範囲/調整項目の編集に関する操作群 *****
        /// <summary>
        /// 編集用パラメータを初期化する。
        /// </summary>
        public void BeginEditing()
        {
            // Rectangle is a struct, so later edits to the editing copy do not touch the committed
            // rectangle.
            _TargetRectForEditing = _TargetRect;
            _BrightnessValueForEditing = _BrightnessValue;
            _ContrastValueForEditing = _ContrastValue;
            _SharpnessValueForEditing = _SharpnessValue;
            _ColorEffectRedValueForEditing = _ColorEffectRedValue;
            _ColorEffectGreenValueForEditing = _ColorEffectGreenValue;
            _ColorEffectBlueValueForEditing = _ColorEffectBlueValue;
        }
        /// <summary>
        /// 編集の確定を行なう。
        /// </summary>
        public void CommitEditing()
        {
            _TargetRect = _TargetRectForEditing;
            _BrightnessValue = _BrightnessValueForEditing;
            _ContrastValue = _ContrastValueForEditing;
            _SharpnessValue = _SharpnessValueForEditing;
            _ColorEffectRedValue = _ColorEffectRedValueForEditing;
            _ColorEffectGreenValue = _ColorEffectGreenValueForEditing;
            _ColorEffectBlueValue = _ColorEffectBlueValueForEditing;
            // The committed rectangle is handed to the editor as its recognized rectangle, after
            // conversion with ToCvRect.
            _ImageEditor.ForceSetRecognizedRect(_TargetRect.ToCvRect());
            // When no face was found, the existing editor re-trims. DoRecognize then replaces
            // _TargetRect, its editing copy and _OriginalRect with the editor's VirtualTrimingRect
            // and recomputes _Detected.
            if (_Detected == false)
            {
                DoRecognize(_TargetTrimingParameter, false);
            }
            // Only ThumbnailImage is announced; the other bound properties are not raised here.
            RaisePropertyChanged("ThumbnailImage");
        }
        /// <summary>
        /// 編集をキャンセルする。編集用パラメータを初期値へ戻す。
        /// </summary>
        public void RollbackEditing()
        {
            // Same as BeginEditing: the copies go back to the last committed values.
            BeginEditing();
        }

        #endregion

        #region ***** 画像処理部分。呼出しタイミングが命。 *****
        /// <summary>
        /// 画像の回転操作；
        /// 実際に編集ファイルのデータを書き換える格好になるので、この操作のみファイル削除時に注意が必要。
        /// </summary>
        /// <param name="angle"></param>
        public void RotateImage(int angle)
        {
            // The copy is made only once. Later rotations read and overwrite that copy, so turns
            // add up and the source file is never written.
            if (_EditingFilePath == "")
            {
                // The first rotation copies the source into a folder of its own under the temporary
                // folder, so two sources with the same file name get separate copies.
                _EditingFilePath = Path.Combine(App.TemporaryFolderPath, Guid.NewGuid().ToString("N"), Path.GetFileName(_SourceFilePath));
                if (!Directory.Exists(Path.GetDirectoryName(_EditingFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_EditingFilePath));
                }
                System.IO.File.Copy(_SourceFilePath, _EditingFilePath, true);
            }
            Bitmap image = null;
            try
            {
                int exifOrientation = 0;
                using (FileStream fs = new System.IO.FileStream(_EditingFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The image reads from a copy in memory, which it keeps open for its lifetime,
                    // so the file can be closed right after the orientation is read, before Save
                    // writes to the same path.
                    MemoryStream ms = new MemoryStream();
                    fs.CopyTo(ms);
                    image = (Bitmap)Bitmap.FromStream(ms);
                    exifOrientation = GetExifOrientation(image);
                }
                // The requested quarter turns are added to the turns read from the file, and the
                // sum picks the rotation: 1 turns 90°, 2 turns 180°, 3 or -1 turns 270°, and 0 or
                // 4 runs a 90° turn and then a 270° turn, which cancel out. Any other sum, such as
                // angle 3 with a read value of 3, matches no case, and the image is saved without
                // rotating.
                switch (angle + exifOrientation)
                {
                    case 0:
                    case 4:
                        image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        break;
                    case 1:
                        image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        break;
                    case 2:
                        image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        break;
                    case -1:
                    case 3:
                        image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        break;
                }
                // Written back over the copy at _EditingFilePath, the same path it was read from.
                image.Save(_EditingFilePath);
            }
            finally
            {
                image?.Dispose();
            }
            // The editor is rebuilt from the rotated copy with full detection. This recomputes the
            // rectangle and drops any crop edits; effect values stay.
            DoRecognize(_TargetTrimingParameter, true);
            RaisePropertyChanged("ThumbnailImage");
        }

        /// <summary>
        /// 顔を再認識する。
        /// </summary>
        /// <param name="withDetect">強力な認識を行なうかどうか</param>
        public void ReRecognize(bool withDetect)
        {
            // Disposing and clearing the editor makes DoRecognize build a new one even when
            // withDetect is false. The editor must already exist when this is called.
            _ImageEditor.Dispose();
            _ImageEditor = null;
            DoRecognize(_TargetTrimingParameter, withDetect);
            RaisePropertyChanged("ThumbnailImage");
        }

        /// <summary>
        /// 顔認識に基づいた、抽出領域を定める。
        /// </summary>
        /// <param name="trimParam">使用するための調整パラメータ</param>
        /// <param name="withDetect">強力な認識を行なうかどうか</param>
        public void DoRecognize(TrimingParameter trimParam, bool withDetect = true)
        {
            _TargetTrimingParameter = trimParam;
            // A new editor is built when detection is requested or none exists yet. Otherwise the
            // existing editor only re-trims with the new parameter.
            if (withDetect || _ImageEditor == null)
            {
                // SourceFilePath gives the rotated copy once one exists, so recognition always
                // sees the current orientation.
                _ImageEditor = new ImageEditer(SourceFilePath, trimParam, withDetect);
            }
            else
            {
                // 認識済みなら簡易処理
                _ImageEditor.ReTriming(SourceFilePath, trimParam);
            }
            // An item counts as detected when the editor's recognized rectangle is not empty.
            _Detected = _ImageEditor.RecognizedRect.IsEmpty == false;
            // All three rectangles are reset to the editor's result, which discards any committed
            // or pending crop and sets the aspect ratio for later resizes. Effect values are left
            // alone.
            _TargetRectForEditing = _TargetRect = _OriginalRect = _ImageEditor.VirtualTrimingRect.ToDrawingRect();
        }

        /// <summary>
        /// 抽出サイズ調整パラメータから抽出範囲を再算出する。顔認識部分は省略された。
        /// パラメータ編集から抽出範囲を抽出しなおす操作で呼ばれる処理。
        /// </summary>
        /// <param name="trimParam"></param>
        public void ReTriming(TrimingParameter trimParam)
        {
            // Without a detected face, the editor is dropped so that DoRecognize builds a fresh
            // one without detection. With a face, the existing editor just re-trims. In both cases
            // the editor must already exist.
            if (_Detected == false)
            {
                _ImageEditor.Dispose();
                _ImageEditor = null;
            }
            DoRecognize(trimParam, false);
            
            // 編集系変数の初期化も行なわれるので、パラメータ変更です。
            _BrightnessValueForEditing = _BrightnessValue = 0;
            _ContrastValueForEditing = _ContrastValue = 0;
            _SharpnessValueForEditing = _SharpnessValue = 0;
            _ColorEffectRedValueForEditing = _ColorEffectRedValue = 0;
            _ColorEffectGreenValueForEditing = _ColorEffectGreenValue = 0;
            _ColorEffectBlueValueForEditing = _ColorEffectBlueValue = 0;
            RaisePropertyChanged("ThumbnailImage");
        }

        /// <summary>
        /// 画像を保存する;処理が入った状態での画像を保存する
        /// </summary>
        /// <param name="path">格納するパス</param>
        public bool SaveImage(string path)
        {
            // Returns true once the file is written. If producing or writing the image throws, it
            // returns false and the exception is dropped.
            bool res = true;
            string srcFileName = "";
            string additional = Settings.settings.AdditionalFileNameString;
            float dpi = Settings.settings.CurrentDpi;
            // A non-empty suffix is joined with an underscore: source photo.jpg with suffix web
            // gives the base name photo_web.
            if (additional != "")
            {
                additional = $"_{additional}";
            }
            string nameForSave = $"{Path.GetFileNameWithoutExtension(SourceFilePath)}{additional}";
            // The names are checked with the extension the file is saved with, not the source's.
            string extension = Settings.settings.SavedFileFormat;
            string pathForSave = Path.Combine(path, $"{nameForSave}{extension}");
            // The base name is tried first, then _1 to _9. Each pass checks the current path and,
            // if it is taken, prepares the next one, so _10 is prepared on the last pass but never
            // checked or used.
            for (int i = 0; i < 10; i++)
            {
                if (!File.Exists(pathForSave))
                {
                    srcFileName = pathForSave;
                    break;
                }
                pathForSave = Path.Combine(path, $"{nameForSave}_{i + 1}{extension}");
            }
            // When all ten names are taken, the fallback starts from FileName, which still carries
            // the source's extension: photo.jpg, an underscore and the tick count, then the saved
            // extension.
            if (srcFileName == "")
            {
                srcFileName = Path.Combine(path, $"{FileName}_{DateTime.Now.Ticks}{extension}");
            }
            try
            {
                // The bitmap is built from committed values only, at the size the trimming
                // parameter gives for the configured DPI, and it is disposed when the block ends.
                using (Bitmap bitmap = _ImageEditor.GetSaveImage(SourceFilePath,
                    _BrightnessValue,
                    _ContrastValue,
                    _SharpnessValue,
                    _ColorEffectRedValue,
                    _ColorEffectGreenValue,
                    _ColorEffectBlueValue,
                    _TargetRect,
                    _TargetTrimingParameter.GetSaveImageSize(Settings.settings.CurrentDpi)))
                {
                    // The image is always encoded as JPEG at quality 100. If no JPEG encoder is
                    // found, GetEncoderInfo returns null, the next access throws, and the catch
                    // turns that into false.
                    EncoderParameters encoderParameters = new EncoderParameters(1);
                    EncoderParameter encoderParameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                    encoderParameters.Param[0] = encoderParameter;
                    ImageCodecInfo JpgEncoderInfo = GetEncoderInfo(ImageFormat.Jpeg);
                    // The first extension the encoder lists, lower-cased, replaces whatever
                    // extension the chosen name had, so the written file always carries the JPEG
                    // encoder's extension.
                    var savedFileFormat = JpgEncoderInfo.FilenameExtension.Split(new char[] { ';' })[0];
                    savedFileFormat = Path.GetExtension(savedFileFormat).ToLower();
                    string fileNameForSave = Path.ChangeExtension(srcFileName, savedFileFormat);
                    // The DPI goes into the file's resolution metadata only; the pixel size was
                    // already fixed by GetSaveImageSize.
                    bitmap.SetResolution(dpi, dpi);
                    bitmap.Save(fileNameForSave, JpgEncoderInfo, encoderParameters);
                }


            }
            catch (Exception)
            {
                res = false;
            }
            return res;
        }


        /// <summary>
        /// JPEG画像を圧縮して保存する際のコーデック情報を取得
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        private static ImageCodecInfo GetEncoderInfo(ImageFormat format)
        {
            // Linear search of the installed encoders by format GUID; it returns null when none
            // matches.
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo encoder in encoders)
            {
                if (encoder.FormatID == format.Guid)
                {
                    return encoder;
                }
            }
            return null;
        }
        #endregion

        #region ***** Privateメソッド *****
        /// <summary>
        /// CoordinateManagerクラスに元画像のサイズを算出する；効果の都度実施する必要がある
        /// </summary>
        private void SetImageSizeToCoordinateManager()
        {
            // Nothing is set when there is no editor or its expanded rectangle is empty, so
            // conversions then use whatever size was set before.
            if (_ImageEditor != null)
            {
                if (_ImageEditor.ExpandedImageRect != Rectangle.Empty)
                {
                    CSCommon.Draw.CoordinateManager.Coordinate.SourceImageSize = _ImageEditor.ExpandedImageRect.Size;
                }
            }
        }
        /// <summary>
        /// 抽出範囲が元画像範囲内に収まっているかの判定をする。
        /// </summary>
        /// <param name="candidateRect">候補</param>
        /// <returns>候補の値</returns>
        private bool ValidateTargetRect(Rectangle candidateRect)
        {
            // A negative position or size, or a right or bottom edge beyond the expanded image,
            // fails. An edge exactly on the image border passes, and so does a zero size. The
            // editor must exist.
            if (candidateRect.X < 0 ||
                candidateRect.Y < 0 ||
                candidateRect.Width < 0 ||
                candidateRect.Height < 0 ||
                candidateRect.X + candidateRect.Width > _ImageEditor.ExpandedImageRect.Width ||
                candidateRect.Y + candidateRect.Height > _ImageEditor.ExpandedImageRect.Height)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// MouseDragで移動させた際の抽出範囲算出。
        /// </summary>
        /// <param name="topLeft">対象の左上座標</param>
        /// <returns>結果</returns>
        private Rectangle GetCandidateRect(Point topLeft)
        {
            // Only the position changes; the size is taken from the editing rectangle.
            return new Rectangle(topLeft, _TargetRectForEditing.Size);
        }

        /// <summary>
        /// 抽出範囲のサイズを正しく算出して、結果を返す
        /// </summary>
        /// <param name="srcRect">元画像の抽出範囲</param>
        /// <param name="value">対象となる値</param>
        /// <param name="isHeight">value値が高さを示すかどうか。True:高さ　False:幅</param>
        /// <returns></returns>
        private Rectangle GetCandidateRect(Rectangle srcRect, int value, bool isHeight = false)
        {
            int width;
            int height;
            // Each resize recomputes from the same ratio, so rounding in one resize does not carry
            // into the next.
            double imageRatio = (double)_OriginalRect.Height / _OriginalRect.Width;

            if (isHeight)
            {
                height = value;
                width = (int)Math.Round((double)value / imageRatio);
            }
            else
            {
                width = value;
                height = (int)Math.Round(value * imageRatio);
            }

            // The new size is centred on the old centre. Rectangle (10, 20) sized 100×150 with
            // ratio 1.5 and width 80 gives height 120, top round(20 + 30 / 2) = 35 and left
            // round(10 + 20 / 2) = 20. Halves round to even, as Math.Round does by default.
            int top = (int)Math.Round(srcRect.Y + (srcRect.Height - height) / 2d);
            int left = (int)Math.Round(srcRect.X + (srcRect.Width - width) / 2d);
            return new Rectangle(left, top, width, height);
        }

        /// <summary>
        /// 画像の指定情報を取得する。
        /// https://stackoverflow.com/questions/580030/how-do-i-save-a-jpeg-with-the-correct-orientation-in-c
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private int GetExifOrientation(Bitmap image)
        {
            // Every property item with Id 274 is checked, and the first byte of its value is
            // mapped: 3 to 2, 6 to 1 and 8 to 3 quarter turns. Any other value, or no such item,
            // leaves 0. If several items match, the last one with a mapped value wins.
            int rotate = 0;
            foreach (PropertyItem item in image.PropertyItems)
            {
                if (item.Id == 274)
                {
                    switch (item.Value[0])
                    {
                        case 3:
                            rotate = 2;
                            break;
                        case 6:
                            rotate = 1;
                            break;
                        case 8:
                            rotate = 3;
                            break;
                    }
                }
            }
            return rotate;
        }
        #endregion

        /// <summary>
        /// デストラクタ相当。
        /// </summary>
        public void Dispose()
        {
            // Disposes the editor but leaves the field set. The temporary copy made by RotateImage
            // is not deleted here.
            if (_ImageEditor != null)
            {
                _ImageEditor.Dispose();
            }
        }
    }
}
