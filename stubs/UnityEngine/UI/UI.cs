// Stand-in for UnityEngine.UI (not Unity): graphics, text, buttons, sliders, input fields, scroll
// views and layout settings that keep the values the code gives them. Nothing is drawn: a graphic's
// mesh rebuild only hands it an empty VertexHelper. A Button runs onClick when clicked (the start's
// `tap` input); typing into an InputField is the start's `type` input.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class VertexHelper { }

	[RequireComponent(typeof(RectTransform))]
	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
		public Material material { get; set; }
		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		/// <summary>An active graphic rebuilds its mesh when what it shows changes.</summary>
		public virtual void SetVerticesDirty()
		{
			if (isActiveAndEnabled) UpdateGeometry();
		}

		protected virtual void UpdateGeometry() { OnPopulateMesh(new VertexHelper()); }
		protected virtual void OnPopulateMesh(VertexHelper toFill) { }
	}

	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		float _fillAmount = 1f;
		public Sprite sprite { get; set; }
		public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public class Text : MaskableGraphic
	{
		const int FontSize = 14;
		string _text = string.Empty;

		public string text
		{
			get { return _text; }
			set
			{
				if (_text == value) return;
				_text = value;
				SetVerticesDirty();
			}
		}

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			return new TextGenerationSettings { generationExtents = extents, fontSize = FontSize, scaleFactor = 1f };
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && interactable) onClick.Invoke();
		}
	}

	public class Slider : Selectable
	{
		float _value;
		/// <summary>Between 0 and 1.</summary>
		public float value { get { return _value; } set { _value = Mathf.Clamp01(value); } }
	}

	public class InputField : Selectable
	{
		public enum ContentType { Standard, Name, Custom }
		/// <summary>Gives the character to add for a typed one, or '\0' to drop it.</summary>
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);
		public class OnChangeEvent : UnityEvent<string> { }
		public class SubmitEvent : UnityEvent<string> { }

		string _text = string.Empty;
		public int characterLimit { get; set; }
		public ContentType contentType { get; set; }
		public OnValidateInput onValidateInput { get; set; }
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

		/// <summary>Cut to characterLimit (0: no limit); a change is told to onValueChanged.</summary>
		public string text
		{
			get { return _text; }
			set
			{
				value = value ?? string.Empty;
				if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
				if (_text == value) return;
				_text = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ScrollRect : MonoBehaviour
	{
		public Vector2 normalizedPosition { get; set; }
		public float horizontalNormalizedPosition { get { return normalizedPosition.x; } set { normalizedPosition = new Vector2(value, normalizedPosition.y); } }
		public float verticalNormalizedPosition { get { return normalizedPosition.y; } set { normalizedPosition = new Vector2(normalizedPosition.x, value); } }
		public Vector2 velocity { get; set; }
	}

	public class LayoutElement : MonoBehaviour
	{
		public bool ignoreLayout { get; set; }
		public virtual float preferredWidth { get; set; }
		public virtual float preferredHeight { get; set; }
	}

	public class HorizontalLayoutGroup : MonoBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
		public float spacing { get; set; }
	}

	/// <summary>
	/// Finds what the pointer hits under its canvas. With no screen geometry here, the hit is the
	/// object the pointer is over (the tapped one) when it lies under this raycaster.
	/// </summary>
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : MonoBehaviour
	{
		public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			GameObject over = eventData.pointerCurrentRaycast.gameObject;
			if (over != null && over.transform.IsChildOf(transform)) resultAppendList.Add(new RaycastResult { gameObject = over });
		}
	}
}

namespace UnityEngine
{
	public class RectOffset
	{
		public int left { get; set; }
	}

	public struct TextGenerationSettings
	{
		public Vector2 generationExtents;
		public int fontSize;
		public float scaleFactor;
	}

	/// <summary>No fonts here: a glyph is taken as half the font size wide and a line as the font size high.</summary>
	public class TextGenerator
	{
		public float GetPreferredHeight(string str, TextGenerationSettings settings)
		{
			float glyphWidth = settings.fontSize * 0.5f;
			int perLine = settings.generationExtents.x > 0 ? Mathf.Max(1, (int)(settings.generationExtents.x / glyphWidth)) : int.MaxValue;
			int lines = 0;
			foreach (string line in (str ?? string.Empty).Split('\n')) lines += Mathf.Max(1, Mathf.CeilToInt((float)line.Length / perLine));
			return lines * settings.fontSize;
		}
	}
}
