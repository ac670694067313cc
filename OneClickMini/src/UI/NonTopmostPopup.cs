using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace OneClickMini.UI
{
    /// <summary>
    /// 다른 프로그램의 창 위에 항상 떠 있지 않는 Popup
    /// (WPF Popup은 기본으로 Topmost 창으로 열리므로, 열릴 때 Topmost 속성을 해제함)
    /// </summary>
    public class NonTopmostPopup : Popup
    {
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);

        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            if (Child == null)
                return;

            // Popup 창의 HWND에서 Topmost 해제
            var source = PresentationSource.FromVisual(Child) as HwndSource;
            if (source == null || source.Handle == IntPtr.Zero)
                return;

            SetWindowPos(source.Handle, HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
        }
    }
}
