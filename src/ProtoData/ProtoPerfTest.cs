using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A performance test setup.
/// </summary>
[Serializable]
public class ProtoPerfTest : ProtoData
{
}
