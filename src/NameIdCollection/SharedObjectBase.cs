/*
 * Base for named objects with a string id that can write their public properties as XML attributes
 * and read them back. WriteXml turns each property into text, using invariant formats for
 * floating-point and date values, and SetPropertyValue parses that text back by property type.
 * ReadXmlAttributes and WriteXml call virtual collection hooks so derived types can add child
 * content inside the same element. Clone chains the two through an in-memory XML string, builds
 * the copy through a one-string constructor, and can run the Init hook afterwards.
 */
using System.Globalization;
using System.Reflection;
using System.Xml;

using SkiaSharp;

namespace ZenriVel.DotNetShared.NameIdCollection;

/// <summary>
/// Derived types need a public constructor taking one string id, because Clone creates copies
/// through Activator with a single string argument.
/// </summary>
[Obfuscation(Exclude = true)]
public abstract class SharedObjectBase
{
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// A null or empty id is replaced by a new GUID string, so every instance starts with a
    /// non-empty Id.
    /// </summary>
    protected SharedObjectBase(string newid)
    {
        Id = string.IsNullOrEmpty(newid) ? Guid.NewGuid().ToString() : newid;
    }

    /// <summary>
    /// Only the constructor and ResetId assign it, and both leave it non-empty.
    /// </summary>
    public string Id { get; private set; }

    /// <summary>
    /// Builds a fresh snapshot on each call; later changes to Id or Name do not reach an IdName
    /// taken earlier.
    /// </summary>
    public IdName AsIdName => new IdName(Id, Name);

    /// <summary>
    /// Round-trips this object through XML to produce a copy of the same runtime type. With cloneId
    /// false the copy gets a new GUID id; with cloneId true it shares this object's Id. Returns
    /// null if no matching element is read back or the created instance is not a SharedObjectBase.
    /// </summary>
    public SharedObjectBase? Clone(bool performInit = true, bool cloneId = false)
    {
        var properties = XmlUtils.GetPublicProperties(GetType());

        string xmlData;
        using (StringWriter writer = new StringWriter())
        {
            using (XmlWriter xmlWriter = XmlWriter.Create(writer))
            {
                // The result object exists only to satisfy WriteXml's signature; anything reported
                // into it while cloning is not looked at afterwards.
                var result = new ObnoLia();
                xmlWriter.WriteStartDocument();
                // The fixed tag marks the single element that the read loop below searches for.
                WriteXml(xmlWriter, "___CLONE___", properties, result);
                xmlWriter.WriteEndDocument();
            }
            xmlData = writer.ToString();
        }

        SharedObjectBase? newObject = null;
        using (StringReader stringReader = new StringReader(xmlData))
        {
            using (XmlReader reader = XmlReader.Create(stringReader))
            {
                while (reader.Read())
                {
                    // The reader sits on the start element here, so ReadXmlAttributes can read its
                    // attributes directly.
                    if (reader.IsStartElement("___CLONE___"))
                    {
                        // Passing null makes the constructor generate a new GUID.
                        var newId = cloneId ? Id : null;
                        if (Activator.CreateInstance(GetType(), newId) is SharedObjectBase newSetting)
                        {
                            newSetting.ReadXmlAttributes(reader, properties);
                            if (performInit)
                            {
                                newSetting.Init();
                            }
                            newObject = newSetting;
                        }
                        // Only the first matching element counts; the loop stops after it whether
                        // or not an instance was created.
                        break;
                    }
                }
            }
        }
        return newObject;
    }

    /// <summary>
    /// Replaces Id with a new GUID string and returns that new value.
    /// </summary>
    public string ResetId()
    {
        Id = Guid.NewGuid().ToString();
        return Id;
    }

    /// <summary>
    /// Expects the reader on the element's start tag. A missing or empty attribute leaves the
    /// property at the value the constructor gave it, which is also how null values written by
    /// WriteXml come back. Collections are read last, through the hook.
    /// </summary>
    public virtual void ReadXmlAttributes(XmlReader reader, PropertyInfo[] properties)
    {
        // read attributes
        foreach (var property in properties)
        {
            string? text = reader.GetAttribute(property.Name);
            if (!string.IsNullOrEmpty(text))
            {
                SetPropertyValue(property, text);
            }
        }

        ReadXmlCollections(reader);
    }

    /// <summary>
    /// Writes one element named xmlTag holding an id attribute and one attribute per property, then
    /// lets WriteXmlCollections add child content before the element closes. The order matters
    /// because XmlWriter accepts attributes only before any child content.
    /// </summary>
    public void WriteXml(XmlWriter writer, string xmlTag, PropertyInfo[] properties, ObnoLia result)
    {
        writer.WriteStartElement(xmlTag);
        writer.WriteAttributeString("id", Id);

        // write attributes
        foreach (var property in properties)
        {
            object value = property.GetValue(this, null);
            if (value == null)
            {
                // Null becomes an empty attribute, which ReadXmlAttributes skips when reading.
                writer.WriteAttributeString(property.Name, string.Empty);
            }
            else if (property.PropertyType == typeof(SKColor))
            {
                var newColor = (SKColor)value;
                // Written as hex text that SetPropertyValue parses back with SKColor.TryParse.
                writer.WriteAttributeString(property.Name, newColor.ToHexARGB());
            }
            else if (property.PropertyType == typeof(System.DateTime))
            {
                var dt = (DateTime)value;
                // The round-trip "o" format keeps the DateTimeKind, matching the RoundtripKind
                // parse on reading.
                writer.WriteAttributeString(property.Name, dt.ToString("o"));
            }
            else if (property.PropertyType == typeof(double))
            {
                var dbl = (double)value;
                // Invariant culture keeps the decimal separator a dot, matching the invariant
                // parse in SetPropertyValue.
                writer.WriteAttributeString(property.Name, dbl.ToString(CultureInfo.InvariantCulture));
            }
            else if (property.PropertyType == typeof(float))
            {
                var flt = (float)value;
                writer.WriteAttributeString(property.Name, flt.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                // All other types, including enums, ints and bools, use their own ToString.
                writer.WriteAttributeString(property.Name, value.ToString());
            }
        }

        WriteXmlCollections(writer, result);
        writer.WriteEndElement();
    }

    /// <summary>
    /// Hook for derived types to write child elements inside the element opened by WriteXml; the
    /// base writes nothing.
    /// </summary>
    public virtual void WriteXmlCollections(XmlWriter writer, ObnoLia result)
    {
    }

    /// <summary>
    /// Hook called at the end of ReadXmlAttributes; the base reads nothing and returns null.
    /// </summary>
    public virtual string? ReadXmlCollections(XmlReader reader)
    {
        return null;
    }

    /// <summary>
    /// Hook run on a clone after its attributes are read, when Clone is called with performInit
    /// true; the base does nothing.
    /// </summary>
    public virtual void Init()
    {
    }

    /// <summary>
    /// Returns Name, which is empty by default.
    /// </summary>
    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// Converts attribute text to the property's type and assigns it. In the numeric, bool,
    /// DateTime and SKColor branches, text that fails to parse leaves the property unchanged.
    /// </summary>
    protected void SetPropertyValue(PropertyInfo property, string attrValue)
    {
        if (property.PropertyType.IsEnum)
        {
            // Enum.Parse throws on text it cannot parse, unlike the TryParse branches below.
            property.SetValue(this, Enum.Parse(property.PropertyType, attrValue), null);
            return;
        }
        if (property.PropertyType == typeof(byte))
        {
            if (byte.TryParse(attrValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var resUint8))
            {
                property.SetValue(this, resUint8, null);
            }
        }
        else if (property.PropertyType == typeof(int))
        {
            if (int.TryParse(attrValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var resInt))
            {
                property.SetValue(this, resInt, null);
            }
        }
        else if (property.PropertyType == typeof(decimal))
        {
            if (decimal.TryParse(attrValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var resDec))
            {
                property.SetValue(this, resDec, null);
            }
        }
        else if (property.PropertyType == typeof(double))
        {
            if (double.TryParse(attrValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var resDbl))
            {
                property.SetValue(this, resDbl, null);
            }
        }
        else if (property.PropertyType == typeof(float))
        {
            if (float.TryParse(attrValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var resFlt))
            {
                property.SetValue(this, resFlt, null);
            }
        }
        else if (property.PropertyType == typeof(bool))
        {
            if (bool.TryParse(attrValue, out var resBool))
            {
                property.SetValue(this, resBool, null);
            }
        }
        else if (property.PropertyType == typeof(System.DateTime))
        {
            if (System.DateTime.TryParse(attrValue, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var resDatetime))
            {
                property.SetValue(this, resDatetime, null);
            }
        }
        else if (property.PropertyType == typeof(SKColor))
        {
            // Text shorter than eight characters is left-padded with zeros, e.g. "FF8800" becomes
            // "00FF8800", which SKColor.TryParse reads as alpha 00 followed by the red, green and
            // blue bytes.
            if (SKColor.TryParse(attrValue.PadLeft(8, '0'), out var skc))
            {
                property.SetValue(this, skc, null);
            }
        }
        else
        {
            // Any other type is assigned the raw string, which fits string properties.
            property.SetValue(this, attrValue, null);
        }
    }
}
