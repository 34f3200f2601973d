/*
 * Holds the source image size, Ratio and Position that describe a square crop, and derives bounds
 * and rectangles from them. GetInnerRect places the crop square inside an outer rectangle.
 * GetOuterRect is its inverse, growing a crop square back to the image's aspect ratio. Max and Min
 * properties are recomputed from the current fields on each read. XmlIgnore keeps the derived
 * sizes out of XML serialization.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace FacePicker.Models
{
	/// <summary>
	/// クロッピング情報
	/// </summary>
	public class TrimingParameter
	{
		//表でのパラメターです。
		//_ImageWidthと_ImageHeightは、切り取る画像と切り取り部のサイズです。描画された矩形のサイズじゃない。
		//_Positionは、-0.5 ~ 0.5 の値です。切り取る画像内の、描画される矩形の位置のパラメターです。

		private double _ImageWidth;												//切り出す画像の幅（実寸画像幅）
		private double _ImageHeight;                                            //切り出す画像の高さ（実寸画像高さ）
		private double _Ratio;                                                  //切り出す比率
		private double _Position;												//切り出す位置(中央が0、上が0.5 下が-0.5 の相対位置)

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TrimingParameter()
		{


		}

		public string Description { get; set; }                                 //クロッピングエリアの説明書き

#region パプリック パラメタ

		/// <summary>
		/// 切り抜く領域を含む画像横幅を取得
		/// </summary>
		public double ImageWidth
		{
			get { return _ImageWidth; }
			set { _ImageWidth = value; }
		}

		/// <summary>
		/// 切り抜く領域を含む画像高さを取得
		/// </summary>
		public double ImageHeight
		{
			get { return _ImageHeight; }
			set { _ImageHeight = value; }
		}

		/// <summary>
		/// 取得取得する領域の比率（0以上）を設定する
		/// </summary>
		public double Ratio     // Ratioは、切り出す領域が、報内接円領域に対して描画エリアの比率を表します。
		{
			get { return _Ratio; }
			set { _Ratio = value; }
		}
		/// <summary>
		/// 設定されるRatioの最大値取得を取得する
		/// </summary>
		public double MaxRatio
		{
			get
			{
				double minSize = _ImageWidth > _ImageHeight ? _ImageHeight : _ImageWidth;
				double mergin = (0.5 - _Position) * _ImageHeight;
				// The square's centre lies mergin below the top, so the nearer of the top and bottom
				// edges limits it. Example: 30x40, Position 0.25: minSize 30, mergin 10, result
				// 2*10/30 = 0.67.
				return 2 * Math.Min(mergin, _ImageHeight - mergin) / minSize;
			}
		}

		/// <summary>
		/// 取得する領域の画像中の位置を取得設定する。漫然での値は(0.5 ~ -0.5)
		/// </summary>
		public double Position
		{
			get { return _Position; }
			set { _Position = value; }
		}

		/// <summary>
		/// 設定されるPositionの最大値を取得する
		/// </summary>
		public double MaxPosition
		{
			get
			{
				// Gives the Position at which the square's top edge meets the image top. For 30x40
				// with Ratio 0.5, size is 15 and the result is 0.5 - 15/80 = 0.3125, which
				// MinPosition mirrors as -0.3125.
				double size = (_ImageWidth > _ImageHeight ? _ImageHeight : _ImageWidth) * _Ratio;
				return 0.5 - size / (_ImageHeight * 2);

			}
		}

		/// <summary>
		/// 設定されるPositionの最小値を取得する
		/// </summary>
		public double MinPosition
		{
			get
			{
				double size = (_ImageWidth > _ImageHeight ? _ImageHeight : _ImageWidth) * _Ratio;
				return -0.5 + size / (2 * _ImageHeight);
			}
		}
#endregion

#region アルゴリズム用パラメター
		
		/// <summary>
		/// 画像の短辺（内接サイズ）を取得する
		/// </summary>
		[XmlIgnore]
		public double InscribedSize
		{
			get
			{
				return ImageWidth > ImageHeight ? ImageHeight : ImageWidth;
			}
		}

		/// <summary>
		/// 画像の長辺（外接サイズ）を取得する
		/// </summary>
		[XmlIgnore]
		public double CircumscribedSize
		{
			get
			{
				return ImageWidth > ImageHeight ? ImageWidth : ImageHeight;
			}
		}
		/// <summary>
		/// 生成画像サイズを取得する
		/// </summary>
		public int GetSaveImageSize(int dpi)
		{
			// Treats the long side as millimetres and converts it to pixels at dpi. A 50 long side
			// at 300 dpi gives 50 / 25.4 * 300 = 590.55, which rounds to 591.
			return (int)System.Math.Round(CircumscribedSize  / 25.4 * dpi);
		}

		/// <summary>
		/// 外接Rectを元にして、内接円を含む切り出す矩に値を取得する
		/// </summary>
		/// <param name="outerRect">外接円を含む矩形(外接領域)</param>
		/// <returns>切り出す領域の矩方形</returns>
		public Rectangle GetInnerRect(Rectangle outerRect)
		{
			// Rounding to one decimal and then casting truncates, so 14.97 becomes 15 while 14.94
			// becomes 14. For an outer rect of 300x400 at the origin, with Ratio 0.5 and Position
			// 0.25, the side is 150, the offset is 100, and the result is (75, 25, 150, 150).
			int minInnersize = (int)Math.Round((outerRect.Width > outerRect.Height ? outerRect.Height : outerRect.Width) * Ratio, 1);
			int offset = (int)Math.Round((0.5 - Position) * outerRect.Height, 1);
			int innerTop = (int)Math.Round(outerRect.Top + offset - minInnersize / 2.0, 1);
			return
				new Rectangle(
					(int)Math.Round(outerRect.Left + (outerRect.Width - minInnersize) / 2.0, 1),
					innerTop,
					minInnersize,
					minInnersize);
		}

		/// <summary>
		///切り出す矩形を元に外接Rectを求める
		/// </summary>
		/// <param name="innerRect">切り出す矩方形</param>
		public Rectangle GetOuterRect(Rectangle innerRect)
		{

			// Dividing by Ratio undoes the scaling to a square. Then the side that must grow to
			// match the image aspect ratio is stretched. For an inner rect of (75, 25, 150, 150)
			// with a 30x40 image and Ratio 0.5, the square is 300, the height becomes 400, and the
			// result is (0, 0, 300, 400), reversing the GetInnerRect example.
			double width = innerRect.Width / Ratio;
			double height = innerRect.Height / Ratio;
			if (ImageHeight / ImageWidth > (double)innerRect.Height / innerRect.Width)
			{		// 縦余白領域がある場合。余白をコンテンツの比率と等価高さで設定
				height = width * ImageHeight / ImageWidth;
			}
			else
			{
				width = height * ImageWidth / ImageHeight;
			}
			int offset = (int)System.Math.Round((0.5 - Position) * height, 1);
			int innerTop = (int)System.Math.Round(innerRect.Top - (offset - innerRect.Height / 2.0), 1);
			return
				new Rectangle(
					 (int)System.Math.Round(innerRect.Left - (width - innerRect.Width) / 2.0, 1),
					innerTop,
					(int)Math.Round(width, 1),
					(int)Math.Round(height, 1));
		}



#endregion

		/// <summary>
		/// 顔検出範囲の拡大率を設定から取得する
		/// </summary>
		public double GetExpandedRectRatio()
		{
			// The value comes from the shared settings object, not from this instance.
			return Settings.settings.ExpandedRectRatio;
		}

		private bool ValidateTrimingParameter(int inWidth = 0, int inHeight = 0, double inRatio = 0, double inPosition = 0)
		{
			//画面幅外にクロッピングエリアが出ないように確認する
			double width = inWidth == 0 ? _ImageWidth : inWidth;
			double height = inHeight == 0 ? _ImageHeight : inHeight;
			double ratio = inRatio == 0 ? _Ratio : inRatio;
			double position = inPosition == 0 ? _Position : inPosition;
			if (width == 0 || height == 0 || ratio == 0 || position == 0)
				return true;
			
			// Places the same square that GetInnerRect would, on an image at the origin.
			// Math.Round rounds midpoints to even. For 30x40 with ratio 0.5 and position 0.25,
			// size is 15, top is 10 - 7.5 = 2.5, which rounds to 2, and left is 7.5, which rounds
			// to 8.
			int size = (int)Math.Round((width > height ? height : width) * ratio);
			int top = (int)Math.Round((int)Math.Round((0.5 - position) * height) - size / 2.0);
			int left = (int)Math.Round((width - size) / 2.0);
			// The comparisons are strict, so a square that touches any image edge counts as out of
			// bounds.
			return top > 0 && left > 0 && ImageHeight > (top + size) && ImageWidth > (left + size);
		}
	}
}
