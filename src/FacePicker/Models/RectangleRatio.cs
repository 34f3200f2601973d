namespace FacePicker.Models
{
    /// <summary>
    /// 長方形の比率を示すデータ構造クラス
    /// </summary>
    public class RectangleRatio
    {
        /// <summary>
        /// 上辺位置実施位置
        /// </summary>
        public double TopRatio { get; set; } = 1.0;
        /// <summary>
        /// 下辺位置実施位置
        /// </summary>
        public double BottomRatio { get; set; } = 1.0;
        /// <summary>
        /// 左辺位置実施位置
        /// </summary>
        public double LeftRatio { get; set; } = 1.0;
        /// <summary>
        /// 右辺位置実施位置
        /// </summary>
        public double RightRatio { get; set; } = 1.0;

        /// <summary>
        /// インスタンス生成
        /// </summary>
        public RectangleRatio()
        {

        }
        /// <summary>
        /// 上下左右の比率に等しい値を利用して初期化
        /// </summary>
        /// <param name="ratio"></param>
        public RectangleRatio(double ratio)
        {
            // All four ratios become the same value, so HeightRatio and WidthRatio both equal
            // ratio.
            TopRatio = BottomRatio = LeftRatio = RightRatio = ratio;
        }
        /// <summary>
        /// 高さ比率、幅比率の値で初期化
        /// </summary>
        /// <param name="heightRatio">高さ比率</param>
        /// <param name="widthRatio">幅比率</param>
        public RectangleRatio(double heightRatio, double widthRatio)
        {
            TopRatio = BottomRatio = heightRatio;
            LeftRatio = RightRatio = widthRatio;
        }
        /// <summary>
        /// 上下左右の個別比率で初期化
        /// </summary>
        /// <param name="topRatio"></param>
        /// <param name="bottomRatio"></param>
        /// <param name="leftRatio"></param>
        /// <param name="rightRatio"></param>
        public RectangleRatio(double topRatio, double bottomRatio, double leftRatio, double rightRatio)
        {
            TopRatio = topRatio;
            BottomRatio = bottomRatio;
            LeftRatio = leftRatio;
            RightRatio = rightRatio;
        }
        /// <summary>
        /// Topから比率
        /// </summary>
        public double HeightRatio
        {
            get
            {
                // The mean of the two sides; with Top 1.2 and Bottom 1.0 this is 1.1.
                return (TopRatio + BottomRatio) / 2;
            }
        }
        /// <summary>
        /// Leftからの比率
        /// </summary>
        public double WidthRatio
        {
            get
            {
                return (LeftRatio + RightRatio) / 2;
            }
        }
        /// <summary>
        ///  各比率をその逆数に置き換える。
        /// </summary>
        public void Invert()
        {
            // A zero ratio becomes infinity in double arithmetic; no exception is thrown.
            TopRatio = 1 / TopRatio;
            BottomRatio = 1 / BottomRatio;
            LeftRatio = 1 / LeftRatio;
            RightRatio = 1 / RightRatio;
        }
        /// <summary>
        /// 他RectRatioのインスタンスから複製を行なう
        /// </summary>
        /// <param name="ratio"></param>
        /// <returns></returns>
        public static RectangleRatio CopyFrom(RectangleRatio ratio)
        {
            return new RectangleRatio(ratio.TopRatio, ratio.BottomRatio, ratio.LeftRatio, ratio.RightRatio);
        }
    }
}
