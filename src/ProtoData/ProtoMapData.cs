using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A map: its name and size. Its cells, start positions and the map of the active match are in
/// ProtoMapDataGrid.cs.
/// </summary>
[Serializable]
public partial class ProtoMapData : ProtoData
{
	public ProtoDataRef name;
	public AssetManagerRef eventImage;
	public AssetManagerRef eventOverlay;
	public int width;
	public int height;
}
