// Stand-in for UnityEngine.UI.Mask: the game only looks for its presence; nothing is clipped.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Mask : UIBehaviour
	{
	}
}
