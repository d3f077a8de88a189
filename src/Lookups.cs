/*
 * Three shared string-to-int maps that stay null until some caller assigns them.
 */
using System.Collections.Generic;

internal sealed class Lookups
{
    internal static Dictionary<string, int> PrimaryIndex;
    internal static Dictionary<string, int> SecondaryIndex;
    internal static Dictionary<string, int> TertiaryIndex;
}
