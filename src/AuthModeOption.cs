/// <summary>
/// Three authentication modes with implicit values 0, 1 and 2.
/// </summary>
public enum AuthModeOption
{
	Auth,
	AuthOnce,
	AuthOnceWss
}
