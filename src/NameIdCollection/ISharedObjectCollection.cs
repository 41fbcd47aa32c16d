/*
 * Contract for an XML-backed collection that reads objects from an XmlReader, loads asynchronously
 * with progress, clears, initializes, and saves into an ObnoLia result.
 */
using System.Xml;

namespace ZenriVel.DotNetShared.NameIdCollection;

public interface ISharedObjectCollection
{
    string XmlTag { get; }

    DateTime LastWriteTimeUtc { get; }

    string? FileName { get; set; }

    void ReadXmlObject(XmlReader reader);

    void Clear();

    void InitCollection(IProgress<int>? progress);

    Task<string>? LoadAsync(IProgress<int>? progress, CancellationToken cancellationToken);

    void Save(ObnoLia result);
}
