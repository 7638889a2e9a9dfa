// Stand-in for UnityEngine.UI.ToggleGroup: keeps at most one member Toggle on, and, unless
// allowSwitchOff, one always on once any has been.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ToggleGroup : UIBehaviour
	{
		private List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff { get; set; }

		internal void RegisterToggle(Toggle toggle)
		{
			if (!m_Toggles.Contains(toggle))
			{
				m_Toggles.Add(toggle);
			}
		}

		internal void UnregisterToggle(Toggle toggle)
		{
			m_Toggles.Remove(toggle);
		}

		internal void NotifyToggleOn(Toggle toggle)
		{
			Toggle[] toggles = m_Toggles.ToArray();
			for (int i = 0; i < toggles.Length; i++)
			{
				if (toggles[i] != toggle)
				{
					toggles[i].isOn = false;
				}
			}
		}

		internal bool AnyTogglesOn()
		{
			for (int i = 0; i < m_Toggles.Count; i++)
			{
				if (m_Toggles[i].isOn)
				{
					return true;
				}
			}
			return false;
		}
	}
}
