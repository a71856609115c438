// Stand-in for Unity.VisualScripting.StringUtility and XColor (Visual Scripting package): the two extension methods src/ calls.
using System;
using UnityEngine;

namespace Unity.VisualScripting
{
    public static class StringUtility
    {
        // Cuts the text to maxLength characters and appends suffix; shorter text is returned as is.
        public static string Truncate(this string value, int maxLength, string suffix = "...")
        {
            return value.Length <= maxLength ? value : value.Substring(0, maxLength) + suffix;
        }
    }

    public static class XColor
    {
        // RRGGBB, as in a rich-text <color=#RRGGBB> tag.
        public static string ToHexString(this Color color)
        {
            return ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2");
        }

        private static int ToByte(float channel)
        {
            return (int)Math.Round(Math.Clamp(channel, 0f, 1f) * 255f);
        }
    }
}
