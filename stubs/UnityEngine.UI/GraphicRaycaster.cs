// Stand-in for UnityEngine.UI.GraphicRaycaster: required on the UI canvas; pointer hits come from
// the host here, so it does nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class GraphicRaycaster : UIBehaviour
	{
	}
}
