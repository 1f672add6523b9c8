/*
 * Process-wide map from string keys to counts, null until something assigns it.
 */
using System.Collections.Generic;

class LicenseCountCache
{
    internal static Dictionary<string, int> Counts;

}
