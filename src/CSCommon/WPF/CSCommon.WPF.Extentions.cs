/*
 * Sets the owner window, then shows the dialog modally and returns ShowDialog's result.
 */
using System;
using System.Windows;

namespace CSCommon.WPF
{
    public static class Extensions
    {
        public static Nullable<bool> ShowDialog(this Window obj, Window owner)
        {
            obj.Owner = owner;
            return obj.ShowDialog();
        }
    }
}
