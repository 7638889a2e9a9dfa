/*
 * Presents a five-language picker. Init caches the label texts and wires each button to one
 * language. Enter fills the labels and hides the back, next and cast controls. A tap stores the
 * chosen language locally, reports it to the server and moves on to the age screen.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

//============================================================//
//============================================================//

public class LanguageScreen : BaseScreen
{
    //  PUBLIC
    public LanguageScreen () : base (eState.language, false, false) {}

    //  PRIVATE
    private TextMeshProUGUI[] languageTexts;

    //============================================================//
    //  INIT
    public override void Init ()
    {
        base.Init();
        // Slot order en, it, de, es, fr must match the order of the comma-separated names in the
        // copy string read in Enter.
        languageTexts = new TextMeshProUGUI[5];
        languageTexts[0] = Get<TextMeshProUGUI>("txt_en");
        languageTexts[1] = Get<TextMeshProUGUI>("txt_it");
        languageTexts[2] = Get<TextMeshProUGUI>("txt_de");
        languageTexts[3] = Get<TextMeshProUGUI>("txt_es");
        languageTexts[4] = Get<TextMeshProUGUI>("txt_fr");

        Get<UnityEngine.UI.Button>("btn_en").onClick.AddListener (delegate ()
        {
            OnClickLanguage(DTranslation.eLanguage.en);
        });
        Get<UnityEngine.UI.Button>("btn_it").onClick.AddListener (delegate ()
        {
            OnClickLanguage(DTranslation.eLanguage.it);
        });
        Get<UnityEngine.UI.Button>("btn_de").onClick.AddListener (delegate ()
        {
            OnClickLanguage(DTranslation.eLanguage.de);
        });
        Get<UnityEngine.UI.Button>("btn_es").onClick.AddListener (delegate ()
        {
            OnClickLanguage(DTranslation.eLanguage.es);
        });
        Get<UnityEngine.UI.Button>("btn_fr").onClick.AddListener (delegate ()
        {
            OnClickLanguage(DTranslation.eLanguage.fr);
        });
    }

    public override void Enter()
    {
        base.Enter();
        SetBackButtonVisibility(false);
        SetNextButtonVisibility(false);
        UIManager.overlay.cast.SetVisible(false);

        // The names always come from the English copy entry, split on commas; it must yield at
        // least five parts, one per label slot.
        string[] allCopies = Data.copy.ui_chooselanguage_languages.en.Split(',');
        for (int i=0; i < languageTexts.Length; i++)
        {
            languageTexts[i].text = allCopies[i];
        }
    }

    private void OnClickLanguage(DTranslation.eLanguage language)
    {
        DTranslation.language = language;
        // The server receives the enum member name, e.g. "de".
        Data.serverApi.sessionSetLanguage.Call (language.ToString());
        UIManager.Goto(eState.age, false, false);
    }

    public override void AndroidBackButton ()
    {
        // Back on this screen quits the app rather than going to a previous screen.
        QuitApp();
    }
}
