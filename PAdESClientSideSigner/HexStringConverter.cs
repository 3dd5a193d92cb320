/*
 * Extension methods that turn hex text into bytes and back, and that render bytes as decimal text.
 * They keep no state.
 */
using System;
using System.Text;

namespace PAdESClientSideSigner
{
    public static class HexStringConverter
    {
        public static byte[] FromBase16(this string txt)
        {
            // Dashes are removed so that text in the "0A-1B" form made by ToBase16's BitConverter
            // source parses too. Odd-length text gets a leading zero, so "ABC" becomes "0ABC" and
            // then {0x0A, 0xBC}. Any non-hex character makes Byte.Parse throw a FormatException.
            txt = txt.Replace("-", "");
            if (txt.Length % 2 == 1)
                txt = "0" + txt;
            var arr = new byte[txt.Length % 2 == 0 ? txt.Length / 2 : txt.Length / 2 + 1];
            var index = 0;
            for (var i = 0; i <= txt.Length - 2; i += 2)
            {
                var byteCharacters = new string(new[] { txt[i], txt[i + 1] });
                var result =
                  System.Byte.Parse(byteCharacters, System.Globalization.NumberStyles.HexNumber);
                arr[index++] = result;
            }
            return arr;
        }

        public static string ToBase16(this byte[] obj)
        {
            return BitConverter.ToString(obj).Replace("-", string.Empty);
        }

        /// <summary>
        /// Each byte is written in decimal with no padding. With NeedSep the trailing comma is
        /// trimmed, so {10, 255} gives "10,255"; without it the result is "10255".
        /// </summary>
        public static string HexToDecString(this byte[] obj,bool NeedSep = false)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < obj.Length; i++)
            {
                sb.Append(obj[i].ToString());
                if (NeedSep)
                    sb.Append(',');
            }
            string res = sb.ToString();
            if (NeedSep && res.Length > 0)
                res = res.Substring(0, sb.Length - 1);
            return res;
      }
    }
}
