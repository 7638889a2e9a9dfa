// Stand-in for TMPro.TextMeshProUGUI (TextMesh Pro before 1.0, when it derived straight from
// MaskableGraphic): holds the text and its styling. There is no geometry: textInfo lists the
// text's characters and links (see TMP_TextInfo).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TextMeshProUGUI : MaskableGraphic
	{
		[SerializeField]
		private string m_text = string.Empty;
		[SerializeField]
		private TextMeshProFont m_fontAsset;
		[SerializeField]
		private float m_fontSizeMin = 18f;
		[SerializeField]
		private float m_fontSizeMax = 72f;
		[SerializeField]
		private Color32 m_outlineColor = new Color32(0, 0, 0, 255);
		[SerializeField]
		private float m_outlineWidth;
		private TMP_TextInfo m_textInfo = new TMP_TextInfo();
		private string m_textInfoOf = string.Empty;

		public string text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		public TextMeshProFont font
		{
			get { return m_fontAsset; }
			set { m_fontAsset = value; }
		}

		public float fontSizeMin
		{
			get { return m_fontSizeMin; }
			set { m_fontSizeMin = value; }
		}

		public float fontSizeMax
		{
			get { return m_fontSizeMax; }
			set { m_fontSizeMax = value; }
		}

		public Color32 outlineColor
		{
			get { return m_outlineColor; }
			set { m_outlineColor = value; }
		}

		public float outlineWidth
		{
			get { return m_outlineWidth; }
			set { m_outlineWidth = value; }
		}

		public TMP_TextInfo textInfo
		{
			get
			{
				// Laid out when first asked for after the text changed.
				if (m_textInfoOf != m_text)
				{
					m_textInfo = TMP_TextInfo.Parse(m_text);
					m_textInfoOf = m_text;
				}
				return m_textInfo;
			}
		}

		/// <summary>
		/// Would regenerate the text mesh; there is no mesh here.
		/// </summary>
		public void Rebuild(CanvasUpdate update)
		{
		}
	}
}
