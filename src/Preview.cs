/*
 * Component that also runs in the editor and holds lists of GameObject asset references plus a
 * serialized index; previewSets starts with one empty list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[SelectionBase]
public class Preview : MonoBehaviour
{
	[SerializeField]
	private int previewIndex = 0;
	public int PreviewIndex
	{
		get{ return previewIndex; }
	}

	[Serializable]
	public class PreviewList
	{
		[RequiredAssetManagerType(typeof(GameObject), true)]
		public List<AssetManagerRef> previewAssets = new List<AssetManagerRef>();
	}

	public List<PreviewList> previewSets = new List<PreviewList>()
	{
		new PreviewList()
	};
}
