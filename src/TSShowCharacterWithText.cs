/*
 * Tutorial step that shows a character's localized message at a configured position, optionally
 * with a tap-to-continue prompt, and then finishes at once without waiting for the player.
 */
using UnityEngine;

public class TSShowCharacterWithText : TutorialStep {

    [RequiredProtoDataType( typeof( ProtoCharacter ) ) ][SerializeField]
    private ProtoDataRef _character;
    [SerializeField]
    private TutorialMessage.Position _position;
    [SerializeField]
    private bool _showTapToContinue;

    [RequiredProtoDataType( typeof( ProtoLocalizedString ) )][HideInInspector][SerializeField]
    private ProtoDataRef _localizedText = new ProtoDataRef( string.Empty );

    protected override void OnStarted() {

        TutorialMessage.ShowCharacterWithText( _character.Data<ProtoCharacter>(), _localizedText, _position, _showTapToContinue );
        MarkFinished();
    }
}
