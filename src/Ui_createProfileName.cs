/*
 * Lets the player pick a generated name from pages fetched from the server, then either creates an
 * account with it or adds it to an existing account. Enter calls ResetScreen, which clears the
 * screen and requests a page through GetNames. OnPageReturned appends each page to listNames. Each
 * Randomise press or controller shake calls NextName, which shows the next loaded name: it pops in
 * up to four buttons, then keeps recycling them, tracked by the orderedNames queue and
 * spareNameIndex. Picking a toggle reveals Next, which maps the button text back to its listNames
 * entry and sends that entry's ids; server error codes go through HandleError.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;


public class Ui_createProfileName : Ui {
    /// <summary>
    /// Chooses where Back and a successful submit lead: settings when set, otherwise createProfile
    /// for Back and createProfileAvatar after account creation.
    /// </summary>
    public static bool addingNameToExistingAccount = false;

    /// <summary>
    /// Index in listNames of the last name written into a button; -1 means none yet. It is shifted
    /// down by 15 whenever the list is trimmed.
    /// </summary>
    private int idxName = -1;
    /// <summary>
    /// Page number sent to nameReserve; it grows after every successful page and ResetScreen leaves
    /// it alone, so a later visit asks for later pages.
    /// </summary>
    private int idxPage = 1;
    /// <summary>
    /// Set while a page request is in flight so GetNames never starts a second one.
    /// </summary>
    private bool fetchingNames = false;
    /// <summary>
    /// Allows exactly one quiet retry: the first failed page sets it and retries after 0.1s, and a
    /// second failure goes to the error path.
    /// </summary>
    private bool fetchFailedFirstAttempt = false;
    private int namesGeneratedCount = 0;
    private RectTransform noNameSelected;
    private TextMeshProUGUI[] txtNames;
    private DepressToggleScale[] toggleNames;
    private RectTransform[] transformNames;
    private Vector3 togglePositions;
    private RectTransform randomiseIcon;
    private RectTransform btnContaner;
    /// <summary>
    /// txtNames slot that gets the text of the name preloaded on the hidden, recycled button; it
    /// steps 3→0→1→2→3 each time the buttons cycle.
    /// </summary>
    private int spareNameIndex = 3;
    /// <summary>
    /// Button transforms in top-to-bottom order; once all four are in use, the back entry is the
    /// hidden button holding the preloaded name.
    /// </summary>
    private Queue<RectTransform> orderedNames;
    private bool forceShowFirstName = false;

    /// <summary>
    /// Server name entries, each read as a dictionary with "display", "firstID", "lastID" and
    /// "versionID".
    /// </summary>
    List<object> listNames = new List<object>();


    private HoverButton btnRandom;


    public Ui_createProfileName() : base(Ui.eState.createProfileName, false) { }

    /// <summary>
    /// Looks up the four name buttons by path, as their text, toggle and transform, with the same
    /// index meaning the same button in all three arrays.
    /// </summary>
    public override void Init() {
        base.Init();

        noNameSelected = Get<RectTransform>("noneSelected");

        txtNames = new TextMeshProUGUI[4];
        txtNames[0] = Get<TextMeshProUGUI>("NameBtnContainer/btnName1/Text");
        txtNames[1] = Get<TextMeshProUGUI>("NameBtnContainer/btnName2/Text");
        txtNames[2] = Get<TextMeshProUGUI>("NameBtnContainer/btnName3/Text");
        txtNames[3] = Get<TextMeshProUGUI>("NameBtnContainer/btnName4/Text");

        toggleNames = new DepressToggleScale[4];
        toggleNames[0] = Get<DepressToggleScale>("NameBtnContainer/btnName1");
        toggleNames[1] = Get<DepressToggleScale>("NameBtnContainer/btnName2");
        toggleNames[2] = Get<DepressToggleScale>("NameBtnContainer/btnName3");
        toggleNames[3] = Get<DepressToggleScale>("NameBtnContainer/btnName4");

        transformNames = new RectTransform[4];
        transformNames[0] = Get<RectTransform>("NameBtnContainer/btnName1");
        transformNames[1] = Get<RectTransform>("NameBtnContainer/btnName2");
        transformNames[2] = Get<RectTransform>("NameBtnContainer/btnName3");
        transformNames[3] = Get<RectTransform>("NameBtnContainer/btnName4");

        randomiseIcon = Get<RectTransform>("btnRandomise/under/button/icon");
        btnContaner = Get<RectTransform>("NameBtnContainer");


        for (int i = 0; i < 4; ++i) {
            toggleNames[i].onValueChanged.AddListener(ToggleToggled);
            toggleNames[i].hover.scaleHover = 1.1f;
            toggleNames[i].hover.scalePulse = 1.3f;
        }


        btnRandom = Get<HoverButton>("btnRandomise");
        btnRandom.onClick.AddListener(Randomise);

        this.listNames = new List<object>();

    }


    /// <summary>
    /// Next stays hidden until a name is toggled on; ResetScreen also starts the first page fetch.
    /// </summary>
    public override void Enter() {
        base.Enter();

        UiManager.overlay.title.Open(Data.copy.ui_createProfile_generateRiskName_title);

        SetBackButtonVisibility(true);
        SetNextButtonVisibility(false);

        ResetScreen();

        Data.tracking.t_Risk_Username.LogScreen(new Dimension[]{
            Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
            Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
        });

        hoverManager.SetFocus();

    }

    public override void Exit(Ui.eState stateNext, bool isCloseTray) {
        base.Exit(stateNext, isCloseTray);

        // Emptying the pool means the next visit starts from freshly fetched names.
        listNames.Clear();
    }


    public override void OnBackButtonPressed() {
        // Drops the last server request before leaving, so a pending page or account call is
        // abandoned.
        Server.AbortLastCall();

        if (Ui_createProfileName.addingNameToExistingAccount) {
            UiManager.Goto(eState.settings);
        }
        else {
            UiManager.Goto(eState.createProfile);
        }
    }

    public override void OnNextButtonPressed() {
        base.OnNextButtonPressed();

        // Stays -1 unless the first toggled-on button's text matches an entry's "display"; a name
        // already trimmed out of listNames also leaves it -1 and Next is hidden.
        int selectedIndex = -1;

        for (int i = 0; i < 4; ++i) {

            if (toggleNames[i].isOn) {

                if (string.IsNullOrEmpty(txtNames[i].text)) {
                    selectedIndex = -1;
                    toggleNames[i].isOn = false;
                    SetNextButtonVisibility(false);
                }

                else {
                    for (int j = 0; j < listNames.Count; ++j) {
                        if (((listNames[j] as Dictionary<string, object>)["display"] as string) == txtNames[i].text) {
                            selectedIndex = j;
                            break;
                        }
                    }
                }

                // Only the first toggled-on button is considered.
                break;
            }
        }

        if (selectedIndex <= listNames.Count && selectedIndex >= 0) {
            Server.AbortLastCall();

            Dictionary<string, object> selectedName = (listNames[selectedIndex] as Dictionary<string, object>);

            UiManager.overlay.spinner.Open(true, true, Data.copy.ui_createProfile_spinner_logIn);

            // Both calls send the same three ids; their callbacks close the spinner and treat
            // error -1 as success.
            if (addingNameToExistingAccount) {
                RiskUser.SetRiskName(selectedName["firstID"], selectedName["lastID"], selectedName["versionID"], OnNameAddedToRiskAccount);
            }
            else {
                RiskUser.CreateRiskAccount(selectedName["firstID"], selectedName["lastID"], selectedName["versionID"], string.Empty, OnRiskAccountCreated);
            }

        }

        else {
            SetNextButtonVisibility(false);
        }


    }


    /// <summary>
    /// Hides all four buttons and shows the placeholder; the queue starts with only the first
    /// button because NextName places that one itself at index 0.
    /// </summary>
    private void ResetScreen() {

        for (int i = 0; i < 4; ++i) {
            txtNames[i].text = string.Empty;
            toggleNames[i].isOn = false;
            transformNames[i].localScale = Vector3.zero;

            toggleNames[i].gameObject.SetActive(false);
        }

        noNameSelected.localScale = Vector3.one;

        orderedNames = new Queue<RectTransform>();
        orderedNames.Enqueue(transformNames[0]);

        fetchingNames = false;
        fetchFailedFirstAttempt = false;
        spareNameIndex = 3;

        idxName = -1;

        this.listNames.Clear();


        txtNames[0].text = txtNames[1].text = txtNames[2].text = txtNames[3].text = string.Empty;
        toggleNames[0].isOn = toggleNames[1].isOn = toggleNames[2].isOn = toggleNames[3].isOn = false;

        // The fetched page is not shown until NextName runs, either from Randomise or because
        // forceShowFirstName is set.
        GetNames();

    }


    /// <summary>
    /// Clearing the failure flag gives every press a fresh retry allowance; the button is disabled
    /// for 0.15s to throttle presses and shakes.
    /// </summary>
    private void Randomise() {
        fetchFailedFirstAttempt = false;

        NextName();

        Data.audio.sfx_UiRefreshSpinButton.Play();
        btnRandom.enabled = false;
        DOVirtual.DelayedCall(0.15f, () => {
            btnRandom.enabled = true;
        });
    }

    private void GetNames() {
        // Skips fetching while the screen is inactive or a request is already pending.
        if (!isActive || fetchingNames) {
            return;
        }

        fetchingNames = true;
        Data.serverApi.nameReserve.Call(OnPageReturned, new object[]{idxPage});
    }

    /// <summary>
    /// Error -1 means success and is the only case in which results are read.
    /// </summary>
    private void OnPageReturned(DServerApi result, int error) {
        fetchingNames = false;

        List<object> resultList = null;

        if (error == -1) {
            resultList = result.GetList("results");
        }

        // A positive error, a missing list or an empty list all count as a failed page.
        if (error > 0 || resultList == null || resultList.Count == 0) {

            if (fetchFailedFirstAttempt) {
                fetchFailedFirstAttempt = false;

                // On the second failure a successful but empty reply shows the database popup and
                // starts over; other errors fall through to HandleError.
                if (error == -1) {
                    UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.error_serverFailedConnectDatabase, error);
                    UiManager.overlay.popup.SetLinkCallback(OnSupportLinkPressed);

                    ResetScreen();
                    return;
                }

            } else {
                fetchFailedFirstAttempt = true;
                    
                DOVirtual.DelayedCall(0.1f, () => {
                    GetNames();
                });

                return;
            }

            HandleError(error);

            return;
        }


        ++idxPage;

        listNames.AddRange(resultList);

        // Caps the pool: at 45 entries the oldest 15 go. For example, 45 entries with idxName 40
        // become 30 entries with idxName 25, so the index still points at the same name.
        if (listNames.Count >= 45) {
            listNames.RemoveRange(0, 15);
            idxName -= 15;
        }

        // After a name-taken error the first returned name is shown without a press.
        if (forceShowFirstName && idxName == -1) {
            forceShowFirstName = false;
            NextName();
        }


    }


    /// <summary>
    /// The icon spin and the sound play on every call, even when no further name is loaded and
    /// nothing else changes.
    /// </summary>
    private void NextName() {
        randomiseIcon.DOLocalRotate(new Vector3(0, 0, 720f), Data.ani.nameRandomiseButton.duration, RotateMode.LocalAxisAdd)
            .SetCurve(Data.ani.nameRandomiseButton, "rot");

        if (idxName < listNames.Count - 1) {

            int newIdx = (int)(idxName + 1);


            // Row spacing is a third of the container height, made positive; with a height of 300
            // the rows sit at offsetMin.y+300, +200 and +100, and this first button starts in the
            // middle at +200.
            if (newIdx == 0) {
                float mySpacing = btnContaner.height() / 3;
                if (mySpacing < 0) mySpacing *= -1;

                toggleNames[0].gameObject.SetActive(true);

                txtNames[0].text = (listNames[0] as Dictionary<string, object>)["display"] as string;

                transformNames[0].localPosition = new Vector2(transformNames[0].localPosition.x, btnContaner.offsetMin.y + (mySpacing * 2));
                
                transformNames[0].DOScale(Vector3.one, Data.ani.nameButtonPopin.duration)
                    .SetCurve(Data.ani.nameButtonPopin, "scale");

                noNameSelected.DOScale(Vector3.zero, Data.ani.nameButtonPopin.duration * 0.5f)
                    .SetCurve(Data.ani.trayClose, "fade", Data.ani.nameButtonPopin.duration * 0.25f);

            }

            if (newIdx == 1) {
                transformNames[1].gameObject.SetActive(true);

                transformNames[1].DOScale(Vector3.one, Data.ani.nameButtonPopin.duration)
                    .SetDelay(0)
                    .SetCurve(Data.ani.nameButtonPopin, "scale");

                orderedNames.Enqueue(transformNames[1]);

                txtNames[1].text = (listNames[newIdx] as Dictionary<string, object>)["display"] as string;
            }

            else if (newIdx == 2) {
                transformNames[2].gameObject.SetActive(true);

                transformNames[2].DOScale(Vector3.one, Data.ani.nameButtonPopin.duration)
                    .SetDelay(0)
                    .SetCurve(Data.ani.nameButtonPopin, "scale");

                orderedNames.Enqueue(transformNames[2]);

                txtNames[2].text = (listNames[newIdx] as Dictionary<string, object>)["display"] as string;
            }

            else if (newIdx == 3) {
                transformNames[3].gameObject.SetActive(true);

                transformNames[3].DOScale(Vector3.one, Data.ani.nameButtonPopin.duration)
                    .SetDelay(0)
                    .SetCurve(Data.ani.nameButtonPopin, "scale");

                orderedNames.Enqueue(transformNames[3]);

                txtNames[3].text = (listNames[newIdx] as Dictionary<string, object>)["display"] as string;

                // After the fourth button appears, the index moves one further so the name after
                // it is preloaded onto the recycled button below.
                ++newIdx;
            }


            // Requests another page once the shown name is within 10 of the end of the pool.
            if (newIdx >= listNames.Count - 10) {
                GetNames();
            }


            // Two buttons: the older one glides to 2.5 spacings and the new one snaps to 1.5, so
            // with spacing 100 they sit at +250 and +150.
            if (orderedNames.Count == 2) {
                float mySpacing = btnContaner.height() / 3;
                if (mySpacing < 0) mySpacing *= -1;

                RectTransform transformToMove1 = orderedNames.Dequeue();

                transformToMove1.DOLocalMoveY(btnContaner.offsetMin.y + (mySpacing * 2.5f), Data.ani.nameButtonMoveUp.duration);

                RectTransform transformMoveNoDuration1 = orderedNames.Dequeue();

                transformMoveNoDuration1.localPosition = new Vector2(transformMoveNoDuration1.localPosition.x, btnContaner.offsetMin.y + (mySpacing * 1.5f));

                orderedNames.Enqueue(transformToMove1);
                orderedNames.Enqueue(transformMoveNoDuration1);
            }

            else if (orderedNames.Count == 3) {
                float mySpacing = btnContaner.height() / 3;
                if (mySpacing < 0) mySpacing *= -1;

                RectTransform transformToMove1 = orderedNames.Dequeue();

                transformToMove1.DOLocalMoveY(btnContaner.offsetMin.y + (mySpacing * 3), Data.ani.nameButtonMoveUp.duration);

                RectTransform transformMoveNoDuration1 = orderedNames.Dequeue();

                transformMoveNoDuration1.DOLocalMoveY(btnContaner.offsetMin.y + (mySpacing * 2f), Data.ani.nameButtonMoveUp.duration);

                RectTransform transformMoveNoDuration2 = orderedNames.Dequeue();

                transformMoveNoDuration2.localPosition = new Vector2(transformMoveNoDuration2.localPosition.x, btnContaner.offsetMin.y + mySpacing);

                orderedNames.Enqueue(transformToMove1);
                orderedNames.Enqueue(transformMoveNoDuration1);
                orderedNames.Enqueue(transformMoveNoDuration2);
            }

            else if (orderedNames.Count > 3) {
                // Four buttons: the top one shrinks away, the next two move up a row, and the
                // hidden back button snaps into the bottom row and pops in; the shrunk button goes
                // to the back to be refilled.
                float mySpacing = btnContaner.height() / 3;
                if (mySpacing < 0) mySpacing *= -1;

                RectTransform transformToDisplay1 = orderedNames.Dequeue();

                transformToDisplay1.DOScaleY(0, Data.ani.nameButtonPopOut.duration)
                    .SetDelay(Data.ani.nameButtonPopOut.delay)
                    .SetCurve(Data.ani.nameButtonPopOut, "scale");


                // Deselects the button being hidden so a name that is no longer visible cannot
                // stay selected.
                transformToDisplay1.GetComponentInChildren<Toggle>().isOn = false;


                RectTransform transformToMove1 = orderedNames.Dequeue();


                transformToMove1.DOLocalMoveY(btnContaner.offsetMin.y + (mySpacing * 3), Data.ani.nameButtonMoveUp.duration);


                RectTransform transformMoveNoDuration1 = orderedNames.Dequeue();

                transformMoveNoDuration1.DOLocalMoveY(btnContaner.offsetMin.y + (mySpacing * 2f), Data.ani.nameButtonMoveUp.duration);


                RectTransform transformMoveNoDuration2 = orderedNames.Dequeue();

                transformMoveNoDuration2.localPosition = new Vector2(transformMoveNoDuration2.localPosition.x, btnContaner.offsetMin.y + mySpacing);

                transformMoveNoDuration2.DOScale(Vector3.one, Data.ani.nameButtonPopin.duration)
                    .SetDelay(0)
                    .SetCurve(Data.ani.nameButtonPopin, "scale");

                if (spareNameIndex == 3) {
                    spareNameIndex = 0;
                }
                else {
                    ++spareNameIndex;
                }


                orderedNames.Enqueue(transformToMove1);
                orderedNames.Enqueue(transformMoveNoDuration1);
                orderedNames.Enqueue(transformMoveNoDuration2);
                orderedNames.Enqueue(transformToDisplay1);
            }

            // Writes the preloaded name into the recycled button; if the pool has no entry at
            // newIdx, idxName is left unchanged.
            if (newIdx < listNames.Count) {
                idxName = (int)newIdx;
                txtNames[spareNameIndex].text = (listNames[newIdx] as Dictionary<string, object>)["display"] as string;
            }


        }
            


        namesGeneratedCount++;




        Data.audio.sfx_UiRiskNameAppear.Play();
    }


    /// <summary>
    /// Ignores the argument and scans all toggles: Next shows only when the first toggled-on button
    /// has text, and empty buttons are switched back off.
    /// </summary>
    private void ToggleToggled(bool on) {
        for (int i = 0; i < 4; ++i) {

            if (toggleNames[i].isOn) {

                if (string.IsNullOrEmpty(txtNames[i].text)) {
                    toggleNames[i].isOn = false;
                    SetNextButtonVisibility(false);
                }

                else {
                    SetNextButtonVisibility(true);
                }

                Data.audio.sfx_UiRiskNameSelect.Play();
                    
                return;
            }

        }

        SetNextButtonVisibility(false);
    }


    /// <summary>
    /// Error -1 is success here; any value from 0 upward goes to HandleError.
    /// </summary>
    private void OnRiskAccountCreated(DServerApi item, int error) {
        UiManager.overlay.spinner.Close();

        if (error >= 0) {
            HandleError(error);
            return;
        }

        UiManager.Goto(eState.createProfileAvatar);
    }


    private void OnNameAddedToRiskAccount(DServerApi item, int error) {
        UiManager.overlay.spinner.Close();

        if (error >= 0) {
            HandleError(error);
            return;
        }

        UiManager.Goto(eState.settings);
    }

    /// <summary>
    /// 100, 104 and 107 show the name-taken message and restart with the first name shown
    /// automatically; 400 and 105 show the too-many-attempts message; 21 logs out and refetches
    /// names; 401 goes to settings; other codes use the base handling.
    /// </summary>
    public override void HandleError(int errorCode) {

        if (errorCode == 401) {
            UiManager.Goto(eState.settings);

        } else if (errorCode == 100 || errorCode == 104 || errorCode == 107) {
            UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.ui_createProfile_nameTakenError, errorCode);
            forceShowFirstName = true;
            ResetScreen();
        } else if (errorCode == 400 || errorCode == 105) {
            UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.ui_createProfile_tooManyAttemptsError, errorCode);
        } else if (errorCode == 21) {
            RiskUser.Logout(OnLogoutReturned);
        } else {
            base.HandleError(errorCode);
        }

    
    }

    /// <summary>
    /// After a successful logout the screen asks for names again.
    /// </summary>
    private void OnLogoutReturned(DServerApi item, int error) {
        if (error >= 0) {
            HandleError(error);

        } else {
            GetNames();
        }
    }


    /// <summary>
    /// Only acts after the button is re-enabled, so shakes share the 0.15s throttle with presses.
    /// </summary>
    public override void OnControllerShake() {
        if (btnRandom.enabled) {
            Randomise();
        }
    }


    private void ccl() {
        GetNames();
    }


}
