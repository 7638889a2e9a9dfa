// Stand-in for the engine's Java bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass and
// AndroidJavaRunnable). There is no Java VM here: every call is printed and answers plainly with the
// default of its return type, a static field of object type answers with an object named after it,
// and runOnUiThread runs its runnable at once. The one question answered from this machine is the
// free-memory query, getAvailMemory: the bytes that /proc/meminfo gives as MemAvailable (0 where it
// cannot be read).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject
	{
		private readonly string name;

		public AndroidJavaObject(string className, params object[] args)
		{
			name = className;
			Debug.Log("AndroidJavaObject: new " + className + Arguments(args));
		}

		protected AndroidJavaObject(string name, bool quiet)
		{
			this.name = name;
		}

		public void Call(string methodName, params object[] args)
		{
			Debug.Log("AndroidJavaObject: " + name + "." + methodName + Arguments(args));
			if (methodName == "runOnUiThread" && args.Length == 1 && args[0] is AndroidJavaRunnable)
			{
				((AndroidJavaRunnable)args[0])();
			}
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Debug.Log("AndroidJavaObject: " + name + "." + methodName + Arguments(args));
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			Debug.Log("AndroidJavaObject: " + name + "." + methodName + Arguments(args));
			if (methodName == "getAvailMemory")
			{
				return (ReturnType)Convert.ChangeType(AvailableMemoryBytes(), typeof(ReturnType));
			}
			return default(ReturnType);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			if (typeof(FieldType) == typeof(AndroidJavaObject))
			{
				return (FieldType)(object)new AndroidJavaObject(name + "." + fieldName, true);
			}
			Debug.Log("AndroidJavaObject: " + name + "." + fieldName);
			return default(FieldType);
		}

		private static long AvailableMemoryBytes()
		{
			try
			{
				foreach (string line in File.ReadAllLines("/proc/meminfo"))
				{
					if (line.StartsWith("MemAvailable:"))
					{
						string[] parts = line.Substring("MemAvailable:".Length).Trim().Split(' ');
						return long.Parse(parts[0]) * 1024;
					}
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return 0;
		}

		private static string Arguments(object[] args)
		{
			List<string> texts = new List<string>();
			if (args != null)
			{
				foreach (object arg in args)
				{
					texts.Add(arg == null ? "null" : arg is AndroidJavaObject ? ((AndroidJavaObject)arg).name : arg.ToString());
				}
			}
			return "(" + string.Join(", ", texts.ToArray()) + ")";
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, true)
		{
		}
	}
}
