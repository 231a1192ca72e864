// Stand-in for the EnhancedScroller library (EnhancedUI.EnhancedScroller), not the library: a
// vertical list that asks its delegate for the number of cells, each cell's size and each cell's
// view, and keeps only the cells in view spawned. Its cell views are the game's own pooled
// objects (PoolObject), spawned through PoolsManager, so it is compiled into Game.csproj.
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
	public delegate void ScrollerScrolledDelegate(EnhancedScroller scroller, Vector2 val, float scrollPosition);

	public interface IEnhancedScrollerDelegate
	{
		int GetNumberOfCells(EnhancedScroller scroller);
		float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
		EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
	}

	/// <summary>A cell of the list: a pooled object told its data and cell index.</summary>
	public class EnhancedScrollerCellView : PoolObject
	{
		public int dataIndex;
		public int cellIndex;
	}

	public class EnhancedScroller : MonoBehaviour
	{
		public enum TweenType
		{
			immediate,
			linear,
			easeInOutQuad,
		}

		/// <summary>The parent of the cell views; the scroller itself if not set.</summary>
		public RectTransform container;
		public float spacing;

		public ScrollerScrolledDelegate scrollerScrolled;

		private IEnhancedScrollerDelegate _delegate;
		private readonly List<float> sizes = new List<float>();
		private readonly List<float> offsets = new List<float>();
		private readonly Dictionary<int, EnhancedScrollerCellView> visible = new Dictionary<int, EnhancedScrollerCellView>();
		private float scrollPosition;
		private Tween tween;

		public IEnhancedScrollerDelegate Delegate
		{
			get { return _delegate; }
			set { _delegate = value; }
		}

		public int NumberOfCells { get { return sizes.Count; } }

		/// <summary>First and last data index in view (-1 with no cells).</summary>
		public int StartCellViewIndex { get; private set; } = -1;
		public int EndCellViewIndex { get; private set; } = -1;

		/// <summary>The visible height; a scroller with no height shows a screen's worth.</summary>
		public float ViewportSize
		{
			get
			{
				var rt = transform as RectTransform;
				float h = rt != null ? rt.rect.height : 0f;
				return h > 0f ? h : Screen.height;
			}
		}

		public float ScrollSize
		{
			get
			{
				int n = sizes.Count;
				float content = n == 0 ? 0f : offsets[n - 1] + sizes[n - 1];
				return Mathf.Max(0f, content - ViewportSize);
			}
		}

		public float ScrollPosition
		{
			get { return scrollPosition; }
			set
			{
				scrollPosition = Mathf.Clamp(value, 0f, ScrollSize);
				RefreshVisible();
				if (scrollerScrolled != null)
				{
					scrollerScrolled(this, new Vector2(0f, ScrollSize > 0f ? 1f - scrollPosition / ScrollSize : 1f), scrollPosition);
				}
			}
		}

		/// <summary>Asks the delegate again for every cell; resetScrollPosition false keeps the position.</summary>
		public void ReloadData(bool resetScrollPosition = true)
		{
			foreach (EnhancedScrollerCellView cell in visible.Values)
			{
				if (cell != null)
				{
					cell.Kill();
				}
			}
			visible.Clear();
			sizes.Clear();
			offsets.Clear();
			int count = _delegate != null ? _delegate.GetNumberOfCells(this) : 0;
			float offset = 0f;
			for (int i = 0; i < count; i++)
			{
				float size = _delegate.GetCellViewSize(this, i);
				offsets.Add(offset);
				sizes.Add(size);
				offset += size + spacing;
			}
			ScrollPosition = resetScrollPosition ? 0f : scrollPosition;
		}

		/// <summary>Spawns a cell view under the container: the prefab given, else the one named after T.</summary>
		public T GetCellView<T>(Action<T> init = null) where T : EnhancedScrollerCellView
		{
			return GetCellView<T>(new AssetManagerRef(typeof(T).Name), init);
		}

		public T GetCellView<T>(AssetManagerRef prefab, Action<T> init) where T : EnhancedScrollerCellView
		{
			PoolRef<T> cell = PoolsManager.Instance.Spawn<T>(prefab, init, container != null ? container : transform);
			return cell != null ? cell.poolObject : null;
		}

		/// <summary>Scrolls so that the cell sits at scrollerOffset (0 top, 1 bottom) of the view.</summary>
		public void JumpToDataIndex(int dataIndex, float scrollerOffset = 0f, float cellOffset = 0f, bool useSpacing = true, TweenType tweenType = TweenType.immediate, float tweenTime = 0f)
		{
			if (sizes.Count == 0)
			{
				return;
			}
			dataIndex = Mathf.Clamp(dataIndex, 0, sizes.Count - 1);
			float position = offsets[dataIndex] - (useSpacing ? spacing : 0f) + sizes[dataIndex] * cellOffset - ViewportSize * scrollerOffset;
			ScrollTo(position, tweenType, tweenTime);
		}

		public void JumpToScrollPct(float pct)
		{
			ScrollTo(ScrollSize * Mathf.Clamp01(pct), TweenType.immediate, 0f);
		}

		private void ScrollTo(float position, TweenType tweenType, float tweenTime)
		{
			if (tween != null)
			{
				tween.Kill();
				tween = null;
			}
			if (tweenType == TweenType.immediate || tweenTime <= 0f)
			{
				ScrollPosition = position;
				return;
			}
			tween = DOTween.To(() => scrollPosition, p => ScrollPosition = p, position, tweenTime);
		}

		/// <summary>Despawns the cells that left the view and asks for those that came into it.</summary>
		private void RefreshVisible()
		{
			int start = -1, end = -1;
			float top = scrollPosition, bottom = scrollPosition + ViewportSize;
			for (int i = 0; i < sizes.Count; i++)
			{
				if (offsets[i] + sizes[i] >= top && offsets[i] <= bottom)
				{
					if (start < 0)
					{
						start = i;
					}
					end = i;
				}
			}
			StartCellViewIndex = start;
			EndCellViewIndex = end;

			foreach (int index in new List<int>(visible.Keys))
			{
				if (index < start || index > end)
				{
					if (visible[index] != null)
					{
						visible[index].Kill();
					}
					visible.Remove(index);
				}
			}
			for (int i = start; i >= 0 && i <= end; i++)
			{
				if (visible.ContainsKey(i) || _delegate == null)
				{
					continue;
				}
				EnhancedScrollerCellView cell = _delegate.GetCellView(this, i, i);
				if (cell == null)
				{
					continue;
				}
				cell.dataIndex = i;
				cell.cellIndex = i;
				visible[i] = cell;
			}
			foreach (KeyValuePair<int, EnhancedScrollerCellView> cell in visible)
			{
				var rt = cell.Value != null ? cell.Value.transform as RectTransform : null;
				if (rt != null)
				{
					rt.anchoredPosition = new Vector2(0f, scrollPosition - offsets[cell.Key]);
					rt.sizeDelta = new Vector2(rt.sizeDelta.x, sizes[cell.Key]);
				}
			}
		}
	}
}
