/*
 * A scroller cell that shows a trophy count and highlights itself when selected. On click it
 * reports its count to the callback given in Init, and a click before Init only logs an error.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementTrophyCountListItem : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView {

	[SerializeField]
	private Label _textCountName;
	[SerializeField]
	private Button _buttonSelect;

	[SerializeField]
	private Image _selectedBackground;

	private int trophyValue;

	private Action<int> _onClickCallback;


	public override void OnCreate()
	{
		base.OnCreate();
		_buttonSelect.onClick.AddListener(OnClickSelect);
	}

	void OnClickSelect() {
		if(_onClickCallback != null) {
			_onClickCallback(trophyValue);
		}else {
			Debug.LogError("Missing a click callback... that's odd");
		}
	}

	public void Init(int numTrophies, bool selected, Action<int> onClickCallback) {
		trophyValue = numTrophies;
		_onClickCallback = onClickCallback;
		_textCountName.SetNum(numTrophies);
		// Selection only toggles the background; the cell keeps no selection state of its own.
		_selectedBackground.gameObject.SetActive(selected);
	}
}
