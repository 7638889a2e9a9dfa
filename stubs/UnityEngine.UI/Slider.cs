// Stand-in for UnityEngine.UI.Slider: holds a value clamped to its range (0..1, the engine's
// default) and raises onValueChanged when it changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField]
		private float m_MinValue = 0f;
		[SerializeField]
		private float m_MaxValue = 1f;
		[SerializeField]
		private float m_Value;
		[SerializeField]
		private SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged
		{
			get { return m_OnValueChanged; }
		}

		public virtual float value
		{
			get { return m_Value; }
			set
			{
				float newValue = Mathf.Clamp(value, m_MinValue, m_MaxValue);
				if (m_Value == newValue)
				{
					return;
				}
				m_Value = newValue;
				m_OnValueChanged.Invoke(newValue);
			}
		}
	}
}
