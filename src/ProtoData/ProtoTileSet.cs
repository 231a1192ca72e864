using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tiles a map is drawn with.
/// </summary>
[Serializable]
public class ProtoTileSet : ProtoData
{
}
