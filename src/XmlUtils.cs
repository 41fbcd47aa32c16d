using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml;

namespace ZenriVel.DotNetShared;

/// <summary>
///     Utility methods for working with XML using <see cref="System.Xml.XmlReader" />.
/// </summary>
[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
public static class XmlUtils
{
    /// <summary>
    ///     Attempt to read a Boolean property and set the new value.
    /// </summary>
    /// <param name="xmlReader">The reader</param>
    /// <param name="attrName">Element or attribute name to read</param>
    /// <param name="value">[Out] The new value if read and valid</param>
    /// <returns>True if read and converted.</returns>
    public static bool ReadBool(XmlReader xmlReader, string attrName, ref bool value)
    {
        bool rc = false;

        // value is left unchanged when the attribute is missing, empty or does not parse as true
        // or false in any letter case.
        var attrValue = xmlReader.GetAttribute(attrName);
        if (!String.IsNullOrEmpty(attrValue) && bool.TryParse(attrValue, out var boolVal))
        {
            value = boolVal;
            rc = true;
        }

        return rc;
    }

    /// <summary>
    ///     Attempt to read a Integer property and set the new value.
    /// </summary>
    /// <param name="xmlReader">The reader</param>
    /// <param name="attrName">Element or attribute name to read</param>
    /// <param name="value">[Out] The new value if read and valid</param>
    /// <returns>True if read and converted.</returns>
    public static bool ReadInt(XmlReader xmlReader, string attrName, ref int value)
    {
        bool rc = false;

        // Missing, empty, non-numeric or out-of-range text leaves value unchanged and returns
        // false.
        var attrValue = xmlReader.GetAttribute(attrName);

        if (!String.IsNullOrEmpty(attrValue))
        {
            if (int.TryParse(attrValue, out var intVal))
            {
                value = intVal;
                rc = true;
            }
        }

        return rc;
    }

    /// <summary>
    /// Get an attribute value. If not present, the default is returned
    /// </summary>
    /// <param name="element">The <see cref="XElement"/> to inspect</param>
    /// <param name="attrName">The attribute name</param>
    /// <param name="defaultValue">Optional, default value when not present.</param>
    /// <returns>The attribute or default value</returns>
    public static string? GetAttribute(XElement element, string attrName, string? defaultValue = null)
    {
        // A present but empty attribute returns an empty string, not the default.
        var attribute = element.Attribute(attrName);
        if (attribute != null)
            return attribute.Value;
        return defaultValue;
    }

    /// <summary>
    /// Get an element's value. If not present, the default is returned.
    /// </summary>
    /// <param name="parentElement">The element to inspect</param>
    /// <param name="childName">The name of the child element the value is contained within</param>
    /// <param name="defaultValue">Optional, default value when not present.</param>
    /// <returns>The value or default value</returns>
    public static string? GetChildValue(XElement? parentElement, string childName, string? defaultValue = null)
    {
        // A null parent or a missing child gives the default. Value joins all descendant text of
        // the child.
        var child = parentElement?.Element(childName);
        if (child != null)
            return child.Value;
        return defaultValue;
    }
    
    /// <summary>
    /// Get public, non-attributed properties.
    /// </summary>
    public static PropertyInfo[] GetPublicProperties(Type type)
    {
        // Keeps only instance properties that are both readable and writable. Attributes are read
        // with inherit set to false.
        return type
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetCustomAttributes(false).Any(a => a is XmlIgnoreAttribute) == false)
            .ToArray();
    }
}
