/*
 * Tests whether a text contains the needle as literal text, optionally only as a whole word,
 * ignoring case unless CaseSensitive is set.
 */
using System.Text.RegularExpressions;

namespace projectSettingsCore;

public class StringFilter
{
    public string Needle { get; set; }
    public bool WholeWord { get; set; }
    public bool CaseSensitive { get; set; }

    public bool IsMatch(string text) => Regex.IsMatch(text, WholeWord ? $@"\b{Regex.Escape(Needle)}\b" : Regex.Escape(Needle),
        CaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
}
