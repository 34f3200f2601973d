/*
 * Converts points and rectangles between the coordinate space of a source image and the display
 * space of a panel, with the image scaled uniformly to fit and centred in the panel. A single
 * shared instance holds the image size and the target panel, both set through write-only
 * properties. Each instance conversion rebuilds the fit matrix from that state at call time, so a
 * panel resized since the last call is picked up. The static overloads take sizes or a panel
 * directly and do not touch the shared state. Display-to-image conversions invert the same matrix
 * that image-to-display conversions apply.
 */
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Controls;

namespace CSCommon.Draw
{
    class CoordinateManager
    {
        /// <summary>
        /// The private constructor leaves the Coordinate property as the only way to get an
        /// instance.
        /// </summary>
        private CoordinateManager()
        {

        }

        /// <summary>
        /// Created on the first read of Coordinate and never replaced after that.
        /// </summary>
        private static CoordinateManager _Instance;
        /// <summary>
        /// Image size stays 0 until SourceImageSize is set; the fit matrix then treats the image as
        /// the panel's own size, which gives a scale of 1 and no shift.
        /// </summary>
        private float _ImageWidth;
        private float _ImageHeight;
        /// <summary>
        /// While this is null, every instance conversion uses an identity matrix.
        /// </summary>
        private Panel _TargetControl;

        /// <summary>
        /// 座標管理クラスのインスタンスを取得
        /// </summary>
        public static CoordinateManager Coordinate
        {
            get
            {
                // The instance is created lazily, so the first caller to read Coordinate creates
                // it.
                if (_Instance == null)
                {
                    _Instance = new CoordinateManager();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// 表示先コントロールを設定
        /// </summary>
        public Panel DisplayTarget
        {
            set
            {
                _TargetControl = value;
            }
        }

        /// <summary>
        /// 原画のサイズを設定
        /// </summary>
        public Size SourceImageSize
        {
            set
            {
                _ImageWidth = value.Width;
                _ImageHeight = value.Height;
            }
        }

        /// <summary>
        /// 指定サイズ内で中央処理するためのマトリクスを取得
        /// </summary>
        /// <param name="imageWidth">座標系元サイズ（横）</param>
        /// <param name="imageHeight">座標系元サイズ（縦）</param>
        /// <param name="dstWidth">座標系先サイズ（横）</param>
        /// <param name="dstHeight">座標系先サイズ（縦）</param>
        /// <returns>ローカル領域に適用すべきマトリクス</returns>
        private static Matrix GetLocalMatrixFromImage(float imageWidth, float imageHeight, float dstWidth, float dstHeight)
        {
            float factor = 0;
            // A non-positive image size falls back to the destination size on that axis, so the
            // image is not divided by zero.
            if (imageHeight <= 0)
            {
                imageHeight = dstHeight;
            }
            if (imageWidth <= 0)
            {
                imageWidth = dstWidth;
            }

            // The axis that is relatively tighter sets the scale, so the whole image fits inside.
            // Example: image 400x200 in 180x180 gives 1 > 0.5, so the factor is 180/400 = 0.45 and
            // the image fills y 45 to 135.
            if (dstHeight / dstWidth > imageHeight / imageWidth)
            {
                factor = dstWidth / imageWidth;
            }
            else
            {
                factor = dstHeight / imageHeight;
            }

            Matrix matrix = new Matrix();
            // The order matters: first the image centre is moved to the origin, then the image is
            // scaled about it, then it is moved to the destination centre. With the example above,
            // image (0,0) becomes (-200,-100), then (-90,-45), then (0,45).
            matrix.Translate(-imageWidth / 2, -imageHeight / 2, MatrixOrder.Append);
            matrix.Scale(factor, factor, MatrixOrder.Append);
            matrix.Translate(dstWidth / 2, dstHeight / 2, MatrixOrder.Append);
            return matrix;
        }

        /// <summary>
        /// ローカル領域に適用すべきマトリクスを取得
        /// </summary>
        /// <param name="imageWidth">座標系元サイズ（横）</param>
        /// <param name="imageHeight">座標系元サイズ（縦）</param>
        /// <param name="dispTarget">表示先コントロール</param>
        /// <returns>ローカル領域に適用すべきマトリクス</returns>
        private static Matrix GetLocalMatrixFromImage(float imageWidth, float imageHeight, Panel dispTarget)
        {
            // With no panel, an identity matrix is used, so points keep their values.
            if (dispTarget == null)
            {
                return new Matrix();
            }

            // ActualHeight and ActualWidth are 0 before the panel has been laid out, so the
            // explicitly set Height and Width are used instead.
            float dstHeight = (float)(dispTarget.ActualHeight == 0 ? dispTarget.Height : dispTarget.ActualHeight);
            float dstWidth = (float)(dispTarget.ActualWidth == 0 ? dispTarget.Width : dispTarget.ActualWidth);

            return GetLocalMatrixFromImage(imageWidth, imageHeight, dstWidth, dstHeight);
        }

        /// <summary>
        /// 入力点をマトリクスを使用して出力点に変換する
        /// </summary>
        /// <param name="inPoint">入力点</param>
        /// <param name="inMatrix">マトリクス</param>
        /// <returns>出力点</returns>
        private static System.Windows.Point TransformPoint(System.Windows.Point inPoint, Matrix inMatrix)
        {
            // The point passes through System.Drawing.Point, whose coordinates are integers, so
            // fractional positions are lost at this step.
            System.Drawing.Point[] srcPoint = new System.Drawing.Point[1];
            srcPoint[0] = inPoint.ToDrawingPoing();
            inMatrix.TransformPoints(srcPoint);

            return srcPoint[0].ToWindowsPoint();
        }

        /// <summary>
        /// 表示座標系の点を画像座標系に変換する
        /// </summary>
        /// <param name="displayPoint">表示座標系の点</param>
        /// <returns>画像座標系の点</returns>
        public System.Windows.Point DisplayPoint2ImagePoint(System.Windows.Point displayPoint)
        {
            Matrix matrix = GetLocalMatrixFromImage(_ImageWidth, _ImageHeight, _TargetControl);
            // Display to image is the inverse of the image-to-display fit matrix.
            matrix.Invert();

            return TransformPoint(displayPoint, matrix);
        }

        /// <summary>
        /// 画像座標系の点を表示座標系に変換する
        /// </summary>
        /// <param name="imagePoint">画像座標系の点</param>
        /// <returns>表示座標系の点</returns>
        public System.Windows.Point ImagePoint2DisplayPoint(System.Windows.Point imagePoint)
        {
            Matrix matrix = GetLocalMatrixFromImage(_ImageWidth, _ImageHeight, _TargetControl);

            return TransformPoint(imagePoint, matrix);
        }

        /// <summary>
        /// 表示座標系矩形を画像座標系矩形に変換する
        /// </summary>
        /// <param name="displayRect">表示座標系の矩形</param>
        /// <returns>画像座標系の矩形</returns>
        public System.Windows.Rect DisplayRect2ImageRect(System.Windows.Rect displayRect)
        {
            Matrix matrix = GetLocalMatrixFromImage(_ImageWidth, _ImageHeight, _TargetControl);
            matrix.Invert();

            // Two corners are enough because the matrix only scales and translates, and the Rect
            // constructor orders the two points itself.
            System.Windows.Point ltPt = TransformPoint(displayRect.TopLeft, matrix);
            System.Windows.Point rbPt = TransformPoint(displayRect.BottomRight, matrix);

            return new System.Windows.Rect(ltPt, rbPt);
        }

        /// <summary>
        /// 画像座標系矩形を表示座標系矩形に変換する
        /// </summary>
        /// <param name="imageRect">画像座標系の矩形</param>
        /// <returns>表示座標系の矩形</returns>
        public System.Windows.Rect ImageRect2DisplayRect(System.Windows.Rect imageRect)
        {
            Matrix matrix = GetLocalMatrixFromImage(_ImageWidth, _ImageHeight, _TargetControl);

            System.Windows.Point ltPt = TransformPoint(imageRect.TopLeft, matrix);
            System.Windows.Point rbPt = TransformPoint(imageRect.BottomRight, matrix);

            return new System.Windows.Rect(ltPt, rbPt);
        }

        /// <summary>
        /// 画像座標系の点を表示座標系に変換する
        /// </summary>
        /// <param name="imageHeight">画像の高さ</param>
        /// <param name="imageWidth">画像の幅</param>
        /// <param name="dispTarget">対象表示コントロール</param>
        /// <param name="imagePoint">画像座標系の点</param>
        /// <returns>表示座標系の点</returns>
        public static System.Windows.Point ImagePoint2DisplayPoint(int imageHeight, int imageWidth, Panel dispTarget, System.Windows.Point imagePoint)
        {
            // The parameters take height before width, but the private helper takes width before
            // height, so the arguments are swapped here.
            Matrix matrix = GetLocalMatrixFromImage(imageWidth, imageHeight, dispTarget);

            return TransformPoint(imagePoint, matrix);
        }

        /// <summary>
        /// 指定のサイズに映る矩形のサイズを変換する
        /// </summary>
        /// <param name="srcRect">変換対象の矩形</param>
        /// <param name="srcContainerSize">変換元サイズ</param>
        /// <param name="dstContainerSize">変換先サイズ</param>
        /// <returns></returns>
        public static System.Windows.Rect SrcRect2DstRect(System.Windows.Rect srcRect,System.Windows.Size srcContainerSize,System.Windows.Size dstContainerSize)
        {
            System.Windows.Point ltPt;
            System.Windows.Point rbPt;

            // The source container plays the role of the image, so the rectangle is scaled and
            // centred the same way the image would be in the destination.
            Matrix matrix = GetLocalMatrixFromImage((float)srcContainerSize.Width, (float)srcContainerSize.Height, (float)dstContainerSize.Width, (float)dstContainerSize.Height);
            ltPt = TransformPoint(srcRect.TopLeft, matrix);
            rbPt = TransformPoint(srcRect.BottomRight, matrix);

            return new System.Windows.Rect(ltPt, rbPt);
        }
    }
}
