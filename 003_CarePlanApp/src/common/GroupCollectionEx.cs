/*
 * Adds dictionary-style lookups by group name to GroupCollection, where a group that did not match
 * counts as absent, the same as a name the pattern lacks.
 */
using System.Text.RegularExpressions;

namespace CarePlanApp.common
{
    /// <summary>
    /// net48 の GroupCollection にない名前での参照 (AP_FC007 が使う)
    /// </summary>
    internal static class GroupCollectionEx
    {
        public static bool ContainsKey(this GroupCollection groups, string name) => groups[name].Success;

        public static Group? GetValueOrDefault(this GroupCollection groups, string name) => groups[name].Success ? groups[name] : null;
    }
}
