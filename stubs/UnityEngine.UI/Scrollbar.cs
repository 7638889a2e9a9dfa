// Stand-in for UnityEngine.UI.Scrollbar: the game only shows or hides it.
namespace UnityEngine.UI
{
	public class Scrollbar : Selectable
	{
	}
}
