// Stand-in for UnityEngine.UI.Text: the engine's plain text graphic; it holds its string.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField]
		private string m_Text = string.Empty;

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}
}
