/*
 * Loads a photo, finds a face with an OpenCV Haar cascade, and keeps a downscaled working copy
 * cropped around a trimming rectangle, so the picker can preview and export face crops with
 * brightness, contrast, sharpness and color effects. The constructor runs detection on a reduced
 * copy of the file. SetRecognizedRect then derives the trimming rectangle from the face, and
 * GetExpandedImage cuts a padded region around it, shifting the stored rectangles into that
 * region. Previews are taken from this held region, while GetSaveImage reopens the file and maps
 * the trimming rectangle back to full resolution. RotateImage and ReTriming rebuild the held
 * region from the file, and Dispose releases it.
 */
using System;
using System.Windows.Media.Imaging;
using System.Drawing;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using CSCommon.Draw;
using FacePicker.Classes;

namespace FacePicker.Models
{
    /// <summary>
    /// Works in three coordinate spaces: the file's pixels; "internal" pixels of the copy
    /// downscaled so its longer side is at most Settings.settings.InternalImageSize; and "virtual"
    /// pixels relative to the top-left of _VirtualExpandedImage. _InternalExpandedImageRect records
    /// where the expanded image sits in internal space, so adding its origin to a virtual rectangle
    /// gives the internal one. For example, an expanded region at (-20, 10) and a virtual trimming
    /// rectangle at (50, 40) put the trimming rectangle at (30, 50) internally.
    /// </summary>
    public class ImageEditer : IDisposable, ICloneable
    {
        #region フィールド
        /// <summary>
        /// 顔部の矩形
        /// </summary>
        private Rect _RecognizedRect;

        /// <summary>
        /// 切り取り矩形
        /// </summary>
        private Rect _TrimingRect;

        /// <summary>
        /// 拡張画像Rect
        /// </summary>
        private Rect _ExpandedImageRect;
        /// <summary>
        /// 仮想的な座標における、認識した顔の矩形
        /// </summary>
        private Rect _VirtualRecognizedRect;

        /// <summary>
        /// 仮想的な座標における、切り取り矩形
        /// </summary>
        private Rect _VirtualTrimingRect;

        /// <summary>
        /// 仮想的な、加工する前の希望画像
        /// </summary>
        private Mat _VirtualExpandedImage;

        /// <summary>
        /// 縮小変換後の画像のサイズ
        /// </summary>
        private OpenCvSharp.Size _InternalImageSize;
        /// <summary>
        /// 内部的な座標における拡張画像Rect
        /// </summary>
        private Rect _InternalExpandedImageRect;

        /// <summary>
        /// 画像処理の際に使用するパラメータ
        /// </summary>
        private TrimingParameter _TrimingParameter;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="param">画像処理パラメータ</param>
        /// <param name="withDetect">顔認識を行うかどうか</param>
        public ImageEditer(string filePath
                           , TrimingParameter param
                           , bool withDetect
                           )
        {
            //画像処理パラメータ
            _TrimingParameter = param;

            //認識部分矩形を設定
            DoRecognize(filePath, withDetect);
        }

        /// <summary>
        /// コピー用コンストラクタ
        /// </summary>
        /// <param name="dest">コピー元</param>
        public ImageEditer(ImageEditer dest)
        {
            //認識部分矩形を設定
            _VirtualRecognizedRect = dest._VirtualRecognizedRect;
            // OpenCvSharp Rect and Size are structs, so these assignments give the copy its own
            // rectangles, and later edits on either instance do not move the other's.
            _VirtualTrimingRect = dest._VirtualTrimingRect;
            _InternalImageSize = dest._InternalImageSize;
            _InternalExpandedImageRect = dest._InternalExpandedImageRect;
            _TrimingParameter = dest._TrimingParameter;

            //画像の作成
            _VirtualExpandedImage = dest._VirtualExpandedImage.Clone();
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// 仮想的な座標における、切り取り矩形
        /// </summary>
        public Rect VirtualTrimingRect { get { return _VirtualTrimingRect; } }


        /// <summary>
        /// 仮想的な座標における、認識した顔の矩形
        /// </summary>
        public System.Drawing.Rectangle RecognizedRect
        {
            get
            {
                // Copies the virtual face rectangle into a System.Drawing rectangle with the same
                // numbers, so it stays relative to the expanded image, not to the file.
                return new System.Drawing.Rectangle(_VirtualRecognizedRect.X, _VirtualRecognizedRect.Y, _VirtualRecognizedRect.Width, _VirtualRecognizedRect.Height);
            }
        }

        /// <summary>
        /// 内部的な座標における、切り取り矩形
        /// </summary>
        private Rect InternalTrimingRect
        {
            get
            {
                // Shifts the virtual trimming rectangle by the expanded region's origin. Width and
                // height are the same in both spaces because the expanded image is a crop, not a
                // rescale.
                return new Rect(_InternalExpandedImageRect.Left + _VirtualTrimingRect.Left
                    , _InternalExpandedImageRect.Top + _VirtualTrimingRect.Top
                    , _VirtualTrimingRect.Width
                    , _VirtualTrimingRect.Height);
            }
        }
        /// <summary>
        /// 内部的な座標における、認識した顔の矩形
        /// </summary>
        private Rect InternalRecognizedRect
        {
            get
            {
                // Applies the same shift to the face rectangle, and ReTriming relies on this to
                // recover the face position before the expanded region is rebuilt. When no face
                // was found the expanded region starts at (0,0), so an empty virtual rectangle
                // stays empty here.
                return new Rect(_InternalExpandedImageRect.Left + _VirtualRecognizedRect.Left
                    , _InternalExpandedImageRect.Top + _VirtualRecognizedRect.Top
                    , _VirtualRecognizedRect.Width
                    , _VirtualRecognizedRect.Height);
            }
        }

        /// <summary>
        /// 画像回転
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="angle">回転量</param>
        public void RotateImage(string filePath, int angle)
        {
            // Each call starts from the file's pixels, so angle is the total rotation from the
            // file, not a turn added to an earlier call.
            using (Mat src = new Mat(filePath, ImreadModes.Color))
            {
                Bitmap bitmap = OpenCvSharp.Extensions.BitmapConverter.ToBitmap(src);
                // Angle counts quarter turns, and Rotate90FlipNone turns clockwise. So 1 and -3
                // give the same 90 degree turn, and 3 and -1 the same 270 degree turn. Any other
                // value, such as 0 or 4, leaves the bitmap unrotated.
                switch (angle)
                {
                    case -3:
                    case 1:
                        bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        break;
                    case -2:
                    case 2:
                        bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        break;
                    case -1:
                    case 3:
                        bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        break;
                }

                Mat converted = OpenCvSharp.Extensions.BitmapConverter.ToMat(bitmap);

                // Only shrinks: a rotated image whose sides are both within the limit keeps its
                // size, so _InternalImageSize matches the pixels that become the expanded image.
                if (converted.Width > Settings.settings.InternalImageSize ||
                   converted.Height > Settings.settings.InternalImageSize)
                {
                    // 縮小変換の指定
                    converted = this.GetResizeImage(converted, Settings.settings.InternalImageSize);
                }
                _InternalImageSize = converted.Size();

                // 顔認識の範囲無しで画像更新
                _VirtualExpandedImage?.Dispose();
                using (Mat rotated = OpenCvSharp.Extensions.BitmapConverter.ToMat(bitmap))
                {
                    // An empty face rectangle makes SetRecognizedRect keep the whole rotated image
                    // and centre a default trimming rectangle in it. Face detection is not run
                    // again, so any earlier face position is dropped.
                    SetRecognizedRect(new Rect(), rotated, converted);
                }
                bitmap.Dispose();
            }
            GC.Collect();
        }

        /// <summary>
        /// 認識した顔の矩形を強制設定
        /// サムネイルからの復帰時に使用
        /// </summary>
        public void ForceSetRecognizedRect(Rect rect)
        {
            _VirtualTrimingRect = rect;
            // The given rectangle becomes the trimming rectangle as it is, and the face rectangle
            // is derived from it by the trimming parameter's GetInnerRect. Both are taken as
            // virtual coordinates, and the expanded image and its internal origin are left
            // unchanged.
            _VirtualRecognizedRect = _TrimingParameter.GetInnerRect(rect.ToDrawingRect()).ToCvRect();
        }

        /// <summary>
        /// 仮想的な座標における拡張画像Rect
        /// </summary>
        public System.Drawing.Rectangle ExpandedImageRect { get { return (_VirtualExpandedImage != null) ? new System.Drawing.Rectangle(0, 0, _VirtualExpandedImage.Width, _VirtualExpandedImage.Height) : new System.Drawing.Rectangle(); } }

        /// <summary>
        /// 表示用画像を取得
        /// </summary>
        /// <param name="rect">描画範囲</param>
        /// <returns></returns>
        public BitmapSource GetDisplayImage(int brightnessValue
                                            , int contrastValue
                                            , int sharpnessValue
                                            , int redValue
                                            , int greenValue
                                            , int blueValue
                                            , System.Drawing.Rectangle rect = new System.Drawing.Rectangle())
        {
            BitmapSource bitmapSource = new System.Windows.Media.Imaging.BitmapImage();
            // Without an expanded image the method returns the fresh, empty BitmapImage created
            // above.
            if (_VirtualExpandedImage != null)
            {
                Mat dst = new Mat();
                // An empty rectangle, the default argument, previews the whole expanded image.
                // Otherwise rect is read in virtual coordinates and has to lie inside the expanded
                // image for the region Clone to succeed.
                if (rect == System.Drawing.Rectangle.Empty)
                {
                    dst = _VirtualExpandedImage.Clone();
                }
                else
                {
                    Rect specifiedRect = new Rect(rect.X, rect.Y, rect.Width, rect.Height);
                    dst = _VirtualExpandedImage.Clone(specifiedRect);
                }
                // Effects run on the cropped copy, then the result is scaled so its longer side is
                // 280 pixels, which also enlarges a smaller crop. A failure in any of these steps
                // is caught and the empty bitmap is returned, and the finally block releases the
                // last dst either way.
                try
                {
                    // 加工
                    dst = GetEffectImage(brightnessValue, contrastValue, sharpnessValue, redValue, greenValue, blueValue, dst);

                    // 縮小変換の指定
                    dst = this.GetResizeImage(dst, 280);
                    
                    //画像変換
                    bitmapSource = dst.ToBitmapSource();
                }
                catch (Exception er)
                {
                    string message = er.Message;
                }
                finally
                {
                    dst.Dispose();
                }
            }
            GC.Collect();
            return bitmapSource;
        }

        /// <summary>
        /// 保存用の画像を取得
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public Bitmap GetSaveImage(string filePath
                                    , int brightnessValue
                                    , int contrastValue
                                    , int sharpnessValue
                                    , int redValue
                                    , int greenValue
                                    , int blueValue
                                    , System.Drawing.Rectangle rect
                                    , int size)
        {
            Bitmap bitmap = null;
            Rect transRect = new Rect();

            // Reopens the file at full resolution, so the export is not limited to the pixels of
            // the downscaled working copy.
            using (Mat src = new Mat(filePath, ImreadModes.Color))
            {
                // The trimming rectangle is converted to internal coordinates and passed to
                // CoordinateManager.SrcRect2DstRect with the internal size and the file's size, to
                // get the matching region of the full image.
                Mat dst = new Mat();

                // 書き出し範囲から座標を求めてトリミング
                transRect = CoordinateManager.SrcRect2DstRect(this.InternalTrimingRect.ToWindowsRect()
                                                                     , this._InternalImageSize.ToWindowsSize()
                                                                     , src.Size().ToWindowsSize()).ToCvRect();

                // GetImage fills any part of that region lying outside the photo with white, so a
                // trimming rectangle near the edge still yields its full size.
                dst = GetImage(src, transRect);

                // 加工

                dst = GetEffectImage(brightnessValue, contrastValue, sharpnessValue, redValue, greenValue, blueValue, dst);

                // 縮小変換の指定
                dst = this.GetResizeImage(dst, size);

                // size is the longest side of the output, and zero or less keeps the crop's own
                // pixel size. The Bitmap is created inside the try block, dst is released
                // afterwards, and the caller owns the returned Bitmap.
                try
                {
                    //反映
                    bitmap = dst.ToBitmap();
                }
                finally
                {
                    dst.Dispose();
                }
            }
            GC.Collect();
            return bitmap;
        }

        /// <summary>
        /// トリミング再実施
        /// 認識した顔の矩形は同じでトリミング矩形が違う場合
        /// </summary>
        /// <returns></returns>
        public void ReTriming(string filePath, TrimingParameter param)
        {
            // The new parameter is stored before SetRecognizedRect runs, because that method reads
            // it to build the trimming and expanded rectangles.
            _TrimingParameter = param;

            // Dispose is called directly on the held image, so one has to exist at this point. The
            // field is cleared so it never holds a disposed Mat.
            _VirtualExpandedImage.Dispose();
            _VirtualExpandedImage = null;

            using (Mat image = new Mat(filePath, ImreadModes.Color))
            {
                Mat dispImg = null;
                // Repeats the constructor's downscaling, so internal coordinates refer to the same
                // pixels as before.
                if (image.Width > Settings.settings.InternalImageSize ||
                   image.Height > Settings.settings.InternalImageSize)
                {
                    // 縮小変換の指定
                    dispImg = this.GetResizeImage(image, Settings.settings.InternalImageSize);
                }
                else
                {
                    dispImg = image;
                }
                _InternalImageSize = dispImg.Size();

                // InternalRecognizedRect is evaluated as the argument before SetRecognizedRect
                // overwrites the virtual rectangles and the expanded origin. So the same face, now
                // in internal coordinates, is framed with the new parameter. With no face the
                // value is empty, and the default centred trimming rectangle is rebuilt.
                SetRecognizedRect(InternalRecognizedRect, image, dispImg);
                // Only a resized copy is disposed here. When no resize happened, dispImg is the
                // same Mat that the using block releases.
                if (dispImg != image) dispImg.Dispose();
            }
        }
        #endregion

        #region プライベートメソッド

        /// <summary>
        /// 顔の認識
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="withDetect">顔認識を行うかどうか</param>
        /// <returns>処理結果</returns>
        private bool DoRecognize(string filePath, bool withDetect = true)
        {
            using (Mat image = new Mat(filePath, ImreadModes.Color))
            {
                Mat dispImg = null;
                // Images larger than the limit on either side are scaled so the longer side equals
                // Settings.settings.InternalImageSize. For example, a 4000x3000 photo with a limit
                // of 1000 becomes 1000x750. Smaller images are used as loaded.
                if (image.Width > Settings.settings.InternalImageSize ||
                    image.Height > Settings.settings.InternalImageSize)
                {
                    // 縮小変換の指定
                    dispImg = this.GetResizeImage(image, Settings.settings.InternalImageSize);
                }
                else
                {
                    dispImg = image;
                }
                // This size defines internal coordinates, and GetSaveImage scales from it to the
                // file's size.
                _InternalImageSize = dispImg.Size();

                // グレイスケール変換
                using (Mat grayImg = this.GetGrayImage(dispImg))
                {
                    // The cascade file is loaded by a relative name, so OpenCV resolves it against
                    // the process working directory.
                    using (var cascade = new CascadeClassifier("haarcascade_frontalface_default.xml"))
                    {
                        Rect rect = new Rect();
                        try
                        {
                            // Optional square bounds from settings limit the face sizes searched,
                            // and a null bound leaves that side open.
                            OpenCvSharp.Size? minSize = null;
                            OpenCvSharp.Size? maxSize = null;
                            if (Settings.settings.CvMinSize.HasValue)
                            {
                                minSize = new OpenCvSharp.Size((int)Settings.settings.CvMinSize.Value, (int)Settings.settings.CvMinSize.Value);
                            }
                            if (Settings.settings.CvMaxSize.HasValue)
                            {
                                maxSize = new OpenCvSharp.Size((int)Settings.settings.CvMaxSize.Value, (int)Settings.settings.CvMaxSize.Value);
                            }
                            // 顔認識
                            OpenCvSharp.Rect[] faces = cascade.DetectMultiScale(grayImg, Settings.settings.CvScaleFactor, Settings.settings.CvMinNeighbors, 0, minSize, maxSize);

                            //複数あった場合は先頭を対象とする
                            if (withDetect && faces.Length != 0)
                            {
                                // Detection runs even when withDetect is false, but its result is
                                // then ignored and rect stays empty, the same as when no face is
                                // found.
                                rect = faces[0];
                            }
                        }
                        catch (Exception)
                        {
                        } //ここ入ったらエラー出てる

                        // Any exception inside the try block is swallowed, so a detection failure
                        // reaches this call with an empty rectangle, just like finding no face.
                        SetRecognizedRect(rect, image, dispImg);
                    }
                    if (dispImg != image) dispImg.Dispose();
                }
            }
            GC.Collect();
            // The method returns true whenever it returns. A failure to read the file or the
            // cascade throws instead.
            return true;
        }

        /// <summary>
        /// 認識した顔の範囲を設定
        /// </summary>
        /// <param name="internalRecognizedRect">認識した顔の範囲</param>
        /// <param name="image">イメージ</param>
        /// <param name="virtualImage">デスプレイサイズに加工したイメージ</param>
        private void SetRecognizedRect(Rect internalRecognizedRect, Mat image, Mat virtualImage)
        {
            // 顔を見つけることができたらその矩形を抽出し、設定する
            _VirtualRecognizedRect = internalRecognizedRect;

            //デフォルトのトリミング矩形の取得
            _VirtualTrimingRect = GetTrimingRect(internalRecognizedRect, virtualImage.Size());

            //認識できていない場合はコピー
            if (internalRecognizedRect == new Rect())
            {
                // The two fields above hold internal coordinates at this point. With no face, the
                // whole downscaled image becomes the expanded image with internal origin (0,0), so
                // the virtual rectangles already equal the internal ones. In the other branch,
                // GetExpandedImage crops around the trimming rectangle and shifts both fields into
                // the crop, so they have to be set before it runs.
                _VirtualExpandedImage = virtualImage.Clone();
                _InternalExpandedImageRect = new Rect(0, 0, virtualImage.Width, virtualImage.Height);
            }
            else
            {
                //加工
                _VirtualExpandedImage = GetExpandedImage(virtualImage, _VirtualTrimingRect, true);
            }
        }
        /// <summary>
        /// トリミング矩形の取得
        /// </summary>
        /// <param name="recognizedRect">認識した矩形</param>
        /// <param name="imgSize">画像のサイズ</param>
        /// <returns></returns>
        private Rect GetTrimingRect(Rect recognizedRect, OpenCvSharp.Size imgSize)
        {
            Rect rect = new Rect();

            //認識無し？であればデフォルトで作成
            if (recognizedRect == new Rect())
            {
                // With no face, the largest rectangle with the parameter's width-to-height ratio
                // is centred in the image. If the parameter is wider than the image, the full
                // width is used: a 400x300 parameter on a 600x800 image gives 600x450 at (0, 175).
                // Otherwise the full height is used: a 300x400 parameter on an 800x600 image gives
                // 450x600 at (175, 0).
                if (((double)_TrimingParameter.ImageWidth / _TrimingParameter.ImageHeight) > ((double)imgSize.Width / imgSize.Height))
                {
                    rect.Width = imgSize.Width;
                    rect.Height = (int)Math.Round(rect.Width * ((double)_TrimingParameter.ImageHeight / _TrimingParameter.ImageWidth));
                    rect.Y = (imgSize.Height - rect.Height) / 2;
                    rect.X = 0;
                }
                else
                {
                    rect.Height = imgSize.Height;
                    rect.Width = (int)Math.Round(rect.Height * ((double)_TrimingParameter.ImageWidth / _TrimingParameter.ImageHeight));
                    rect.X = (imgSize.Width - rect.Width) / 2;
                    rect.Y = 0;
                }
            }
            else
            {
                // With a face, the trimming rectangle comes from the parameter's GetOuterRect
                // around the face rectangle. Nothing here clamps it to the image; GetImage later
                // pads any outside area with white.
                rect = _TrimingParameter.GetOuterRect(recognizedRect.ToDrawingRect()).ToCvRect();
            }
            return rect;
        }
        /// <summary>
        /// リサイズ
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private Mat GetResizeImage(Mat src, int inSize)
        {
            Mat dst = new Mat();
            OpenCvSharp.Size outSize = new OpenCvSharp.Size();

            // An inSize of zero or less keeps the current size, still producing a new Mat through
            // Resize.
            if (inSize <= 0)
            {
                outSize = new OpenCvSharp.Size(src.Width, src.Height);
            }
            else
            {
                // The longer side becomes inSize and the other side is scaled to match, truncated
                // toward zero. A portrait 3000x4000 image with inSize 1000 becomes 750x1000, and a
                // square image takes the second branch. Smaller images are enlarged, so callers
                // that only want shrinking check the size first.
                if (src.Height > src.Width)
                {
                    outSize = new OpenCvSharp.Size((int)((double)inSize * src.Width / src.Height), inSize);
                }
                else
                {
                    outSize = new OpenCvSharp.Size(inSize, (int)((double)inSize * src.Height / src.Width));
                }
            }
            // Uses cubic interpolation. The result is a new Mat owned by the caller, and src is
            // left as it was.
            Cv2.Resize(src, dst, outSize, 0, 0, InterpolationFlags.Cubic);
            return dst;
        }

        /// <summary>
        /// 与えられた四角形を切り取り範囲のトリミング比率に拡張し、返します
        /// もとの矩形の中心点からの増加率で、拡張方向を決めます
        /// </summary>
        /// <param name="rect">もとの矩形</param>
        /// <param name="ratio">拡張比率</param>
        /// <returns></returns>
        private Rect GetConvertedRectangle(Rect rect, double ratio)
        {
            // Scales the rectangle by ratio about its own centre. For (100,100,200,300) with ratio
            // 1.5, the size becomes 300x450 and the origin moves back by half the growth to
            // (50,25), keeping the centre at (200,250). A ratio below 1 shrinks it toward the
            // centre the same way.
            int newHeight = (int)Math.Round(rect.Height * ratio);
            int newWidth = (int)Math.Round(rect.Width * ratio);

            int newTop = rect.Top + (int)Math.Round(rect.Height / 2.0 * (1.0 - ratio));
            int newLeft = rect.Left + (int)Math.Round(rect.Width / 2.0 * (1.0 - ratio));

            return new Rect(newLeft, newTop, newWidth, newHeight);
        }
        /// <summary>
        /// 拡張された画像を返します
        /// </summary>
        /// <param name="img"></param>
        /// <param name="trimingRect">切抜き範囲</param>
        /// <returns></returns>
        private Mat GetExpandedImage(Mat img, Rect trimingRect, bool withAdjustRect = true)
        {
            // The crop is the trimming rectangle scaled about its centre by the parameter's
            // GetExpandedRectRatio, in internal coordinates.
            Rect extRect = GetConvertedRectangle(trimingRect, _TrimingParameter.GetExpandedRectRatio()); //拡張範囲

            Mat tmp = this.GetImage(img, extRect);

            // Subtracting the crop origin makes both rectangles relative to the returned image.
            // extRect keeps internal coordinates, so InternalTrimingRect and
            // InternalRecognizedRect can undo the shift. When called with false, the fields keep
            // their previous coordinates, but _InternalExpandedImageRect is still replaced.
            if (withAdjustRect)
            {
                //矩形の再設定
                _VirtualRecognizedRect.X -= extRect.X;
                _VirtualRecognizedRect.Y -= extRect.Y;
                _VirtualTrimingRect.X -= extRect.X;
                _VirtualTrimingRect.Y -= extRect.Y;
            }

            _InternalExpandedImageRect = extRect;
            return tmp;
        }
        /// <summary>
        /// 切り取り画像を取得
        /// 画像からはみ出る部分は白くする
        /// </summary>
        /// <param name="img"></param>
        /// <param name="extRect"></param>
        /// <returns></returns>
        private Mat GetImage(Mat img, Rect extRect)
        {
            Mat tmp = new Mat();

            // Any part of extRect outside the image triggers padding: a white canvas of extRect's
            // size receives the part that overlaps the image. For a 500x400 image and extRect
            // (-50,-20,200,100), the overlap is (0,0,150,80), and it is copied to offset (50,20)
            // in the 200x100 canvas.
            if (extRect.X < 0
                || extRect.Y < 0
                || extRect.Top + extRect.Height > img.Height
                || extRect.Left + extRect.Width > img.Width)
            {
                tmp = new Mat(extRect.Size, img.Type(), Scalar.White);

                Rect outRect = new Rect(extRect.TopLeft, extRect.Size);
                outRect.X = (extRect.X < 0) ? 0 : extRect.X;
                outRect.Y = (extRect.Y < 0) ? 0 : extRect.Y;
                if (extRect.X < 0)
                {
                    outRect.X = 0;
                    outRect.Width = extRect.Width + extRect.X;
                }
                if (extRect.Y < 0)
                {
                    outRect.Y = 0;
                    outRect.Height = extRect.Height + extRect.Y;
                }

                // Overhang on the right or bottom only narrows the copied area, which leaves the
                // far side of the canvas white.
                if (outRect.X + outRect.Width > img.Width)
                {
                    outRect.Width = img.Width - outRect.X;
                }
                if (outRect.Y + outRect.Height > img.Height)
                {
                    outRect.Height = img.Height - outRect.Y;
                }
                Mat clipedMat = new Mat(img, outRect).Clone();
                // The affine matrix is a pure translation by the overhang on the left or top, and
                // it is zero on an axis where extRect starts inside the image.
                Mat affineMat = Mat.FromPixelData(2, 3, MatType.CV_64FC1, new double[] { 1, 0, (extRect.X > 0) ? 0 : -extRect.X
                                                                                    , 0, 1, (extRect.Y > 0) ? 0 : -extRect.Y });

                // The Transparent border mode leaves canvas pixels that the shifted copy does not
                // cover untouched, so they stay white.
                Cv2.WarpAffine(clipedMat, tmp, affineMat, tmp.Size(), InterpolationFlags.Linear, BorderTypes.Transparent);
            }
            else
            {
                // When the region lies fully inside the image, it is cloned so the result does not
                // share pixels with img.
                tmp = new Mat(img, extRect).Clone();
            }

            return tmp;
        }
        /// <summary>
        /// グレイスケール変換
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private Mat GetGrayImage(Mat src)
        {
            //グレイスケール変換
            try
            {
                // On success src is replaced by a new single-channel Mat. If the conversion
                // throws, the input Mat itself is returned.
                src = src.CvtColor(ColorConversionCodes.BGR2GRAY);
            }
            catch
            {
            }
            return src;
        }

        /// <summary>
        /// 二値化
        /// </summary>
        /// <param name="src"></param>
        /// <param name="threshold"></param>
        /// <param name="reverse"></param>
        /// <returns></returns>
        private Mat GetBinarizeImage(Mat src, int threshold, bool reverse)
        {
            try
            {
                // 閾値で二値化
                src.Threshold(threshold, 255, ThresholdTypes.Binary);
            }
            catch
            {
            }
            return src;
        }

        /// <summary>
        /// 明るさ補正
        /// </summary>
        /// <param name="src">入力画像</param>
        /// <param name="param">置換パラメータ</param>
        /// <returns></returns>
        private Mat GetBrightnessImage(Mat src, double param)
        {
            // Builds a 256-entry lookup table that adds param to every level and clamps to 0..255.
            // With param 30, level 100 maps to 130 and level 240 to 255. LUT applies the same
            // table to every channel.
            byte[] dict = new byte[256];

            for (int i = 0; i < 256; i++)
            {
                double newValue = i + param; //パラメータ加算    
                dict[i] = this.AjustScale(newValue);
            }

            return src.LUT(dict);
        }
        /// <summary>
        /// コントラスト補正
        /// </summary>
        /// <param name="src">入力画像</param>
        /// <param name="param">補正値</param>
        /// <returns></returns>
        private Mat GetContrastAdjustmentImage(Mat src, double param)
        {
            byte[] dict = new byte[256];

            // The factor is squared, so param 20 gives 1.44, and values between -100 and 0 reduce
            // contrast, reaching 0 at -100. Levels are stretched around mid-gray: with factor 1.44
            // level 200 maps to about 232, and with factor 0 every level maps to 128.
            double contrast = (100.0 + param) / 100.0;
            contrast *= contrast;

            for (int i = 0; i < 256; i++)
            {
                // 0を中心としてコントラストを拡大する
                double newValue = ((i / 255.0 - 0.5) * contrast + 0.5) * 255.0;
                dict[i] = this.AjustScale(newValue);
            }
            return src.LUT(dict);

        }
        /// <summary>
        /// アンシャープマスキング（先鋭化）
        /// </summary>
        /// <param name="src">入力画像</param>
        /// <param name="param">補正値</param>
        /// <returns></returns>
        private Mat GetUnsharpMaskingImage(Mat src, int param)
        {
            // Strength is clamped to 0..5. The kernel's weights add up to 1 (centre 1+8u/9, eight
            // neighbours -u/9), so flat areas keep their level while differences to neighbours are
            // amplified. At 3 the centre weight is about 3.67 and each neighbour about -0.33.
            float unsharp = ((param < 0) ? 0 : ((param > 5) ? 5 : param));

            // フィルタ
            float[] filtData = {-unsharp/9f, -unsharp/9f, -unsharp/9f,
                                -unsharp/9f,  1f + 8f * unsharp / 9f, -unsharp/9f,
                                -unsharp/9f, -unsharp/9f, -unsharp/9f};
            Mat kernel = Mat.FromPixelData(3, 3, MatType.CV_32FC1, filtData);
            // Reflect101 mirrors pixels at the border. The output keeps the input type, so
            // filtered values are saturated into its range.
            return src.Filter2D(src.Type(), kernel, null, 0, BorderTypes.Reflect101);            
        }
        /// <summary>
        /// 平滑化
        /// </summary>
        /// <param name="src">入力画像</param>
        /// <param name="param">パラメータ</param>
        /// <returns></returns>
        private Mat GetGaussianFilterImage(Mat src, int param)
        {
            // Only the magnitude is used, since GetEffectImage calls this for negative sharpness.
            // The strength is clamped to 5 and turned into an odd kernel side of 2n+1, so -3 gives
            // a 7x7 blur with sigma 1.
            int smooth = Math.Abs(param); // 符号は判定時に使用した
            smooth = ((smooth < 0) ? 0 : ((smooth > 5) ? 5 : smooth));

            // 平滑化
            smooth = Math.Abs(smooth) * 2 + 1;
            return src.GaussianBlur(new OpenCvSharp.Size(smooth, smooth), 1, 0, BorderTypes.Reflect101);
        }        
        /// <summary>
        /// 色を付ける
        /// </summary>
        /// <param name="src">入力画像</param>
        /// <param name="R">赤パラメータ</param>
        /// <param name="G">緑パラメータ</param>
        /// <param name="B">青パラメータ</param>
        /// <returns></returns>
        private Mat GetColorEffectedImage(Mat src, int R, int G, int B)
        {
            //最大値の取得
            int maxColor = Max(R,G,B);

            //最大値から何増加しているか
            int diffR = 255 - (maxColor - R);
            // Each channel is scaled by (255 - (max - value)) / 255, relative to the largest of
            // the three values. With R=255, G=200, B=100, red is unchanged, while green is scaled
            // by 200/255 and blue by 100/255. Equal values such as 100,100,100 leave the image
            // unchanged. A value more than 255 below the largest gives a negative factor, which
            // AjustScale clamps to 0.
            int diffG = 255 - (maxColor - G);
            int diffB = 255 - (maxColor - B);

            Mat dst = new Mat();
            // Planes follow OpenCV's BGR order from the color loads in this class, so plane 0 is
            // blue and plane 2 is red.
            Mat[] planes = src.Split();

            byte[] dictR = new byte[256];
            byte[] dictG = new byte[256];
            byte[] dictB = new byte[256];

            for (int i = 0; i < 256; i++)
            {
                //変換テーブル
                dictB[i] = this.AjustScale(i * (1.0 * diffB / 255));
                dictG[i] = this.AjustScale(i * (1.0 * diffG / 255));
                dictR[i] = this.AjustScale(i * (1.0 * diffR / 255));
            }

            // 変換テーブルを適用
            planes[0] = planes[0].LUT(dictB);
            planes[1] = planes[1].LUT(dictG);
            planes[2] = planes[2].LUT(dictR);

            // Merge reassembles the three adjusted planes, in the same order, into the new Mat.
            Cv2.Merge(planes, dst);
            return dst;
        }

        public T Max<T>(params T[] nums) where T : IComparable
        {
            // An empty argument list returns default(T). Otherwise each later element replaces the
            // result unless the result compares greater, so on ties the later element wins.
            if (nums.Length == 0) return default(T);

            T result = nums[0];

            for (int i = 1; i < nums.Length; i++)
            {
                result = (result.CompareTo(nums[i]) > 0) ? result : nums[i];
            }
            return result;
        }

        private Mat GetEffectImage(int brightnessValue
                                , int contrastValue
                                , int sharpnessValue
                                , int redValue
                                , int greenValue
                                , int blueValue
                                , Mat dst)
        {
            // 明るさ補正
            if (brightnessValue != 0)
            {
                // Effects run in a fixed order: brightness, then contrast, then sharpening or
                // blur, then color. A value of zero for the first three, and 255 for all three
                // color values, means no change, and that step is skipped.
                dst = this.GetBrightnessImage(dst, brightnessValue);
            }
            // コントラスト調整
            if (contrastValue != 0)
            {
                dst = this.GetContrastAdjustmentImage(dst, contrastValue);
            }
            // シャープネス
            if (sharpnessValue > 0)
            {
                dst = this.GetUnsharpMaskingImage(dst, sharpnessValue);
            }
            else if (sharpnessValue < 0)
            {
                // 平滑化
                dst = this.GetGaussianFilterImage(dst, sharpnessValue);
            }
            // 色
            if (redValue != 255 || greenValue != 255 || blueValue != 255)
            {
                // 色を付ける
                dst = this.GetColorEffectedImage(dst, redValue, greenValue, blueValue);
            }
            return dst;
        }

        /// <summary>
        /// 値の調整
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private byte AjustScale(double src)
        {
            // Clamps to 0..255 before rounding, so the cast to byte never wraps: 255.4 becomes 255
            // and -3 becomes 0.
            double dst = src;
            if (src < 0) dst = 0;
            if (src > 255) dst = 255;

            return (byte)Math.Round(dst);
        }
        #endregion

        #region IDisposable メンバ

        public void Dispose()
        {
            // Releases the held expanded image, the one Mat an instance keeps between calls.
            if (_VirtualExpandedImage != null)
                _VirtualExpandedImage.Dispose();
        }

        #endregion
        #region ICloneable メンバ
        public object Clone()
        {
            // Goes through the copy constructor, so the clone gets its own cloned pixel buffer and
            // can be disposed separately.
            return new ImageEditer(this);
        }
        #endregion
    }
}
