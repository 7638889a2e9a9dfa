// Stand-in for UnityEngine.UI.RawImage: a graphic that shows a texture.
namespace UnityEngine.UI
{
	public class RawImage : MaskableGraphic
	{
		[SerializeField]
		private Texture m_Texture;

		public Texture texture
		{
			get { return m_Texture; }
			set { m_Texture = value; }
		}
	}
}
