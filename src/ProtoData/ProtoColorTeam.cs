using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Team colours.
/// </summary>
[Serializable]
public class ProtoColorTeam : ProtoData
{
}
