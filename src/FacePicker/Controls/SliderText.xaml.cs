/*
 * User control that pairs the slider SldValue with the text box TxtValue around the Value
 * dependency property. Wheel steps, typed text and slider moves all pass through ValidateValue and
 * are then written to Value. The change callback of Value writes the new number back into both
 * child controls. It sets ChangeFromOutside while doing so, which stops the child handlers from
 * feeding Value again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CSCommon;

namespace FacePicker.Controls
{
	/// <summary>
	/// SliderText.xaml の相互作用ロジック
	/// </summary>
	public partial class SliderText : UserControl
	{
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register(
				"Value",
				typeof(double),
				typeof(SliderText),
				 new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

		public event EventHandler<EventArgs> ValueChanged;

		/// <summary>
		/// 値が変更された時に発生する。
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		protected virtual void OnValueChanged(EventArgs e)
		{
			if (ValueChanged != null)
			{
				ValueChanged(this, e);
			}
		}

		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}


		/// <summary>
		/// ChangeFromOutside stays set while both assignments run, so the TextChanged and
		/// ValueChanged handlers fired by them skip writing Value. Without it, each update would
		/// loop back into Value.
		/// </summary>
		private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			SliderText ss = obj as SliderText;
			if (ss != null)
			{
				ss.ChangeFromOutside = true;
				ss.SldValue.Value = (double)(e.NewValue);
				ss.TxtValue.Text = e.NewValue.ToString();
				ss.ChangeFromOutside = false;
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SliderText()
		{
			InitializeComponent();
		}

		/// <summary>
		/// マウスホイールの効き具合を受け取ったりしたりする
		/// </summary>
		public bool MouseWheelEnaibled { get; set; } = true;

		private bool ChangeFromOutside { get; set; }


		#region publicプロパティ
		/// <summary>
		/// 最大値を取得、設定する
		/// </summary>
		public double Maximum
		{
			get
			{
				return this.SldValue.Maximum;
			}
			set
			{
				this.SldValue.Maximum = value;
			}
		}

		/// <summary>
		/// 最小値を取得、設定する
		/// </summary>
		public double Minimum
		{
			get
			{
				return this.SldValue.Minimum;
			}
			set
			{
				this.SldValue.Minimum = value;
			}
		}
		/// <summary>
		/// 微小変化量を取得、設定する
		/// </summary>
		public double SmallChange
		{
			get
			{
				return this.SldValue.SmallChange;
			}
			set
			{
				this.SldValue.SmallChange = value;
			}
		}

		/// <summary>
		/// テキストボックスの横幅を取得、設定する
		/// </summary>
		public double TextWidth
		{
			get
			{
				return this.TxtValue.Width;
			}
			set
			{
				this.TxtValue.Width = value;
			}
		}
		#endregion

		/// <summary>
		/// 単位量に入るかを確認する
		/// </summary>
		private double ValidateValue(double inValue)
		{

			// A Maximum of zero or less turns off both range clamping and step snapping, and the
			// input is returned as is.
			if (Maximum <= 0)
			{
				return inValue;
			}
			else if (inValue > Maximum)
			{
				return Maximum;
			}
			else if (inValue < Minimum)
			{
				return Minimum;
			}
			else
			{
				// Truncates toward zero to a multiple of SmallChange. The remainder is taken in
				// decimal, so a step such as 0.1 leaves none from 0.3.
				decimal remainder = (decimal)inValue % (decimal)SmallChange;
				if (remainder != 0)
				{
					return (double)((decimal)inValue - remainder);
				}
				else
				{
					return inValue;
				}
			}
		}

		private void Grid_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (MouseWheelEnaibled)
			{
				// The step starts from the current text, not from Value. With SmallChange 0.5 and
				// text 2.3, wheel up gives 2.8, which ValidateValue truncates to 2.5.
				double val = TxtValue.Text.ToDoubleDef();
				if (e.Delta > 0)      //入力方向で実行する
				{
					val += SmallChange;
				}
				else
				{
					val -= SmallChange;
				}

				Value = ValidateValue(val);
				TxtValue.Focus();
				TxtValue.SelectAll();
				e.Handled = true;
			}

		}

		private void TxtValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Builds the text as it would read after the keystroke, with the typed text replacing
			// the current selection.
			string value = TxtValue.Text.Substring(0, TxtValue.SelectionStart) + e.Text + TxtValue.Text.Substring(TxtValue.SelectionStart + TxtValue.SelectionLength);
			double newValue = value.ToDoubleDef(Minimum - 1);
			// The keystroke is rejected when validation would change the number, because it is out
			// of range or not a multiple of SmallChange. With Maximum 100, typing 5 after 10 gives
			// 105, so the 5 is dropped.
			e.Handled = ValidateValue(newValue) != newValue;

		}

		private void TxtValue_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (!ChangeFromOutside)
			{
				//テキストが変更になったら
				Value = ValidateValue(TxtValue.Text.ToDoubleDef());
			}
		}

		private void SldValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Snaps the slider to the nearest multiple of SmallChange. With step 1, a remainder of
			// 0.6 from 3.6 adds 0.4 to give 4, and 3.2 loses 0.2 to give 3. The assignment raises
			// this handler again, and that second run finds no remainder. A negative value keeps a
			// negative remainder, so -3.6 becomes -3.
			double remainder = (double)((decimal)SldValue.Value % (decimal)SmallChange);
			if (Math.Abs(remainder) > 0)
			{
				if (remainder >= SmallChange / 2)
				{
					SldValue.Value += SmallChange - remainder;
				}
				else
				{
					SldValue.Value -= remainder;
				}
			}
			if (!ChangeFromOutside)
			{
				//スライダー値が変更になったら
				Value = ValidateValue(SldValue.Value);
			}
		}
	}
}
