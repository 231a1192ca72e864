/*
 * Lists the heroes an event lets the current account pick, sorted, and hands the chosen one back
 * through a callback before closing. Spawn opens the dialog and stores the callback and event
 * through InitInternal; OnSpawnStart reads that event, so it depends on that step having run, then
 * spawns one ElementChooseHero per hero wired to ChooseHero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

[HardcodedScriptIsPrefabName]
public class DialogChooseHero : DialogBase
{
    [SerializeField] private Preview listRoot = null;

    private Action<ProtoCharacter> selectCallback = null;
    private MetaEvent me;

    public override void OnCreate()
    {
        base.OnCreate();

        SpawnStart += OnSpawnStart;
    }

    private void OnSpawnStart()
    {
        List<string> displayedHeroes = me.FilterAllowedCharacters(ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account);
        
        // Localized names are resolved once here so the sort comparer only does dictionary
        // lookups.
        Dictionary<string, string> names = new Dictionary<string, string>();
        foreach (string s in displayedHeroes)
        {
            names[s] = ProtoDatabase.Get<ProtoCharacter>(s).name.Data<ProtoLocalizedString>().GetValue();
        }
        
        // Orders by rarity value ascending, then by localized name.
        displayedHeroes.Sort((string xId, string yId) =>
        {
            bool x = displayedHeroes.Contains(xId);
            bool y = displayedHeroes.Contains(yId);

            if (x != y)
                return y.CompareTo(x);
            
            ProtoCharacter xChar = ProtoDatabase.Get<ProtoCharacter>(xId);
            ProtoCharacter yChar = ProtoDatabase.Get<ProtoCharacter>(yId);
            
            if(xChar.rarity != yChar.rarity)
                return xChar.rarity.CompareTo(yChar.rarity);
            
            return names[xId].CompareTo(names[yId]);
        });

        for (int i = 0; i < displayedHeroes.Count; ++i)
        {
            // Copied into a loop-local so each spawn callback captures its own hero id.
            string heroId = displayedHeroes[i];
            this.SpawnChild<ElementChooseHero>(listRoot, (ElementChooseHero ech) =>
            {
                ech.Init(new ProtoDataRef(heroId), ChooseHero, displayedHeroes.Contains(heroId));
            });
        }
    }

    public void ChooseHero(ProtoCharacter protoCharacter)
    {
        // The callback runs before Close, so the caller gets the choice while the dialog is still
        // open.
        selectCallback(protoCharacter);
        Close();
    }

    /// <summary>
    /// Blocks closing while a tutorial sequence is active.
    /// </summary>
    public override bool CanClose()
    {
        return !TutorialSequenceManager.Active;
    }

    private void InitInternal(Action<ProtoCharacter> selectCallback, MetaEvent me)
    {
        this.selectCallback = selectCallback;
        this.me = me;
    }

    public static void Spawn(Action<ProtoCharacter> selectCallback, MetaEvent me, Action closeCallback = null)
    {
        DialogManager.SpawnDialog<DialogChooseHero>((DialogChooseHero dialog) =>
        {
            dialog.InitInternal(selectCallback, me);
            dialog.CloseAction += closeCallback;
        });
    }
}
