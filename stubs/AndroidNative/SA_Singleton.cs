// Stand-in for the native plug-in's SA_Singleton<T>: the one scene object that holds a plug-in
// service. The first use of Instance (or instance) finds it in the scene, or else makes it on a new
// object named after the type.
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<T>();
				if (_instance == null)
				{
					_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
			}
			return _instance;
		}
	}

	public static T instance
	{
		get { return Instance; }
	}
}
