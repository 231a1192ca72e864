/*
 * Raycaster that, while the tutorial catcher is enabled, drops the first hit whenever the second
 * hit is the current tutorial element or its button, so that element gets the pointer event
 * instead. It raises ScreenPress after every raycast, hit or not.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

public class TutorialGraphicRaycaster : GraphicRaycaster
{
	public delegate void ScreenPressHandler();
	public static event ScreenPressHandler ScreenPress;

	public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
	{
		base.Raycast(eventData, resultAppendList);
		
		if (resultAppendList.Count > 1)
		{
			if (TutorialEventCatcher.eventCatcherEnabled)
			{
				if (TutorialEventCatcher.currentUIGameElement != null)
				{
					UIGameElement currentElement = TutorialEventCatcher.currentUIGameElement;
					GameObject target = currentElement.button != null ? currentElement.button.gameObject : currentElement.gameObject;

					if (resultAppendList[1].gameObject == target)
					{
						resultAppendList.RemoveAt(0);
					}
				}
			}
		}

		if (ScreenPress != null)
		{
			ScreenPress();
		}
	}
}
