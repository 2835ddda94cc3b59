// Stand-in of the device: Android.Webkit.WebView — keeps the page the app loads and shows its text.
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;

namespace Android.Webkit
{
    public class WebView : Android.Views.ViewGroup
    {
        public WebView(Context context) : base(context)
        {
        }

        internal string Data { get; private set; }
        internal string MimeType { get; private set; }

        public void LoadData(string data, string mimeType, string encoding)
        {
            Data = data;
            MimeType = mimeType;
        }

        /// <summary>The page as plain text (tags removed, entities decoded, lines kept).</summary>
        internal override string ScreenText
        {
            get
            {
                if (Data == null) return null;
                var text = Regex.Replace(Data, @"<(br|p|div|li|tr|h\d)[^>]*>", "\n", RegexOptions.IgnoreCase);
                text = Regex.Replace(text, "<[^>]+>", "");
                text = WebUtility.HtmlDecode(text);
                text = Regex.Replace(text, @"[ \t]+", " ");
                text = Regex.Replace(text, @"\s*\n\s*", "\n").Trim();
                return text;
            }
        }
    }
}
