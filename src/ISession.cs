/// <summary>
/// An object that ObjectPool hands out again: Init runs once when it is made, Reset each time it
/// is taken from the pool.
/// </summary>
public interface ISession
{
	void Init();
	void Reset();
}
