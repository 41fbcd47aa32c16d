/*
 * Lets an item report through CanHide whether it may be hidden.
 */
namespace ZenriVel.DotNetShared.TreeViewAdvModel;

public interface IHideable
{
	bool CanHide {get;}
}
