// Stand-in for Rewired's UI namespace (Rewired.UI), which the game imports; the pointer source type of Rewired's UI modules.
namespace Rewired.UI
{
	public interface IMouseInputSource { }
}
