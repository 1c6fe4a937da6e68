/*
 * Fills a project from an XML file of target elements holding property elements, through an
 * extension method that hands the work to a settable static reader.
 */
using projectSettingsCore.Containers;
using System.Linq;
using System.Xml.Linq;

namespace projectSettingsCore.Serialize;

public static class XmlSerializeExtensions
{
    /// <summary>
    /// Deserialize reads through this, so it must be set first.
    /// </summary>
    public static XmlSerializeAntTargets Serializer { get; set; }

    public static void Deserialize(this Project project, string file) => Serializer.Read(project, XElement.Load(file));
}

public class XmlSerializeAntTargets
{
    public void Read(Project project, XElement root)
    {
        project.Name = (string)root.Attribute("name");
        // A missing value attribute gives a null value, but a missing or repeated name within one
        // target makes ToDictionary throw.
        project.Targets = root.Elements("target").Select(t => new Target { Name = (string)t.Attribute("name"),
            Properties = t.Elements("property").ToDictionary(p => (string)p.Attribute("name"), p => (string)p.Attribute("value")) }).ToList();
    }
}
