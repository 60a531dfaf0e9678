/*
 * Appends count characters of value, one at a time, starting at startIndex.
 */
using System.Text;

namespace FENRELIX.Rendering
{
    /// <summary>
    /// StringBuilder.Append(StringBuilder, int, int), which .NET Framework lacks.
    /// </summary>
    internal static class StringBuilderExtensions
    {
        public static StringBuilder Append(this StringBuilder builder, StringBuilder value, int startIndex, int count)
        {
            for (int i = startIndex; i < startIndex + count; ++i)
            {
                builder.Append(value[i]);
            }
            return builder;
        }
    }
}
