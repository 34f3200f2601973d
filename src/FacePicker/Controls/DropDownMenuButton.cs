/*
 * Toggle button that opens and closes an attached context menu below itself, with its checked
 * state following the menu's open state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace FacePicker.Controls
{

	public sealed class DropDownMenuButton : ToggleButton
	{
		public static readonly DependencyProperty DropDownContextMenuProperty =
			DependencyProperty.Register(
				"DropDownContextMenu",
				typeof(ContextMenu),
				typeof(DropDownMenuButton),
				new UIPropertyMetadata(null));


		public DropDownMenuButton()
		{
			// The binding ties IsChecked to the menu's IsOpen, so the button shows as pressed
			// while the menu is open and unchecks when the menu closes by any route.
			var isCheckedBinding = new Binding("DropDownContextMenu.IsOpen") { Source = this };
			this.SetBinding(DropDownMenuButton.IsCheckedProperty, isCheckedBinding);
		}

		public ContextMenu DropDownContextMenu
		{
			get { return this.GetValue(DropDownContextMenuProperty) as ContextMenu; }
			set { this.SetValue(DropDownContextMenuProperty, value); }
		}

		/// <summary>
		/// base.OnClick is not called, so the button neither toggles itself nor raises Click.
		/// Flipping IsOpen changes IsChecked through the binding.
		/// </summary>
		protected override void OnClick()
		{
			if (DropDownContextMenu == null)
				return;

			DropDownContextMenu.PlacementTarget = this;
			DropDownContextMenu.Placement = PlacementMode.Bottom;
			DropDownContextMenu.IsOpen = !DropDownContextMenu.IsOpen;
		}
	}
}
