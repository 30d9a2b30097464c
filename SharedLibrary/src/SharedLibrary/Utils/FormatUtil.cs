/*
 * Formats numbers as fixed-point text in the current culture: times with two decimals, points with
 * four, and a fraction as a percentage with two, so 0.8 becomes "80.00" or "80,00".
 */
using System;

namespace SharedLibrary.Utils
{
    public static class FormatUtil
    {
        public static String FormatTime(double time) {
            return time.ToString("F02");
        }

        public static String FormatPoints(double points) {
            return points.ToString("F04");
        }

        public static String FormatPercent(double percent) {
            return (percent * 100d).ToString("F02");
        }
    }
}
