// Stand-in for UnityEngine.RectTransform, RectTransformUtility, Canvas, CanvasGroup and TouchScreenKeyboard
// (not Unity): a UI object's rectangle from its anchors, size and pivot inside its parent's rectangle
// (a root canvas fills the screen). No layout pass runs. UI canvases draw over the screen, so a UI
// object's world space is screen space (the match camera projects in Assets.cs). The on-screen
// keyboard is filled and finished by the start's input (`type`).
using System;

namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public enum Edge { Left, Right, Top, Bottom }
		public enum Axis { Horizontal, Vertical }

		public delegate void ReapplyDrivenProperties(RectTransform driven);
		/// <summary>Raised when a layout drives a rectangle; no layout runs here, so it is never raised.</summary>
		public static event ReapplyDrivenProperties reapplyDrivenProperties;

		Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		// Changing the anchors or the pivot keeps anchoredPosition, so the object moves.
		public Vector2 anchorMin { get { return _anchorMin; } set { Vector2 p = anchoredPosition; _anchorMin = value; anchoredPosition = p; } }
		public Vector2 anchorMax { get { return _anchorMax; } set { Vector2 p = anchoredPosition; _anchorMax = value; anchoredPosition = p; } }
		public Vector2 pivot { get { return _pivot; } set { Vector2 p = anchoredPosition; _pivot = value; anchoredPosition = p; } }

		Rect? parentRect { get { return (parent as RectTransform)?.rect; } }

		public Rect rect
		{
			get
			{
				Vector2 size = sizeDelta;
				if (parentRect is Rect p) size += Vector2.Scale(_anchorMax - _anchorMin, p.size);
				else if (GetComponent<Canvas>() != null) size = new Vector2(Screen.width, Screen.height);
				return new Rect(-Vector2.Scale(_pivot, size), size);
			}
		}

		/// <summary>The pivot's place relative to the anchors' reference point in the parent's rectangle.</summary>
		public Vector2 anchoredPosition
		{
			get { return (Vector2)localPosition - AnchorReference(); }
			set { Vector2 p = AnchorReference() + value; localPosition = new Vector3(p.x, p.y, localPosition.z); }
		}

		Vector2 AnchorReference()
		{
			if (!(parentRect is Rect p)) return Vector2.zero;
			return p.min + Vector2.Scale(_anchorMin + Vector2.Scale(_anchorMax - _anchorMin, _pivot), p.size);
		}

		/// <summary>The lower left corner's offset from the lower left anchor.</summary>
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, _pivot); }
			set
			{
				Vector2 d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += Vector2.Scale(d, Vector2.one - _pivot);
			}
		}

		/// <summary>The upper right corner's offset from the upper right anchor.</summary>
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - _pivot); }
			set
			{
				Vector2 d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += Vector2.Scale(d, _pivot);
			}
		}

		/// <summary>Anchors the object to one edge of its parent, inset from it, with the given size along that axis.</summary>
		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
			bool far = edge == Edge.Top || edge == Edge.Right;
			Vector2 min = _anchorMin, max = _anchorMax, delta = sizeDelta;
			min[axis] = max[axis] = far ? 1f : 0f;
			delta[axis] = size;
			anchorMin = min;
			anchorMax = max;
			sizeDelta = delta;
			Vector2 position = anchoredPosition;
			position[axis] = far ? -inset - size * (1f - _pivot[axis]) : inset + size * _pivot[axis];
			anchoredPosition = position;
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			Vector2 delta = sizeDelta;
			delta[i] = size - (parentRect is Rect p ? p.size[i] * (_anchorMax[i] - _anchorMin[i]) : 0f);
			sizeDelta = delta;
		}

		/// <summary>Lower left, upper left, upper right, lower right, in world space.</summary>
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
		}

		internal void CopyTo(RectTransform other)
		{
			other._anchorMin = _anchorMin;
			other._anchorMax = _anchorMax;
			other._pivot = _pivot;
			other.sizeDelta = sizeDelta;
		}
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return worldPoint; }

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = rect.InverseTransformPoint(screenPoint);
			return true;
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		public float scaleFactor { get; set; } = 1f;
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}

	public enum TouchScreenKeyboardType { Default }

	public class TouchScreenKeyboard
	{
		/// <summary>The keyboard on the screen: the last one opened, until it is done.</summary>
		public static TouchScreenKeyboard shown { get; private set; }

		public string text { get; set; }
		public bool done { get; private set; }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default)
		{
			return shown = new TouchScreenKeyboard { text = text };
		}

		/// <summary>The user types the text and presses Done: the keyboard closes.</summary>
		public void Finish(string typed)
		{
			text = typed;
			done = true;
			shown = null;
		}
	}
}
