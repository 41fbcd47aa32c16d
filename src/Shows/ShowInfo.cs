/*
 * Identifies a show by ID, display name and file path.
 */
namespace ZenriVel.DotNetShared.Shows;

public record ShowInfo(Guid Id, string Name, string Filepath);
