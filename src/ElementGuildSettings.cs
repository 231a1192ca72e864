/*
 * Edits guild settings, either to create a new guild or to update an existing one; the mode
 * depends on whether Init gets existing data. Init fills a working GuildCreationData and the
 * widgets. Each picker, type button and end-of-edit handler then writes one field into that
 * working data and calls RefreshInteractibility to enable or disable the action button. The action
 * button either checks the coin cost and sends a create request, or sends an update, and then runs
 * the completion callback. While spawned, the element listens for metagame data updates so it can
 * recolour the cost.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DeepCopy;

[HardcodedScriptIsPrefabName]
public class ElementGuildSettings : PoolObject
{
    [SerializeField]
    private Label textAction;
    [SerializeField]
    private Label textCost;
    [SerializeField]
    private GameObject rootCostContainer;
    [SerializeField]
    private ButtonKillteam buttonAction;
    [SerializeField]
    private ButtonKillteam buttonCancel;
    [SerializeField]
    private InputField inputFieldGuildName;
    [SerializeField]
    private InputField inputFieldGuildDescription;
    [SerializeField]
    private Image imageIcon;
    [SerializeField]
    private ButtonKillteam buttonBrowseIcon;
    [SerializeField]
    private Label textTrophies;
    [SerializeField]
    private ButtonKillteam buttonSelectMinTrophy;
    [SerializeField]
    private Label textType;
    [SerializeField]
    private ButtonKillteam buttonTypeLeft;
    [SerializeField]
    private ButtonKillteam buttonTypeRight;
    [SerializeField]
    private Label textCountry;
    [SerializeField]
    private ButtonKillteam buttonSelectCountry;

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef createFormat = new ProtoDataRef("UI_Guilds_SettingsCreate");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef saveFormat = new ProtoDataRef("UI_Guilds_SettingsSave");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef cantAffordFormat = new ProtoDataRef("UI_Guilds_SettingsCreateCantAfford");

    Action onCompleteCallback;
    /// <summary>
    /// Working copy that every edit writes to and that is sent on create or save.
    /// </summary>
    GuildCreationData guildCreationDataCurrent;
    /// <summary>
    /// Data passed to Init. It is null in create mode; otherwise it is kept unchanged as the
    /// baseline that IsModified compares against.
    /// </summary>
    GuildCreationData guildCreationDataOriginal;

    bool isCreateMode
    {
        get
        {
            return guildCreationDataOriginal == null;
        }
    }

    public override void OnCreate()
    {
        base.OnCreate();

        buttonAction.onClick.AddListener(OnClickAction);
        buttonCancel.onClick.AddListener(OnClickCancel);
        buttonBrowseIcon.onClick.AddListener(OnClickBrowseIcon);
        buttonSelectMinTrophy.onClick.AddListener(OnClickSelectMinTrophy);
        buttonTypeLeft.onClick.AddListener(OnClickTypeLeft);
        buttonTypeRight.onClick.AddListener(OnClickTypeRight);
        buttonSelectCountry.onClick.AddListener(OnClickSelectCountry);

        inputFieldGuildName.onEndEdit.AddListener(OnEndEditGuildName);
        inputFieldGuildDescription.onEndEdit.AddListener(OnEndEditGuildDescription);

        inputFieldGuildName.contentType = InputField.ContentType.Name;
        inputFieldGuildName.onValidateInput += InputFieldConstraints.ValidateChar;
        inputFieldGuildName.characterLimit = InputFieldConstraints.maxCharactersGuildName;
        inputFieldGuildDescription.contentType = InputField.ContentType.Name;
        inputFieldGuildDescription.onValidateInput += InputFieldConstraints.ValidateChar;
        inputFieldGuildDescription.characterLimit = InputFieldConstraints.maxCharactersGuildDesc;

        // The DataUpdated subscription is added on spawn start and removed on despawn done, so a
        // pooled instance does not recolour the cost while it is inactive.
        SpawnStart += OnSpawnStart;
        SpawnDone += OnSpawnDone;
        DespawnDone += OnDespawnDone;
    }

    private void OnSpawnStart()
    {
        ClientMetagameNetworkManager.inst.DataUpdated += UpdateCostButton;
    }

    private void OnSpawnDone()
    {
        // Zeroing both offsets makes the rect match its anchors exactly, so the element fills its
        // anchored area after spawning.
        RectTransform rt = gameObject.transform as RectTransform;
        rt.offsetMax = Vector2.zero;
        rt.offsetMin = Vector2.zero;
    }

    private void OnDespawnDone()
    {
        ClientMetagameNetworkManager.inst.DataUpdated -= UpdateCostButton;
    }

    /// <summary>
    /// In create mode the action needs only a non-empty name, read from the input field text rather
    /// than from the working data. In edit mode it needs at least one change as reported by
    /// IsModified, and the cancel button is shown only in this mode.
    /// </summary>
    void RefreshInteractibility()
    {
        if (isCreateMode)
        {
            buttonCancel.gameObject.SetActive(false);

            if (string.IsNullOrEmpty(inputFieldGuildName.text))
            {
                buttonAction.interactable = false;
                buttonAction.disabled = true;
            }
            else
            {
                buttonAction.interactable = true;
                buttonAction.disabled = false;
            }
        }
        else
        {
            buttonCancel.gameObject.SetActive(true);

            if (IsModified())
            {
                buttonAction.interactable = true;
                buttonAction.disabled = false;
            }
            else
            {
                buttonAction.interactable = false;
                buttonAction.disabled = true;
            }
        }
    }

    /// <summary>
    /// Runs when editing ends rather than on each keystroke, so the working data and the button
    /// state update only then.
    /// </summary>
    void OnEndEditGuildName(string inputText)
    {
        guildCreationDataCurrent.guildName = inputText;
        RefreshInteractibility();
    }

    void OnEndEditGuildDescription(string inputText)
    {
        guildCreationDataCurrent.description = inputText;
        RefreshInteractibility();
    }

    void OnClickAction()
    {
        bool successAction = true;

        if (isCreateMode)
        {
            // Affordability is checked against the account's coins at click time; for example,
            // with a cost of 500, exactly 500 coins is enough.
            int cost = ProtoSingleton<ProtoMetagameTuning>.inst.guildCreationCoinCost;
            if (ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.inventory[(string)PlayerAccount.Coins] >= cost)
            {
                // The action button is disabled right after the request is sent and re-enabled
                // only inside this completion callback, so it stays unclickable until the callback
                // runs.
                ClientMetagameNetworkManager.SubManager<GuildManager>.inst.CreateGuild(guildCreationDataCurrent, ()=>
                {
                    buttonAction.interactable = true;
                    buttonAction.disabled = false;
                });

                buttonAction.interactable = false;
                buttonAction.disabled = true;
            }
            else
            {
                successAction = false;
                TipText.Spawn(cantAffordFormat, null);
            }
        }
        else
        {
            ClientMetagameNetworkManager.SubManager<GuildManager>.inst.UpdateGuild(guildCreationDataCurrent);
        }

        // The completion callback runs right after the request is sent, without waiting for the
        // create or update to finish. It is skipped only when the coins were too few.
        if (successAction && onCompleteCallback != null)
        {
            onCompleteCallback.Invoke();
        }
    }

    void OnClickCancel()
    {
        if (onCompleteCallback != null)
        {
            onCompleteCallback.Invoke();
        }
    }

    void OnClickBrowseIcon()
    {
        DialogGuildSelectIcon.Spawn(UpdateIcon, guildCreationDataCurrent.iconIndex);
    }

    void OnClickSelectMinTrophy()
    {
        DialogMinTrophySelect.Spawn(UpdateWithMinTrophyInfo, guildCreationDataCurrent.requiredTrophies);
    }

    void UpdateWithMinTrophyInfo(int newMinTrophies)
    {
        guildCreationDataCurrent.requiredTrophies = newMinTrophies;
        textTrophies.SetNum(newMinTrophies);

        RefreshInteractibility();
    }

    /// <summary>
    /// Steps the guild type one place forward or back through the GuildType values and wraps around
    /// at both ends. The cast back treats indices 0 to count-1 as the enum values.
    /// </summary>
    void OnClickType(bool plus)
    {
        int enumCount = System.Enum.GetValues(typeof(GuildType)).Length;

        int nextIndex = (int)guildCreationDataCurrent.guildType;
        if (plus)
        {
            nextIndex += 1;
        }
        else
        {
            nextIndex -= 1;
        }

        // offset by enum count to be positive and then wrap it
        nextIndex = (nextIndex + enumCount) % enumCount;

        // For example, with three GuildType values, stepping left from 0 gives -1, which wraps to
        // (-1+3)%3 = 2, and stepping right from 2 gives (3+3)%3 = 0.
        guildCreationDataCurrent.guildType = (GuildType)nextIndex;
        textType.Set(LabelHelper.GetGuildType(guildCreationDataCurrent.guildType));
       
        RefreshInteractibility();
    }

    void OnClickTypeLeft()
    {
        OnClickType(plus: false);
    }

    void OnClickTypeRight()
    {
        OnClickType(plus: true);
    }

    void OnClickSelectCountry()
    {
        // A null result from this lookup is handled by UpdateWithProtoCountryInfo.
        var currentCountryInfo = ProtoSingleton<ProtoCountryInfoTuning>.inst.GetCountryInfoById(guildCreationDataCurrent.countryCode);
        DialogCountrySelect.Spawn(UpdateWithProtoCountryInfo, currentCountryInfo);
    }

    void UpdateWithProtoCountryInfo(ProtoCountryInfoTuning.CountryInfo countryInfo)
    {
        // On null the stored country code is left unchanged and the label shows a placeholder.
        if (countryInfo == null)
        {
            Debug.LogError("Got invalid country code for guild w/ code: " + guildCreationDataCurrent.countryCode);
            textCountry.SetExact("??");
        }
        else
        {
            guildCreationDataCurrent.countryCode = countryInfo.countryCode;
            textCountry.SetExact(countryInfo.GetLocalizedCountryName());
        }

        RefreshInteractibility();
    }

    /// <summary>
    /// Compares every editable field except guildName, whose input Init makes non-interactable in
    /// edit mode. It dereferences the original data, so it is valid only in edit mode, which
    /// RefreshInteractibility ensures.
    /// </summary>
    bool IsModified()
    {
        if (guildCreationDataOriginal.description != guildCreationDataCurrent.description)
            return true;

        if (guildCreationDataOriginal.guildType != guildCreationDataCurrent.guildType)
            return true;

        if (guildCreationDataOriginal.iconIndex != guildCreationDataCurrent.iconIndex)
            return true;

        if (guildCreationDataOriginal.requiredTrophies != guildCreationDataCurrent.requiredTrophies)
            return true;

        if (guildCreationDataOriginal.countryCode != guildCreationDataCurrent.countryCode)
            return true;

        return false;
    }

    void UpdateIcon(int index)
    {
        guildCreationDataCurrent.iconIndex = index;

        // The index has to fall within the guild icon list; it comes from the picker or from the
        // stored data.
        imageIcon.sprite = AssetManager.Load<Sprite>(ProtoSingleton<ProtoGuildIconList>.inst.guildIcons[index]);
        RefreshInteractibility();
    }

    /// <summary>
    /// Passing null data selects create mode. Init has to run before any button handler, because
    /// every handler reads or writes the working copy.
    /// </summary>
    public void Init(GuildCreationData guildCreationData, Action onCompleteCallback)
    {
        this.guildCreationDataOriginal = guildCreationData;
        this.onCompleteCallback = onCompleteCallback;

        if (isCreateMode)
        {
            // Create mode starts from default data, with the country taken from the matchmaking
            // manager's current country info.
            guildCreationDataCurrent = new GuildCreationData();

            textAction.Set(createFormat);
            inputFieldGuildName.interactable = true;

            rootCostContainer.gameObject.SetActive(true);

            UpdateCostButton();

            guildCreationDataCurrent.countryCode = ClientMetagameNetworkManager.SubManager<MatchmakingManager>.inst.CurrentCountryInfo.countryCode;
        }
        else
        {
            // A deep copy keeps edits from reaching the original, which IsModified needs as an
            // unchanged baseline.
            guildCreationDataCurrent = DeepCopy.DeepCopy.Copy(guildCreationData);
            textAction.Set(saveFormat);

            inputFieldGuildName.interactable = false;

            rootCostContainer.gameObject.SetActive(false);
        }

        // The widgets are then filled through the same update paths the pickers use, so UpdateIcon
        // and UpdateWithProtoCountryInfo also refresh interactivity here.
        inputFieldGuildName.text = guildCreationDataCurrent.guildName;
        inputFieldGuildDescription.text = guildCreationDataCurrent.description;
        UpdateIcon(guildCreationDataCurrent.iconIndex);
        textTrophies.SetNum(guildCreationDataCurrent.requiredTrophies);
        textType.Set(LabelHelper.GetGuildType(guildCreationDataCurrent.guildType));

        var currentCountryInfo = ProtoSingleton<ProtoCountryInfoTuning>.inst.GetCountryInfoById(guildCreationDataCurrent.countryCode);
        UpdateWithProtoCountryInfo(currentCountryInfo);

        RefreshInteractibility();
    }

    /// <summary>
    /// Acts only in create mode. It sets the cost text and colours it white when the account holds
    /// at least the cost in coins, and red otherwise.
    /// </summary>
    void UpdateCostButton()
    {
        if (isCreateMode)
        {
            int cost = ProtoSingleton<ProtoMetagameTuning>.inst.guildCreationCoinCost;
            textCost.SetNum(cost);

            bool canAfford = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.inventory[(string)PlayerAccount.Coins] >= cost;
            textCost.color = canAfford ? Color.white : Color.red;
        }
    }
}
