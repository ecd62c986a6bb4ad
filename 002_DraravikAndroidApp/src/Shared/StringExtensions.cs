using Android.Text;

namespace Draravik.AndroidApp.Shared
{
    public static class StringExtensions
    {
        /// <summary>
        /// Reads the text as HTML, so it can carry headings, line breaks and links.
        /// </summary>
        public static ISpanned ToRichText(this string html)
        {
            return Html.FromHtml(html, FromHtmlOptions.ModeLegacy);
        }
    }
}
