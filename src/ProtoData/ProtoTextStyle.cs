using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A text style.
/// </summary>
[Serializable]
public class ProtoTextStyle : ProtoData
{
}
