using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How a board cell is shown.
/// </summary>
[Serializable]
public class ProtoCellView : ProtoData
{
}
