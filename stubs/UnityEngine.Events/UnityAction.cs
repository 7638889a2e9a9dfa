// Stand-in for UnityEngine.Events.UnityAction and UnityAction<T0>: the callback types of the engine's events.
namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);
}
