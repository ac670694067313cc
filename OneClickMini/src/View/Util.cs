/*
 * Extension helpers: one turns a System.Drawing icon handle into a WPF image source, and the other
 * prepares button text for WPF access keys.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows;

namespace OneClickMini.View
{
    static class Util
    {
        internal static System.Windows.Media.ImageSource ToImageSource(this System.Drawing.Icon icon)
        {
            return Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// Any underscore already present counts as a marker, so "A_B" is kept and "OK" becomes
        /// "_OK". Null input throws in Contains.
        /// </summary>
        internal static string TryAddKeyboardAccelerator(this string input)
        {
            if (input.Contains("_"))
                return input;
            return "_" + input;
        }
    }
}
