/*
 * Holds a project as named targets with string properties, and makes filtered copies that leave
 * the original unchanged.
 */
using System.Collections.Generic;
using System.Linq;

namespace projectSettingsCore.Containers;

public class Target
{
    public string Name { get; set; }
    public Dictionary<string, string> Properties { get; set; }
}

public class Project
{
    public string Name { get; set; }
    public List<Target> Targets { get; set; }

    /// <summary>
    /// A property stays when its key or value matches; with removeEmpty, targets left with no
    /// properties are dropped.
    /// </summary>
    public Project Filter(StringFilter filter, bool removeEmpty) => new() { Name = Name, Targets = Targets
        .Select(t => new Target { Name = t.Name, Properties = t.Properties.Where(p => filter.IsMatch(p.Key) || filter.IsMatch(p.Value)).ToDictionary() })
        .Where(t => !removeEmpty || t.Properties.Count > 0).ToList() };
}
