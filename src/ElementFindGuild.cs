/*
 * Shows a guild search panel that lists guilds as pooled entry elements. Each spawn resets the
 * remembered search text, hides the subtitle and requests recommended guilds. The search button
 * sends a name search only when the input text has changed, and falls back to recommended guilds
 * when the text is empty. Both success callbacks clear the old entries under the results preview
 * and spawn one ElementFindGuildEntry per guild, but only while the panel is active. Recommended
 * results are sorted by member count and show the subtitle, while name search results hide it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementFindGuild : PoolObject {
    [SerializeField]
    private InputField inputFieldFindGuild;

    [SerializeField]
    private ButtonKillteam buttonSearch;

    [SerializeField]
    private Preview previewSearchResults;

    [SerializeField]
    private Label labelSubtitle;

    /// <summary>
    /// Last text sent to the server, which OnClickSearch compares against to skip repeated
    /// identical searches; cleared on each spawn.
    /// </summary>
    private string lastSearchText = string.Empty;

    public override void OnCreate( ) {
        base.OnCreate( );
        buttonSearch.onClick.AddListener( OnClickSearch );
        // Custom content type lets the onValidateInput character filter below decide which
        // characters are allowed.
        inputFieldFindGuild.contentType = InputField.ContentType.Custom;
        inputFieldFindGuild.onValidateInput += InputFieldConstraints.ValidateChar;
        inputFieldFindGuild.characterLimit = InputFieldConstraints.maxCharactersGuildName;
        SpawnStart += OnSpawnStart;
        SpawnDone += OnSpawnDone;
    }

    private void OnSpawnStart( ) {
        lastSearchText = string.Empty;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.RecommendedGuildsSearch(
            OnFetchRecommendedGuildsSuccess);
        labelSubtitle.gameObject.SetActive( false );
    }

    /// <summary>
    /// Zero offsets stretch the panel to exactly fill its anchors in the parent.
    /// </summary>
    private void OnSpawnDone( ) {
        var rect = gameObject.transform as RectTransform;
        rect.offsetMax = Vector2.zero;
        rect.offsetMin = Vector2.zero;
    }

    private void OnClickSearch( ) {
        // Clicking twice with "abc" sends one request; clearing the field then clicking fetches
        // recommended guilds again.
        if ( lastSearchText != inputFieldFindGuild.text ) {
            lastSearchText = inputFieldFindGuild.text;
            if ( lastSearchText.Length > 0 ) {
                ClientMetagameNetworkManager.SubManager<GuildManager>.inst.GuildSearch(
                    inputFieldFindGuild.text, OnGuildSearchSuccess);
            } else {
                ClientMetagameNetworkManager.SubManager<GuildManager>.inst.RecommendedGuildsSearch(
                    OnFetchRecommendedGuildsSuccess);
            }
        }
    }

    private void OnGuildSearchSuccess( List<GuildBaseInfo> GuildBaseInfo ) {
        labelSubtitle.gameObject.SetActive(false);
        // The reply can arrive after the panel is hidden, so entries are only spawned while it is
        // active.
        if ( gameObject.activeInHierarchy ) {
            // Removes the previous result rows so the new results replace them rather than append.
            UnspawnChildrenOfParent(previewSearchResults.transform);
            for ( int i = 0; i < GuildBaseInfo.Count; i++ ) {
                // A fresh local per iteration gives each spawn lambda its own guild data.
                var data = GuildBaseInfo[i];
                SpawnChild<ElementFindGuildEntry>(previewSearchResults, (p) => ElementFindGuildEntry.Init(p, data));
            }
        }
    }

    private void OnFetchRecommendedGuildsSuccess( List<GuildBaseInfo> GuildBaseInfo ) {
        labelSubtitle.gameObject.SetActive(true);
        if ( gameObject.activeInHierarchy ) {
            UnspawnChildrenOfParent(previewSearchResults.transform);
            // Sorts the received list in place by member count, largest first: a=10, b=25 gives
            // 15, so b comes before a.
            GuildBaseInfo.Sort( ( a, b ) => {
                return b.memberCount - a.memberCount;
            } );
            for ( int i = 0; i < GuildBaseInfo.Count; i++ ) {
                var data = GuildBaseInfo[i];
                SpawnChild<ElementFindGuildEntry>(previewSearchResults, (p) => ElementFindGuildEntry.Init(p, data));
            }
        }
    }

    /// <summary>
    /// Empty, so Init currently performs no setup.
    /// </summary>
    private void InitInternal( ) {}

    public static void Init( ElementFindGuild element ) {
        element.InitInternal();
    }
}
