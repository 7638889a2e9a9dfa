// Stand-in for the UnbiasedTime utility script: a clock that a change of the device's clock setting
// cannot move. Now() is the machine's UTC time when the clock was first used, advanced by the time
// measured since then.
using System;
using System.Diagnostics;

public class UnbiasedTime
{
	private static UnbiasedTime instance;

	private readonly DateTime start = DateTime.UtcNow;
	private readonly Stopwatch elapsed = Stopwatch.StartNew();

	public static UnbiasedTime Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new UnbiasedTime();
			}
			return instance;
		}
	}

	public DateTime Now()
	{
		return start + elapsed.Elapsed;
	}
}
