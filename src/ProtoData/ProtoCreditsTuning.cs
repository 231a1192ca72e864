using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The credits, section by section.
/// </summary>
[Serializable]
public class ProtoCreditsTuning : ProtoData
{
	[Serializable]
	public class Section
	{
		public string title;
		public string[] entries = new string[0];
	}

	public Section[] sections = new Section[0];
}
