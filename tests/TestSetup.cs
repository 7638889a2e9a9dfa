using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// Tests that run the game in their own process run side by side; the game keeps its state in
// statics, as it does on a device, so the tests that run it in this process share one collection
// and run one at a time.
[assembly: CollectionBehavior(CollectionBehavior.CollectionPerClass, MaxParallelThreads = 4)]

[CollectionDefinition(TestSetup.InProcess)]
public class InProcessCollection { }

static class TestSetup
{
	public const string InProcess = "the game in this process";

	public static readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

	/// <summary>Settings and PlayerPrefs of this test run live in a folder of their own.</summary>
	[ModuleInitializer]
	internal static void Init()
	{
		Directory.CreateDirectory(DataDir);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		// Each game process that a test plays holds a pool thread until it quits, and the server
		// stand-ins answer on pool threads: with enough threads from the start, no answer waits
		// for the pool to grow while the first tests start at once.
		System.Threading.ThreadPool.SetMinThreads(64, 64);
	}
}
