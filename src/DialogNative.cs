/*
 * Shows a single-button native alert whose heading, body and button label come from localized
 * string references, optionally filled with replacement values. Both public overloads substitute a
 * default button label when none is given, then forward to one private method that resolves each
 * string with the same replacements and shows the alert.
 */
using JetBrains.Annotations;
using PaperPlaneTools;
using System;
using System.Collections.Generic;

public static class DialogNative
{
    /// <summary>
    /// Fallback button label, used whenever the caller's buttonOne reports no value.
    /// </summary>
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef buttonOneDefault = new ProtoDataRef("UI_Global_Ok");

    /*-----------------------------------------------*/
    // Call the spawn if theere is no replacements and if its a Single button Spawn
    /*-----------------------------------------------*/
    public static void Spawn(ProtoDataRef heading, ProtoDataRef info, Action callbackOne = null, ProtoDataRef buttonOne = new ProtoDataRef())
    {
        // When the caller leaves buttonOne at its parameter default and it reports no value, the
        // shared default label is used.
        if(!buttonOne.HasValue)
            buttonOne = buttonOneDefault;

        // Passes null replacements, which the private overload turns into an empty dictionary.
        Spawn(heading, info, callbackOne, buttonOne, null);
    }
    public static void Spawn(ProtoDataRef heading, ProtoDataRef info, Dictionary<string, object> replacements, Action callbackOne = null, ProtoDataRef buttonOne = new ProtoDataRef())
    {
        if (!buttonOne.HasValue)
            buttonOne = buttonOneDefault;

        Spawn(heading, info, callbackOne, buttonOne, replacements);
    }
    private static string GetString(ProtoDataRef stringRef, [CanBeNull]Dictionary<string, object> replacements)
    {
        ProtoLocalizedString localizedString = stringRef.Data<ProtoLocalizedString>();
        return localizedString.GetValueWithReplacements(replacements);
    }
    private static void Spawn(ProtoDataRef heading, ProtoDataRef info, Action callbackOne, ProtoDataRef buttonOne, [CanBeNull]Dictionary<string, object> replacements)
    {
        // An empty dictionary means GetString always receives a non-null set of replacements.
        if (replacements == null)
            replacements = new Dictionary<string, object>();

        // The positive button has no click handler, so callbackOne is attached only to dismissal.
        Alert alert = new Alert(GetString(heading, replacements), GetString(info, replacements)).SetPositiveButton(GetString(buttonOne, replacements), null);
        if (callbackOne != null) alert.SetOnDismiss(callbackOne);
        alert.Show();
    }
}
