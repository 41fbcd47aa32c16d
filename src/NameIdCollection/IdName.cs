/*
 * Immutable pair of an identifier and a name, both fixed when constructed.
 */
namespace ZenriVel.DotNetShared.NameIdCollection;

public class IdName(string id, string name)
{
    public string Id { get; } = id;

    public string Name { get; } = name;
}
