using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The game keeps its state in statics, as it does on a device, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
	public static readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

	/// <summary>Settings and PlayerPrefs of this test run live in a folder of their own.</summary>
	[ModuleInitializer]
	internal static void Init()
	{
		Directory.CreateDirectory(DataDir);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
	}
}
