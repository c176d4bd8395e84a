// Stand-in for the Android host (not the real API): Android.Net.Uri members 001 calls.
using System.Text;

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private const string Unreserved = "_-!.~'()*";
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            ArgumentNullException.ThrowIfNull(uriString);
            return new Uri(uriString);
        }

        /// <summary>Percent-encodes every character but letters, digits and _-!.~'()* (as UTF-8).</summary>
        public static string Encode(string s)
        {
            if (s == null)
            {
                return null;
            }

            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if (b < 128 && (char.IsAsciiLetterOrDigit(c) || Unreserved.IndexOf(c) >= 0))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }

            return sb.ToString();
        }

        public override string ToString() => text;
    }
}
