using System.Collections;

public class TSEnterPlayerName : TutorialStep {

    protected override void OnStarted() {

        //
        // Spawn Name Entry Dialog
        //
        DialogManager.SpawnDialog<DialogNameEnter>( ( dne ) => {
            LoadScreen.FadeOut();
        } );

        //
        // Wait for Dialog to close
        //
        StartCoroutine( CheckForUserName() );
    }

    /// <summary>
    /// Waits one frame for the dialog to appear. The event catcher stays off while any dialog is
    /// open, not just the name dialog.
    /// </summary>
    private IEnumerator CheckForUserName() {

        //
        // Wait for dialogs to close. ( Frame 1, Waiting on the tutorial player to close their own way )
        //
        yield return null;

        TutorialEventCatcher.eventCatcherEnabled = false;

        while( DialogManager.currentDialogs.Count > 0 ) {
            yield return null;
        }

        TutorialEventCatcher.eventCatcherEnabled = true;

        MarkFinished();
    }
}
