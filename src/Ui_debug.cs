/*
 * Screen bound to the debug state, adding nothing to its base class.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class Ui_debug : Ui {
    public Ui_debug() : base(Ui.eState.debug, false) { }
}
