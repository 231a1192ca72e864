using System;

/// <summary>
/// Base of every game data record. Records are found by id through ProtoDatabase.
/// </summary>
[Serializable]
public class ProtoData
{
	public string id;
}
