/*
 * Builds the lines of ability tooltips: each line is a label, a colon and a value, and lines are
 * joined by newlines. Every value is wrapped in orange color tags. Numbers are formatted with the
 * invariant culture, so decimals always use a dot.
 */
using System.Globalization;
using System.Text;

namespace Vikings_Archer
{
    /// <summary>Shared formatting for ability tooltip lines; values are highlighted in orange.</summary>
    internal static class AbilityTooltipFormat
    {
        /// <summary>
        /// A newline goes only before lines after the first, so the text never starts or ends with
        /// a newline.
        /// </summary>
        internal static void Line(StringBuilder builder, string label, string value)
        {
            if (builder.Length > 0)
            {
                builder.Append('\n');
            }
            builder.Append(label).Append(": ").Append(value);
        }

        private static string Highlight(string text) => "<color=orange>" + text + "</color>";

        internal static string Count(int value) => Highlight(value.ToString(CultureInfo.InvariantCulture));

        /// <summary>
        /// The multiplier is scaled and rounded to a whole number, so 0.45 becomes "45%".
        /// </summary>
        internal static string Percent(float multiplier) => Highlight((multiplier * 100f).ToString("0", CultureInfo.InvariantCulture) + "%");

        internal static string SignedPercent(string sign, float multiplier) => Highlight(sign + (multiplier * 100f).ToString("0", CultureInfo.InvariantCulture) + "%");

        /// <summary>
        /// The "0.#" format keeps at most one decimal and drops a trailing zero, so 4 becomes "4s"
        /// and 1.5 becomes "1.5s".
        /// </summary>
        internal static string Seconds(float seconds) => Highlight(seconds.ToString("0.#", CultureInfo.InvariantCulture) + "s");

        internal static string Meters(float meters) => Highlight(meters.ToString("0.#", CultureInfo.InvariantCulture) + "m");

        internal static string Degrees(float degrees) => Highlight(degrees.ToString("0.#", CultureInfo.InvariantCulture) + "°");
    }
}
