/*
 * Finds which of a character's status effects respond to a set of triggers. Each effect's proto
 * data is looked up by its id, and its trigger list is matched against the requested triggers. A
 * single-trigger overload wraps the value in a list and calls the list form.
 */
using System;
using System.Collections.Generic;

public static class ResolverTriggerHelper
{
	private delegate bool EffectTriggerActivateCheck(HeroState hero, ProtoStatusEffect.EffectTriggerRef triggerRef);

	private static Dictionary<ProtoStatusEffect.EffectTrigger, EffectTriggerActivateCheck> _triggerChecks;

	private static Dictionary<string, List<ProtoStatusEffect.EffectTrigger>> _triggerMap;

	public static List<StatusEffect> GetTriggeredEffectsForCharacter(CharacterState character, List<ProtoStatusEffect.EffectTrigger> effectsToTrigger)
	{
		// Creates the trigger-check dictionary on the first call only; the search below does not
		// read it.
		SetupTriggerChecks();
		List<StatusEffect> list = new List<StatusEffect>();
		if (character == null)
		{
			Debug.LogError("GetTriggeredEffectsForHero called on null hero");
			// A null character is logged and yields an empty list rather than throwing.
			return list;
		}
		foreach (StatusEffect statusEffect in character.statusEffects)
		{
			ProtoStatusEffect data = ProtoDatabase.Get<ProtoStatusEffect>(statusEffect.protoEffectId);
			foreach (ProtoStatusEffect.EffectTriggerRef trigger in data.triggers)
			{
				// An effect is added once per matching trigger entry. An effect whose data lists
				// two requested triggers, or the same trigger twice, appears twice in the result.
				if (effectsToTrigger.Contains(trigger.trigger))
				{
					list.Add(statusEffect);
				}
			}
		}
		return list;
	}

	public static List<StatusEffect> GetTriggeredEffectsForCharacter(CharacterState character, ProtoStatusEffect.EffectTrigger effectToTrigger)
	{
		List<ProtoStatusEffect.EffectTrigger> list = new List<ProtoStatusEffect.EffectTrigger>();
		list.Add(effectToTrigger);
		return GetTriggeredEffectsForCharacter(character, list);
	}

	private static void SetupTriggerChecks()
	{
		if (_triggerChecks == null)
		{
			_triggerChecks = new Dictionary<ProtoStatusEffect.EffectTrigger, EffectTriggerActivateCheck>();
		}
	}
}
