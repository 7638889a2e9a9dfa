/// <summary>
/// Outcomes of a dialog, from plain yes/no to rate-prompt answers.
/// </summary>
public enum AndroidDialogResult {
    YES        = 0,
    NO         = 1,
    RATED      = 2,
    REMIND     = 3,
    DECLINED   = 4,
    CLOSED     = 5
}
