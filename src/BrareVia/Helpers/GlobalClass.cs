/*
 * Holds shared static settings and helpers: endpoint values, session identity strings,
 * time-stamped debug output, and phone number formatting. DebugData prefixes text with the time of
 * day and swaps separators for commas before calling Log.
 */
using System;

namespace BrareVia
{
    public class GlobalClass
    {
        static public void DebugData(string data)
        {
            Log(DateTime.Now.ToString("HH:mm:ss.ffff") + " " + data.Replace(sepChar, ','));
        }
        /// <summary>
        /// The separator is character code 0, so DebugData turns these separators into commas.
        /// </summary>
        static private char m_sepChar = Convert.ToChar(0);
        static public char sepChar { get { return m_sepChar; } }
        static public string multicastAddress = "224.3.0.5";
        static public int multicastDataPort = 22113;
        static public string brareViaDomain = "https://www.notifyhub.example";
        static public readonly string GCM_SenderId = "YOUR_GCM_SENDER_ID";
        static public string instId = "";
        static public string staffId = "";
        static public string staffName = "";
        static public void Log(string data)
        {
            
        }
        static public string FormatPhoneNumber(string text)
        {
            if (text == null)
                text = "";

            // Each non-digit becomes a space and all spaces are then removed, leaving only digits;
            // null is treated as empty.
            for (int iCount = 0; iCount < text.Length; iCount++)
            {
                char iChar = Convert.ToChar(text.Substring(iCount, 1));
                if (!Char.IsNumber(iChar))
                    text = text.Replace(iChar, ' ');
            }
            text = text.Replace(" ", "");

            // E.g. "555.123.4567" reduces to 5551234567 and returns "(555) 123-4567"; lengths
            // other than 7, 10 or 11 return bare digits.
            switch (text.Length)
            {
                default:
                    return text;
                case 7:
                    return String.Format("{0:###-####}", Convert.ToInt64(text));
                case 10:
                    return String.Format("{0:(###) ###-####}", Convert.ToInt64(text));
                case 11:
                    return String.Format("{0:# (###) ###-####}", Convert.ToInt64(text));
            }
        }
        static public string UnFormatPhoneNumber(string text)
        {

            if (text == null)
                text = "";

            // Only dashes, spaces, parentheses and apostrophes are stripped; other characters
            // remain.
            text = text.Replace("-", "");
            text = text.Replace(" ", "");
            text = text.Replace("(", "");
            text = text.Replace(")", "");
            text = text.Replace("'", "");

             return text;
        }
    }
}
