using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The AI settings a bot plays a hero with.
/// </summary>
[Serializable]
public class ProtoCharacterAI : ProtoData
{
}
