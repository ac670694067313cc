/*
 * A TextBox that shows LongText shortened with "…" to fit its current width. Changes to LongText,
 * EllipsisPlacement or the control's size all trigger RefreshText. RefreshText measures text with
 * the control's own font and DPI and binary-searches the largest number of characters that still
 * fit. It then writes the result to Text.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OneClickMini.UI
{
    /// <summary>
    /// 전체 문자열(LongText)을 컨트롤 너비에 맞게 "…"로 줄여서 표시하는 TextBox
    /// </summary>
    public class TextBoxWithEllipsis : TextBox
    {
        private const string ELLIPSIS = "…";

        /// <summary>
        /// 텍스트 영역의 안쪽 여백 (TextBox 템플릿의 좌우 여백)
        /// </summary>
        private const double INNER_MARGIN = 6.0;

        /// <summary>
        /// Both properties share one change callback, so changing either one redraws the text.
        /// </summary>
        public static readonly DependencyProperty LongTextProperty =
            DependencyProperty.Register(nameof(LongText), typeof(string), typeof(TextBoxWithEllipsis),
                new FrameworkPropertyMetadata(string.Empty, OnEllipsisPropertyChanged));

        public static readonly DependencyProperty EllipsisPlacementProperty =
            DependencyProperty.Register(nameof(EllipsisPlacement), typeof(EllipsisPlacement), typeof(TextBoxWithEllipsis),
                new FrameworkPropertyMetadata(EllipsisPlacement.Right, OnEllipsisPropertyChanged));

        public TextBoxWithEllipsis()
        {
            // A new width changes how many characters fit, so the text is recalculated on every
            // resize.
            SizeChanged += (sender, e) => RefreshText();
        }

        /// <summary>
        /// 줄이기 전의 전체 문자열
        /// </summary>
        public string LongText
        {
            get { return (string)GetValue(LongTextProperty); }
            set { SetValue(LongTextProperty, value); }
        }

        /// <summary>
        /// "…"를 넣을 위치
        /// </summary>
        public EllipsisPlacement EllipsisPlacement
        {
            get { return (EllipsisPlacement)GetValue(EllipsisPlacementProperty); }
            set { SetValue(EllipsisPlacementProperty, value); }
        }

        private static void OnEllipsisPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TextBoxWithEllipsis)?.RefreshText();
        }

        /// <summary>
        /// 현재 너비에 들어가는 만큼 남기고 나머지를 "…"로 바꾸어 Text에 표시함
        /// </summary>
        private void RefreshText()
        {
            string longText = LongText ?? string.Empty;
            // For example, ActualWidth 100 with padding 2+2, border 1+1 and the 6-pixel inner
            // margin leaves 88.
            double availableWidth = ActualWidth - Padding.Left - Padding.Right - BorderThickness.Left - BorderThickness.Right - INNER_MARGIN;

            // 아직 배치 전이거나 전체 문자열이 들어가면 그대로 표시
            if (availableWidth <= 0 || MeasureTextWidth(longText) <= availableWidth)
            {
                // Before layout, the width is 0 or less, so the full text is shown unshortened.
                Text = longText;
                return;
            }

            // 남길 글자 수를 이진 탐색으로 찾음
            int low = 0;
            // The full text is already known not to fit, so at most Length-1 characters are kept.
            // If even "…" alone does not fit, low stays 0 and only "…" is shown.
            int high = longText.Length - 1;
            while (low < high)
            {
                // Rounding up makes low move when high is low+1, so the loop always ends. For
                // example, with low 0 and high 9, mid is 5.
                int mid = (low + high + 1) / 2;
                if (MeasureTextWidth(CutText(longText, mid)) <= availableWidth)
                    low = mid;
                else
                    high = mid - 1;
            }

            // Text is overwritten on each refresh, so LongText is the value that actually holds
            // the text.
            Text = CutText(longText, low);
        }

        /// <summary>
        /// keepLength 글자만 남기고 EllipsisPlacement 위치에 "…"를 넣은 문자열
        /// </summary>
        private string CutText(string text, int keepLength)
        {
            switch (EllipsisPlacement)
            {
                case EllipsisPlacement.Left:
                    // Left keeps the end of the text: keeping 3 characters of "abcdef" gives
                    // "…def".
                    return ELLIPSIS + text.Substring(text.Length - keepLength);
                case EllipsisPlacement.Center:
                    // The extra character goes to the left side: keeping 5 characters of
                    // "abcdefghij" gives "abc…ij".
                    int leftLength = (keepLength + 1) / 2;
                    return text.Substring(0, leftLength) + ELLIPSIS + text.Substring(text.Length - (keepLength - leftLength));
                default:
                    return text.Substring(0, keepLength) + ELLIPSIS;
            }
        }

        private double MeasureTextWidth(string text)
        {
            // The control's current font, flow direction and DPI are used, so the measured width
            // matches how the text is drawn.
            var formattedText = new FormattedText(
                text,
                CultureInfo.CurrentUICulture,
                FlowDirection,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                FontSize,
                Foreground,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            // Trailing spaces are counted, so text ending in spaces is not judged narrower than it
            // is drawn.
            return formattedText.WidthIncludingTrailingWhitespace;
        }
    }
}
