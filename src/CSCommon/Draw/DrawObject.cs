/*
 * Represents one axis-aligned rectangle that the user draws, moves or reshapes over an image. One
 * Polygon holds the four corners in display coordinates, a second Polygon holds the same corners
 * in image coordinates, and four small Rectangle handles sit on the display corners. Display and
 * image corners stay index-aligned and are converted through the shared CoordinateManager
 * instance, so its image size and target panel need to be set first. Drawing runs AddTo,
 * DrawStart, MoveTo during the drag, then DrawFinish, which writes the image corners and reorders
 * all corners into a fixed order; later edits use HitTest to pick a handle, then MoveTo and
 * DrawFinish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media;

namespace CSCommon.Draw
{
    /// <summary>
    /// 矩形作成クラス
    /// </summary>
    public class DrawObject
    {
        #region ローカル変数
        // 座標情報
        private Polygon dPoints = new Polygon();        //ディスプレイの座標情報
        /// <summary>
        /// Holds the same four corners as dPoints in image coordinates; this polygon is not added
        /// to any panel and only stores points.
        /// </summary>
        private Polygon iPoints = new Polygon();        //イメージの座標情報
        // Indexと座標情報
        private int grabPointIndex;                     //対象点のインデックス
        /// <summary>
        /// Added to the pointer position when a grabbed corner is moved; HitTest and DrawFinish
        /// reset it to zero.
        /// </summary>
        private Point grabOffset;                       //対象点と移動点の変位
        /// <summary>
        /// Average of the four display corners, refreshed by CalcInsidePoint.
        /// </summary>
        private Point cPoint;                           //矩形の中央点
        /// <summary>
        /// Offset of each display corner from the point passed to the last HitTest call.
        /// </summary>
        private Point[] pointOffsets;                   //全体相対位置情報

        /// <summary>
        /// One handle per corner, index-aligned with dPoints; TreatDirection and TreatPoints
        /// reorder it together with the points.
        /// </summary>
        private List<Rectangle> handles;                //表示矩形

        private bool selected;                          //選択状態
        /// <summary>
        /// Set by AddTo or Display; RemoveObject and HitTest need it to be set first.
        /// </summary>
        private Panel _TargeDisplay;                    //表示対象コントロール
        #endregion //ローカル変数

        #region コンストラクタ

        public DrawObject()
        {
            InitParam();
        }

        /// <summary>
        /// points needs at least four entries, because the later loops read four image corners;
        /// display corners are derived from them and then put into the fixed order.
        /// </summary>
        public DrawObject(List<Point> points)
        {
            InitParam();

            iPoints.Points = new PointCollection(points);
            AdjustDisplayPoint();
            TreatPoints();
        }

        private void InitParam()
        {
            SolidColorBrush sb = new SolidColorBrush(Colors.LightGreen);
            sb.Opacity = 0.1;
            dPoints.Fill = sb;
            dPoints.Stroke = System.Windows.Media.Brushes.LightGreen;
            dPoints.StrokeThickness = 2;
            // Four zero points are created so later code can assign indexes 0 to 3 without adding
            // points.
            dPoints.Points = new PointCollection(new Point[4]);
            iPoints.Points = new PointCollection(new Point[4]);
            pointOffsets = new Point[4];
            // Four handles, one for each corner, are styled and added to a panel later by
            // DrawHandles.
            handles = new List<Rectangle> { new Rectangle(), new Rectangle(), new Rectangle(), new Rectangle() };
        }

        #endregion //コンストラクタ

        #region アクセサ

        /// <summary>
        /// 矩形作成状態
        /// </summary>
        public bool IsCreating { get; set; }

        /// <summary>
        /// 選択状態
        /// </summary>
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                // Only this setter changes handle visibility; DrawStart writes the field directly,
                // so the handles keep their current visibility there.
                if (selected)
                    handles.ForEach(x => x.Visibility = Visibility.Visible);
                else
                    handles.ForEach(x => x.Visibility = Visibility.Hidden);
            }
        }

        /// <summary>
        /// クリティカル状態矩形
        /// </summary>
        public bool Invalid => dPoints.Points[0].Equals(dPoints.Points[1]) || dPoints.Points[0].Equals(dPoints.Points[3]);

        /// <summary>
        /// 矩形の座標
        /// </summary>
        public List<Point> Vertexes => iPoints.Points.ToList();

        /// <summary>
        /// 矩形の中央座標
        /// </summary>
        public Point CenterPoint => cPoint;

        /// <summary>
        /// 元画像矩形の高さ
        /// </summary>
        public int ActualHeight => (int)(Vertexes[1].Y - Vertexes[0].Y);

        /// <summary>
        /// 元画像矩形の幅
        /// </summary>
        public int ActualWidth => (int)(Vertexes[2].X - Vertexes[1].X);

        /// <summary>
        /// 元画像矩形の小幅
        /// </summary>
        public int ActualWidthSmall
        {
            get
            {
                // Takes the narrower of the two horizontal edges, V1 to V2 and V0 to V3, which can
                // differ once a single corner has been dragged. Example: X values 0, 0, 120, 100
                // give widths 120 and 100, so the result is 100.
                double width = Math.Abs(Vertexes[2].X - Vertexes[1].X);
                if (width > Math.Abs(Vertexes[3].X - Vertexes[0].X))
                    width = Math.Abs(Vertexes[3].X - Vertexes[0].X);
                return (int)width;

            }
        }
        #endregion //アクセサ

        #region パブリック メソッド
        /// <summary>
        /// 矩形を削除する
        /// </summary>
        public void RemoveObject()
        {
            // Requires AddTo or Display to have run first, since _TargeDisplay is null before
            // then.
            _TargeDisplay.Children.Remove(dPoints);
            handles.ForEach(x => _TargeDisplay.Children.Remove(x));
        }

        /// <summary>
        /// 角ポイント（矩形）を表示
        /// </summary>
        /// <param name="target"></param>
        private void DrawHandles(Panel target = null)
        {
            SolidColorBrush sb = new SolidColorBrush(Colors.Red);
            sb.Opacity = 0.7;

            // Handles are 9 px square and (9 - 1) / 2 = 4, so a handle at corner x spans x-4 to
            // x+4 and is centred on the corner.
            int handleWidth = 9;
            for (int i = 0; i < dPoints.Points.Count; i++)
            {
                // With a panel, the handles are styled and added to it; without one they are only
                // moved, which is how drags and coordinate updates call this method.
                if (target != null)
                {
                    handles[i].Width = handleWidth;
                    handles[i].Height = handleWidth;
                    handles[i].Fill = sb;
                    target.Children.Add(handles[i]);
                }
                Canvas.SetLeft(handles[i], dPoints.Points[i].X - ((handleWidth - 1) / 2));
                Canvas.SetTop(handles[i], dPoints.Points[i].Y - ((handleWidth - 1) / 2));
            }
        }

        /// <summary>
        /// 指定コントロールに対して矩形（多角形）を表示
        /// </summary>
        /// <param name="target"></param>
        public void AddTo(Panel target)
        {
            SolidColorBrush sb = new SolidColorBrush(Colors.LightGreen);
            sb.Opacity = 0.1;
            dPoints.Fill = sb;
            _TargeDisplay = target;
            // The polygon is added before the handles, so the handles render above it and a hit
            // test at a corner finds the handle first.
            target.Children.Add(dPoints);
            DrawHandles(target);
        }

        /// <summary>
        /// 矩形作成を始める
        /// </summary>
        /// <param name="startPoint"></param>
        public void DrawStart(Point startPoint)
        {
            IsCreating = true;
            selected = true;
            // Every corner starts at the press point, which gives a zero-size rectangle until
            // MoveTo extends it.
            dPoints.Points[0] = startPoint;
            SetEndPoint(startPoint);
        }

        /// <summary>
        /// 座標移動
        /// </summary>
        /// <param name="movePoint">移動点</param>
        public void MoveTo(Point movePoint)
        {
            // While the rectangle is being created, the pointer becomes the corner opposite the
            // start; otherwise only a selected object moves its grabbed corner.
            if (IsCreating)
            {
                SetEndPoint(movePoint);
            }
            else if (selected)
            {
                SetMovePoint(movePoint);
            }
            CalcInsidePoint();
        }

        /// <summary>
        /// 矩形の内点を再計算
        /// </summary>
        private void CalcInsidePoint()
        {
            cPoint = new Point();
            cPoint.X = dPoints.Points.Sum(x => x.X);
            cPoint.Y = dPoints.Points.Sum(x => x.Y);

            // Divides by 4 because the polygon always has four corners.
            cPoint.X = cPoint.X / 4;
            cPoint.Y = cPoint.Y / 4;
        }

        /// <summary>
        /// 矩形作る終わり
        /// </summary>
        public void DrawFinish()
        {
            pointOffsets = new Point[4];
            grabOffset = new Point();
            for (int i = 0; i < dPoints.Points.Count; i++)
            {
                // Image corners are taken before any reordering; TreatDirection and TreatPoints
                // then apply the same changes to both arrays, so they stay aligned.
                iPoints.Points[i] = CoordinateManager.Coordinate.DisplayPoint2ImagePoint(dPoints.Points[i]);
            }
            // Only a fresh drag can produce the opposite winding, so edits of an existing
            // rectangle skip the swap.
            if (IsCreating)
                TreatDirection();
            TreatPoints();
            IsCreating = false;
        }

        /// <summary>
        /// 表示座標を調整
        /// </summary>
        public void AdjustDisplayPoint()
        {
            for (int i = 0; i < dPoints.Points.Count; i++)
            {
                // Image coordinates are the stored values, and the display corners are rebuilt
                // from them, for example after the panel or image size changes.
                dPoints.Points[i] = CoordinateManager.Coordinate.ImagePoint2DisplayPoint(iPoints.Points[i]);
            }
            DrawHandles();
            CalcInsidePoint();
        }

        public void AdjustImagePoint()
        {
            for (int i = 0; i < dPoints.Points.Count; i++)
            {
                // Reverses AdjustDisplayPoint: image corners are overwritten from the current
                // display corners, and nothing is reordered.
                iPoints.Points[i] = CoordinateManager.Coordinate.DisplayPoint2ImagePoint(dPoints.Points[i]);
            }
        }

        /// <summary>
        /// 矩形の表示
        /// </summary>
        /// <param name="imageHeight">画像高さ</param>
        /// <param name="imageWidth">画像幅</param>
        /// <param name="dispTarget">対象表示コントロール</param>
        public void Display(int imageHeight, int imageWidth, Panel dispTarget)
        {
            // 多角形の描き方を定義する。
            SolidColorBrush sb = new SolidColorBrush(Colors.LightGreen);
            sb.Opacity = 0.5;
            dPoints.Fill = sb;
            _TargeDisplay = dispTarget;

            // Unlike AddTo, this adds only the polygon with no handles and converts with the given
            // image size and panel through the static overload instead of the shared instance
            // state.
            for (int i = 0; i < dPoints.Points.Count; i++)
            {
                dPoints.Points[i] = CoordinateManager.ImagePoint2DisplayPoint(imageHeight, imageWidth, dispTarget, iPoints.Points[i]);
            }

            // 表示先コントロールに登録
            dispTarget.Children.Add(dPoints);
        }
        #endregion //パブリック メソッド

        #region プライベート メソッド
        /// <summary>
        /// 矩形作る終わりの点
        /// </summary>
        /// <param name="ep"></param>
        private void SetEndPoint(Point ep)
        {
            // The corners run start, (start.X, end.Y), end, (end.X, start.Y). Example: start (0,0)
            // and end (10,10) give (0,0), (0,10), (10,10), (10,0).
            dPoints.Points[1] = new Point(dPoints.Points[0].X, ep.Y);
            dPoints.Points[3] = new Point(ep.X, dPoints.Points[0].Y);
            dPoints.Points[2] = new Point(ep.X, ep.Y);
            DrawHandles();
        }

        /// <summary>
        /// 矩形の移動
        /// </summary>
        /// <param name="cp">移動点</param>
        private void SetMovePoint(Point cp)
        {
            // grabPointIndex is -1 when HitTest found the polygon body or nothing, so no corner
            // moves and only the handles are redrawn.
            if(grabPointIndex >= 0)
            {
                Point pt = cp;
                pt.Offset(grabOffset.X, grabOffset.Y);
                dPoints.Points[grabPointIndex] = pt;
            }
            DrawHandles();
        }

        /// <summary>
        /// 矩形の向きを確認
        /// </summary>
        private void TreatDirection()
        {
            int h = (int)(dPoints.Points[2].Y - dPoints.Points[0].Y);
            int w = (int)(dPoints.Points[2].X - dPoints.Points[0].X);
            // A zero extent counts as 1, so a flat drag is treated as positive on that axis.
            h = (h == 0) ? 1 : h;
            w = (w == 0) ? 1 : w;
            // A negative product means a drag toward the bottom-left or top-right, whose corners
            // wind the opposite way to a bottom-right drag. Swapping corners 1 and 3 in the points
            // and the handles gives the same winding. Example: start (100,100) and end (50,150)
            // give h 50 and w -50.
            if (h * w < 0)
            {
                Point tmp = dPoints.Points[1];
                dPoints.Points[1] = dPoints.Points[3];
                dPoints.Points[3] = tmp;

                // 座標情報を入れ替える
                Point tmpIP = iPoints.Points[1];
                iPoints.Points[1] = iPoints.Points[3];
                iPoints.Points[3] = tmpIP;

                Rectangle handle = handles[1];
                handles[1] = handles[3];
                handles[3] = handle;
            }
        }

        /// <summary>
        /// 座標を取り直す
        /// </summary>
        private void TreatPoints()
        {
            PointCollection pcs = new PointCollection(new Point[4]);
            PointCollection pci = new PointCollection(new Point[4]);
            List<Rectangle> rl = new List<Rectangle> { new Rectangle(), new Rectangle(), new Rectangle(), new Rectangle() };

            // 起点となる点を決める
            int order = 0;
            // The direction of edge 0 to 1 picks the shift: a mostly vertical edge gives 0 if it
            // points down and 2 if it points up, and otherwise it gives 1 if it points right and 3
            // if it points left, with ties going to the horizontal case.
            int h = (int)(dPoints.Points[1].Y - dPoints.Points[0].Y);
            int w = (int)(dPoints.Points[1].X - dPoints.Points[0].X);
            if (Math.Abs(h) > Math.Abs(w))
            {
                if (h > 0) order = 0;
                else order = 2;
            }
            else
            {
                if (w > 0) order = 1;
                else order = 3;
            }

            // 左上から時計回りに順序を修復していく
            int idx = 0;
            // Each corner moves to index i + order, wrapping past 3, so the result is top-left,
            // bottom-left, bottom-right, top-right. Example: corners (100,100), (50,100),
            // (50,150), (100,150) give order 3, and (50,100) becomes index 0.
            for (int i = 0; i < dPoints.Points.Count; i++)
            {
                idx = i + order;
                if (idx > 3) idx -= dPoints.Points.Count;
                pcs[idx] = dPoints.Points[i];
                pci[idx] = iPoints.Points[i];
                rl[idx] = handles[i];
            }
            // The whole collections and the handle list are replaced, so the polygons get new
            // PointCollection instances.
            dPoints.Points = pcs;
            iPoints.Points = pci;
            handles = rl;
        }

        /// <summary>
        /// 指定点が矩形または角ポイントに当たるか判定し、矩形内相対位置情報を計算
        /// </summary>
        /// <param name="tPoint"></param>
        public bool HitTest(Point tPoint)
        {
            bool bRet = false;
            // -1 means no corner is grabbed; it stays -1 when the body or nothing is hit.
            grabPointIndex = -1;
            grabOffset = new Point();

            for (int i = 0; i < pointOffsets.Length; ++i)
            {
                pointOffsets[i] = new Point();
            }

            // The hit test runs on the whole panel, so an element belonging to another object can
            // be the one hit.
            HitTestResult hitResult = VisualTreeHelper.HitTest(_TargeDisplay, tPoint);
            // Nothing is hit at the point, so there is nothing to grab.
            if (hitResult == null) return bRet;
            if (hitResult.VisualHit.Equals(dPoints))
            {
                bRet = true;
            }
            else if (hitResult.VisualHit is Rectangle)
            {
                // A Rectangle that is not one of this object's handles gives -1, which counts as
                // no hit.
                grabPointIndex = handles.IndexOf((Rectangle)hitResult.VisualHit);

                if (grabPointIndex >= 0) bRet = true;
                else bRet = false;
            }

            if (bRet)
            {
                for (int i = 0; i < dPoints.Points.Count; i++)
                {
                    // Records where each corner lies relative to the tested point.
                    pointOffsets[i].Offset(dPoints.Points[i].X - tPoint.X, dPoints.Points[i].Y - tPoint.Y);
                }
            }
            return bRet;
        }
        #endregion //プライベート メソッド
    }
}
