using CSCommon;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace FacePicker.Controls
{
    /// <summary>
    /// UpDownText.xaml の相互作用ロジック
    /// </summary>
    public partial class UpDownText : UserControl
    {
        /// <summary>
        /// The Text property binds two-way by default, and its default value is the literal string
        /// "Text".
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(UpDownText),
                new FrameworkPropertyMetadata("Text", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        /// <summary>
        /// TextProperty変更時のコールバック
        /// </summary>
        private static void OnTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var updown = obj as UpDownText;
            if (updown != null)
            {
                // The flag is raised only for this assignment, because TextBox.TextChanged fires
                // synchronously inside it and TxtValue_TextChanged reads the flag to suppress the
                // public event.
                updown.ChangeFromOutside = true;
                updown.TxtValue.Text = (string)e.NewValue;
                updown.ChangeFromOutside = false;
            }
        }

        /// <summary>
        /// テキストイベント
        /// </summary>
        public event EventHandler<EventArgs> TextChanged;

        [BrowsableAttribute(true)]
        protected virtual void OnTextChanged(EventArgs e)
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            var handler = TextChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }





        /// <summary>
        /// Both limits default to 0.0, and ValidateValue treats a MaxValue of zero or less as "no
        /// limits and no rounding".
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double), typeof(UpDownText),
                new FrameworkPropertyMetadata(0.0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMinValueChanged));

        /// <summary>
        /// MinValueProperty変更時のコールバック
        /// </summary>
        private static void OnMinValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(UpDownText),
                new FrameworkPropertyMetadata(0.0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMaxValueChanged));

        /// <summary>
        /// MaxValueProperty変更時のコールバック
        /// </summary>
        private static void OnMaxValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

        }




        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// マウスホイルによる変更の可否
        /// </summary>
        public bool MouseWheelEnaibled { get; set; } = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UpDownText()
        {
            InitializeComponent();
        }

        /// <summary>
        /// プロパティからの変更であることを示します
        /// </summary>
        private bool ChangeFromOutside { get; set; } = false;

        /// <summary>
        /// 小数点以下の桁数
        /// </summary>
        public int DecimalDigit { get; set; } = 0;

        /// <summary>
        /// 最小変更値
        /// </summary>
        public double MinChangeValue { get; set; } = 1.0d;

        /// <summary>
        /// ボタン幅
        /// </summary>
        public double ButtonWidth
        {
            get
            {
                // ButtonWidth is a plain CLR wrapper over the grid's Width, not a dependency
                // property, so it cannot be a binding target.
                return this.GrdButtonContainer.Width;
            }
            set
            {
                this.GrdButtonContainer.Width = value;
            }
        }

        /// <summary>
        /// 最大文字数
        /// </summary>
        public int MaxLength
        {
            get
            {
                return this.TxtValue.MaxLength;
            }
            set
            {
                this.TxtValue.MaxLength = value;
            }
        }

        /// <summary>
        /// validateValue
        /// </summary>
        private double ValidateValue(double inValue)
        {
            // check maximum value
            if (MaxValue <= 0) return inValue;    // no validation

            // A value outside the range returns the bound itself without rounding. With Min 1 and
            // Max 10, an input of 12 gives 10 and 0 gives 1.
            if (inValue > MaxValue) return MaxValue;
            if (inValue < MinValue) return MinValue;

            // Check digit
            if(inValue != Math.Round(inValue, DecimalDigit))
            {
                // Math.Round uses banker's rounding here. With DecimalDigit 0, 3.6 gives 4 but 2.5
                // gives 2.
                return Math.Round(inValue, DecimalDigit);
            }

            return inValue;
        }

        // event handlers
        #region EventHandler
        private void Grid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (MouseWheelEnaibled)
            {
                // A positive Delta steps up by MinChangeValue. Zero or a negative Delta steps
                // down.
                double value = TxtValue.Text.ToDoubleDef(0);
                if (e.Delta > 0)
                {
                    value += MinChangeValue;
                }
                else
                {
                    value -= MinChangeValue;
                }
                // Assigning Text rather than TxtValue.Text updates any binding, and the property
                // callback then refreshes the box.
                Text = ValidateValue(value).ToString();

                TxtValue.Focus();
                TxtValue.SelectAll();
                TxtValue.Background = Brushes.White;
                // Marking the event handled keeps the wheel from bubbling on to ancestors such as
                // a ScrollViewer.
                e.Handled = true;
            }
        }

        private void BtnUp_Click(object sender, RoutedEventArgs e)
        {
            // This handler and BtnDown_Click repeat the wheel logic with a fixed direction.
            double value = TxtValue.Text.ToDoubleDef(0);
            value += MinChangeValue;
            Text = ValidateValue(value).ToString();

            TxtValue.Focus();
            TxtValue.SelectAll();
            TxtValue.Background = Brushes.White;
        }

        private void BtnDown_Click(object sender, RoutedEventArgs e)
        {
            double value = TxtValue.Text.ToDoubleDef(0);
            value -= MinChangeValue;
            Text = ValidateValue(value).ToString();

            TxtValue.Focus();
            TxtValue.SelectAll();
            TxtValue.Background = Brushes.White;
        }

        private void TxtValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

        }

        private void TxtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ChangeFromOutside == false)
            {
                // Subscribers receive null instead of an EventArgs instance.
                OnTextChanged(null);
            }
        }

        private void TxtValue_LostFocus(object sender, RoutedEventArgs e)
        {
            double value = TxtValue.Text.ToDoubleDef(0);
            // Typing changes only TxtValue, so Text may still hold the validated string. Setting
            // that same value again would fire no callback and leave the typed text in the box.
            // Clearing it first forces the callback, though a bound source briefly sees an empty
            // string.
            Text = "";
            Text = ValidateValue(value).ToString();
        }

        private void TxtValue_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter applies the same commit as losing focus and then reselects the text for
            // further editing.
            if (e.Key == Key.Return)
            {
                double value = TxtValue.Text.ToDoubleDef(0);
                Text = "";
                Text = ValidateValue(value).ToString();

                TxtValue.SelectAll();
            }

        }
        #endregion

    }
}
