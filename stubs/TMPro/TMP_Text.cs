// Stand-in for TextMesh Pro (TMPro): a text label; it keeps what it shows so the start can print it.
using UnityEngine;

namespace TMPro
{
	public class TMP_Text : MonoBehaviour
	{
		[SerializeField] private string m_text = string.Empty;
		[SerializeField] private Color m_fontColor = Color.white;

		public string text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		public Color color
		{
			get { return m_fontColor; }
			set { m_fontColor = value; }
		}

		public float alpha
		{
			get { return m_fontColor.a; }
			set { m_fontColor.a = value; }
		}

		/// <summary>
		/// How many characters of the text are shown; a typewriter raises it as it reveals the text.
		/// </summary>
		public int maxVisibleCharacters { get; set; } = 99999;

		public void SetText(string sourceText)
		{
			text = sourceText;
		}
	}
}
