/*
 * Shows the language choice. Five labels get their text from one comma-separated copy string, and
 * five buttons each set the game language, report it to the server and move on to the age screen.
 * Entering hides the back and next buttons and the cast overlay, and the Android back button quits
 * the app.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Ui_language : Ui
{
    TextMeshProUGUI[] languageTexts;

    public Ui_language()
        : base(eState.language, false, false)
    {
    }

    public override void Init()
    {
        base.Init();

        languageTexts = new TextMeshProUGUI[5];

        languageTexts[0] = Get<TextMeshProUGUI>("txt_en");
        languageTexts[1] = Get<TextMeshProUGUI>("txt_it");
        languageTexts[2] = Get<TextMeshProUGUI>("txt_de");
        languageTexts[3] = Get<TextMeshProUGUI>("txt_es");
        languageTexts[4] = Get<TextMeshProUGUI>("txt_fr");

        Get<Button>("btn_en").onClick.AddListener(() => { OnClickLanguage(DTranslation.eLanguage.en); });
        Get<Button>("btn_it").onClick.AddListener(() => { OnClickLanguage(DTranslation.eLanguage.it); });
        Get<Button>("btn_de").onClick.AddListener(() => { OnClickLanguage(DTranslation.eLanguage.de); });
        Get<Button>("btn_es").onClick.AddListener(() => { OnClickLanguage(DTranslation.eLanguage.es); });
        Get<Button>("btn_fr").onClick.AddListener(() => { OnClickLanguage(DTranslation.eLanguage.fr); });
    }

    public override void Enter()
    {
        base.Enter();

        SetBackButtonVisibility(false);
        SetNextButtonVisibility(false);

        UiManager.overlay.cast.SetVisible(false);

        // Parts are matched by position to languageTexts, so the string needs at least five
        // comma-separated parts in en, it, de, es, fr order. Fewer would throw when indexing.
        string[] text = Data.copy.ui_chooselanguage_languages.en.Split(',');

        for (int i = 0; i < languageTexts.Length; i++)
        {
            languageTexts[i].text = text[i];
        }
    }

    void OnClickLanguage(DTranslation.eLanguage language)
    {
        DTranslation.language = language;

        Data.serverApi.sessionSetLanguage.Call(language.ToString());

        UiManager.Goto(eState.age);
    }

    public override void AndroidBackButton()
    {
        QuitApp();
    }
}
