// Stand-in for UnityEngine.UI.InputField: holds the entered text. There is no keyboard: the host
// types by setting text and then invoking onEndEdit with it, as the end of an edit does.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[SerializeField]
		private string m_Text = string.Empty;
		[SerializeField]
		private Graphic m_Placeholder;
		[SerializeField]
		private SubmitEvent m_OnEndEdit = new SubmitEvent();
		private bool m_WasCanceled;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		public Graphic placeholder
		{
			get { return m_Placeholder; }
		}

		public SubmitEvent onEndEdit
		{
			get { return m_OnEndEdit; }
		}

		/// <summary>
		/// True when the last edit was ended by cancelling; a host that types never cancels.
		/// </summary>
		public bool wasCanceled
		{
			get { return m_WasCanceled; }
		}
	}
}
