// Stand-in for the Unity engine's UI module (UnityEngine.UI): plain replacement so the game's scripts
// run without Unity. Graphics keep their state; nothing is drawn.

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		Color m_Color = Color.white;

		public Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		// This object's transform when it is a RectTransform, else null.
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Image : Graphic
	{
		Sprite m_Sprite;
		Sprite m_OverrideSprite;

		public float fillAmount { get; set; } = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		// Reads back the sprite when no override is set, as in Unity.
		public Sprite overrideSprite
		{
			get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
			set { m_OverrideSprite = value; }
		}
	}

	public class Text : Graphic
	{
		string m_Text = "";
		int m_FontSize = 14;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value; }
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set { m_FontSize = value; }
		}
	}

	public class Button : MonoBehaviour { }

	public class Slider : MonoBehaviour { }

	public class ScrollRect : MonoBehaviour
	{
		RectTransform m_Content;

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}
	}
}
