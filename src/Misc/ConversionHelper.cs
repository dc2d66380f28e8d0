/*
 * Small conversion helpers: float and double to a signed fixed-point value with 8 fractional bits
 * packed in a uint, bool to 0 or 1, and language name and LCID lookups through CultureInfo that
 * return 0, an empty string or null instead of throwing.
 */
using System;
using System.Globalization;

namespace MiteRia.Misc
{
    public static class ConversionHelper
    {
        public static uint ToFixed(this float _value)
        {
            return ToFixed((double)_value);
        }

        public static uint ToFixed(this double _value)
        {
            // The sign is split off so truncation works on the magnitude; e.g. 1.5 gives integer 1
            // and fraction 0.5*256 = 128, so (1<<8)+128 = 384 (0x180). -1.5 becomes -384, stored
            // as the two's-complement pattern 0xFFFFFE80. Fractions finer than 1/256 are
            // truncated.
            var sign = Math.Sign(_value);
            double src = Math.Abs(_value);

            int integer = (int) src;
            int fractional = (int) ((src - integer) * 256);
            uint fixed8 = (uint)(sign * ((integer << 8) + fractional));

            return fixed8;
        }

        public static uint ToUint(this bool _value)
        {
            return (uint) (_value ? 1 : 0);
        }

        public static int ToInt(this bool _value)
        {
            return _value ? 1 : 0;
        }

        public static uint GetLanguageId(string _languageName)
        {
            // Stays 0 for a null or empty name or when CultureInfo rejects the name; e.g. "en-US"
            // yields 1033.
            int langaugeId = 0;
            try
            {
                if (!string.IsNullOrEmpty(_languageName))
                {
                    langaugeId = new CultureInfo(_languageName).LCID;
                }
            }
            catch
            {
            }
            return (uint)langaugeId;
        }

        public static string GetLanguageCultureName(int _languageId)
        {
            string cultureName = string.Empty;
            try
            {
                cultureName = new CultureInfo(_languageId).Name;
            }
            catch
            {
            }
            return cultureName;
        }

        public static CultureInfo GetCultureInfo(int _languageId)
        {
            // Null when the LCID cannot be mapped to a culture, so callers must check the result.
            CultureInfo cultureInfo = null;
            try
            {
                cultureInfo = new CultureInfo(_languageId);
            }
            catch
            {
            }
            return cultureInfo;
        }
    }
}
