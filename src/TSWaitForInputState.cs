/*
 * Polls every update and finishes once the player's ability input is aiming a super; the hold,
 * grace, suppressed and prepped states all count.
 */
using UnityEngine;

public class TSWaitForInputState : TutorialStep {
	/// <summary>
	/// Single option, and the switch below handles only this value.
	/// </summary>
	private enum InputState {
		AimingSuperAbility
	}

	[SerializeField]
	private InputState _inputState = InputState.AimingSuperAbility;

    public override void UpdateStep() {
		switch(_inputState) {
			case InputState.AimingSuperAbility: {
				Interaction.EAbilityState state = KTSingletonSpawned<Interaction>.inst.AbilityState.State;
                
				if(state == Interaction.EAbilityState.SuperHold ||
                    state == Interaction.EAbilityState.SuperGrace ||
                    state == Interaction.EAbilityState.Suppressed ||
                    state == Interaction.EAbilityState.SuperPrepped) {
					MarkFinished();
				}
				break;
			}
		}
    }
}
