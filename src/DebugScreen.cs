/// <summary>
/// Bare screen bound to the debug state that adds nothing beyond BaseScreen.
/// </summary>
public class DebugScreen : BaseScreen
{
	public DebugScreen() : base(eState.debug, false, false) { }	
}
