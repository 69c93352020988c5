/*
 * Declares a contract for a container that stacks UIComponents with Push and Pop and reports its
 * bounds.
 */
using IxnoNix.Core;
namespace BeatEmUpGame.UI
{
	// ____________________________________________________________________________________
	public interface IUIContainer
	{
		void Push(UIComponent component);
		void Pop();
		Rectangle GetBounds();
		UIComponent TopComponent { get; }
	}
}
