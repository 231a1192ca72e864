/*
 * Tutorial click catcher: a click on it raises the static Clicked event. eventCatcherEnabled
 * mirrors the active state of the catcher held by CanvasManager and reads false when no
 * CanvasManager exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TutorialEventCatcher : Spawnable, IPointerClickHandler
{
	public delegate void ClickedHandler();
	public static event ClickedHandler Clicked;

    public static UIGameElement currentUIGameElement = null;

    public static bool eventCatcherEnabled
    {
        get
        {
            if (CanvasManager.Instance != null)
                return CanvasManager.Instance.tutorialEventCatcher.gameObject.activeSelf;
            else return false;
        }
        set
        {
            CanvasManager.Instance.tutorialEventCatcher.gameObject.SetActive(value);
        }
    }

	public void OnPointerClick(PointerEventData eventData)
	{
		if (Clicked != null)
		{
			Clicked();
		}
	}
}
