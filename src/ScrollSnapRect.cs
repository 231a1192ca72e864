using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A horizontal scroll view that snaps to whole pages: the children of content, side by side,
/// each one page wide. PageChanged tells the new page and whether it was reached at once. Pages
/// off screen are culled (inactive) once the content comes to rest.
/// </summary>
public class ScrollSnapRect : MonoBehaviour
{
	public RectTransform content;
	public float pageWidth = 1080f;
	public float lerpTime = 0.25f;

	public event Action<int, bool> PageChanged;

	private Tween tween;

	public int CurrentPage { get; private set; }
	public bool IsMoving { get; private set; }

	public List<RectTransform> Pages
	{
		get
		{
			var pages = new List<RectTransform>();
			foreach (Transform child in content)
			{
				pages.Add(child as RectTransform);
			}
			return pages;
		}
	}

	/// <summary>Moves to the page at once.</summary>
	public void SetPage(int page)
	{
		page = ClampPage(page);
		if (tween != null)
		{
			tween.Kill();
		}
		IsMoving = false;
		CurrentPage = page;
		content.anchoredPosition = new Vector2(-page * pageWidth, 0f);
		Cull();
		if (PageChanged != null)
		{
			PageChanged(page, true);
		}
	}

	/// <summary>Scrolls to the page over lerpTime.</summary>
	public void LerpToPage(int page)
	{
		page = ClampPage(page);
		int from = CurrentPage;
		CurrentPage = page;
		IsMoving = true;
		List<RectTransform> pages = Pages;
		for (int i = 0; i < pages.Count; i++)
		{
			pages[i].gameObject.SetActive(i == page || i == from);
		}
		if (tween != null)
		{
			tween.Kill();
		}
		tween = content.DOAnchorPos(new Vector2(-page * pageWidth, 0f), lerpTime).OnComplete(() =>
		{
			IsMoving = false;
			Cull();
		});
		if (PageChanged != null)
		{
			PageChanged(page, false);
		}
	}

	private int ClampPage(int page)
	{
		return Mathf.Clamp(page, 0, Mathf.Max(0, content.childCount - 1));
	}

	private void Cull()
	{
		List<RectTransform> pages = Pages;
		for (int i = 0; i < pages.Count; i++)
		{
			pages[i].gameObject.SetActive(i == CurrentPage);
		}
	}
}
