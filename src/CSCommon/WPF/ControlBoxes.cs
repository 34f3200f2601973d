/*
 * Flags enum whose three single-bit values combine by bitwise OR, with None as zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CSCommon.WPF
{
	[FlagsAttribute]
	public enum ControlBoxes
	{
		None = 0x00,
		Maximize = 0x01,
		Minimize = 0x02,
		Control = 0x04,
	}
}
