/*
 * A pooled language button. Init stores a locale and a handler, labels the button through that
 * locale, and highlights it when it matches the current locale. A click passes the locale to the
 * handler.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementLocaleOption : PoolObject
{
    public delegate void LanguageSelectedHandler(string languageSelected);

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef languageFormat = new ProtoDataRef("UI_Global_LocaleName");

    [SerializeField]
    private ButtonKillteam button;
    [SerializeField]
    private Label buttonLabel;
    [SerializeField]
    private Image selectedHighlight;

    // Internal data
    string locale;
    LanguageSelectedHandler handler;

    public override void OnCreate()
    {
        base.OnCreate();
        button.onClick.AddListener(OnLanguageSelected);

        DespawnStart += OnDespawnStart;
    }

    public void Init(string buttonLocale, LanguageSelectedHandler onSelected)
    {
        locale = buttonLocale;
        handler = onSelected;

        buttonLabel.SetCustomLocale(languageFormat, locale);

        selectedHighlight.gameObject.SetActive(locale == ProtoLocalizedString.GetLocale());
    }

    /// <summary>
    /// Clears the locale, handler, label and highlight before the element goes back to the pool, so
    /// a reused instance keeps nothing from its last use.
    /// </summary>
    void OnDespawnStart()
    {
        locale = string.Empty;
        handler = null;

        buttonLabel.Clear();
        selectedHighlight.gameObject.SetActive(false);
    }

    private void OnLanguageSelected()
    {
        handler(locale);
    }
}
