/// <summary>
/// Lookups on a GameModifier array. GetModifier returns the first entry with a matching id or null,
/// and HasModifier tests that result; TrophiesEnabled is true only when no modifier's
/// ProtoGameModifier sets disablesTrophies, and true for an empty array.
/// </summary>
public static class GameModifierArrayExtensions {
	public static bool HasModifier(this GameModifier[] modifiers, string modifierId) {
		return GetModifier(modifiers, modifierId) != null;
	}

	public static GameModifier GetModifier(this GameModifier[] modifiers, string modifierId) {
		for (int i = 0; i < modifiers.Length; i++) {
			if (modifiers[i].id == modifierId) {
				return modifiers[i];
			}
		}

		return null;
	}

	public static bool TrophiesEnabled(this GameModifier[] modifiers)
	{
		bool enabled = true;
		for (var i = 0; i < modifiers.Length; i++)
		{
			var modifier = ProtoDatabase.Get<ProtoGameModifier>(modifiers[i].id);
			enabled &= !modifier.disablesTrophies;
		}
		return enabled;
	}
}
