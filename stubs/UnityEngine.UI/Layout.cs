// Stand-in for the layout components of UnityEngine.UI (ContentSizeFitter, LayoutGroup,
// HorizontalOrVerticalLayoutGroup, VerticalLayoutGroup): the game only switches them on and off;
// nothing is laid out here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ContentSizeFitter : UIBehaviour
	{
	}

	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}
}
