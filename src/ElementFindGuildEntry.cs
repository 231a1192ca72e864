/*
 * Shows one guild row in the search results, filled by Init with the guild's name, trophies,
 * member count out of the maximum, and icon. It keeps the guild id so that clicking the row opens
 * the guild info dialog for that guild.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementFindGuildEntry : PoolObject {
    [SerializeField]
    private Image imageGuildIcon;

    [SerializeField]
    private Label textGuildName;

    [SerializeField]
    private Label textGuildCount;

    [SerializeField]
    private Label textGuildMedals;

    [SerializeField]
    private Button buttonGuild;

    /// <summary>
    /// Stored by InitInternal and passed to the guild info dialog on click.
    /// </summary>
    private string guildId;

    public override void OnCreate() {
        base.OnCreate();
        buttonGuild.onClick.AddListener( OnClickGuild );    
    }

    private void OnClickGuild() {
        DialogGuildInfo.Spawn(guildId, null);
    }

    private void InitInternal( GuildBaseInfo data ) {
        guildId = data.guildId;
        textGuildName.SetExact(data.guildName);
        textGuildMedals.SetNum(data.trophies);
        // Displays members against the fixed maximum guild size.
        textGuildCount.SetXOfY(data.memberCount, GuildBaseInfo.MAX_NUM_MEMBERS);
        // iconIndex must be a valid index into the guild icon list.
        imageGuildIcon.sprite = AssetManager.Load<Sprite>(ProtoSingleton<ProtoGuildIconList>.inst.guildIcons[data.iconIndex]);
    }

    public static void Init( ElementFindGuildEntry element, GuildBaseInfo data ) {
        element.InitInternal(data);
    }
}
