using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A UI element of the match screen.
/// </summary>
[Serializable]
public class ProtoUIGameElement : ProtoData
{
}
