/*
 * Supplies constant version data and formats it for display. GetTextVersion pads MINOR to two
 * digits, so 1 and 0 render as "1.00", followed by the build number and the GetTextStatus suffix.
 */
using System;

namespace fs
{
    public static class Version
    {
        public enum Status
        {
            Alpha,
            Beta,
            Release,
        }

        public const byte MAJOR = 1;
        public const byte MINOR = 0;
        public const int BUILD = 263;

        public const Status STATUS = Status.Release;

        public const string DESCRIPTION = "Release";

        public static string GetTextStatus()
        {
            string statusText = "r";
            statusText += "64";
            return statusText;
        }

        public static string GetTextVersion()
        {
            return string.Format("{0}.{1:00} build {2} {3}", MAJOR, MINOR, BUILD, GetTextStatus());
        }
    }
}
