using System;

/// <summary>
/// The run's random streams, one per RngId. Each deterministic stream starts from a value mixed from the run's
/// seed, the stream and the map node the player is at, so streams never disturb each other and a node's draws do
/// not depend on how many numbers earlier nodes used. The streams' positions live in the run's RandomState, so a
/// saved run goes on with the same numbers. NonDeterministic draws from the clock-seeded generator and is never
/// saved. While the save manager previews, draws come from a copy of the streams taken at the first preview draw
/// after a real one, so a preview does not move the real streams and draws what the real play will draw next.
/// </summary>
public static class RandomManager
{
	private static readonly int StreamCount = Enum.GetValues(typeof(RngId)).Length;

	private static readonly Random nonDeterministic = new Random();
	private static RandomState state = new RandomState();
	private static SaveManager owner;
	private static long[] previewStreams;
	private static bool lastDrawWasPreview;

	/// <summary>
	/// Binds the streams to a run's random state, restoring their positions (streams the state has no entry
	/// for start afresh).
	/// </summary>
	public static void Init(RandomState randomState, SaveManager saveManager)
	{
		state = randomState ?? new RandomState();
		owner = saveManager;
		lastDrawWasPreview = false;
		EnsureStreams();
	}

	/// <summary>
	/// Moves to the next map node: every deterministic stream starts afresh for it.
	/// </summary>
	public static void AdvanceToNextNode()
	{
		state.nodeIndex++;
		EnsureStreams();
		for (int i = 0; i < StreamCount; i++)
		{
			state.streamStates[i] = StartValue(i, 0);
		}
		lastDrawWasPreview = false;
	}

	/// <summary>
	/// Restarts one stream from a value mixed with salt, so that its draws depend only on the salt from here on.
	/// </summary>
	public static void ResetRng(RngId id, int salt)
	{
		EnsureStreams();
		state.streamStates[(int)id] = StartValue((int)id, salt);
		lastDrawWasPreview = false;
	}

	/// <summary>
	/// An integer from min (included) to max (excluded); min when max &lt;= min.
	/// </summary>
	public static int Range(int min, int max, RngId id)
	{
		if (max <= min)
		{
			return min;
		}
		if (id == RngId.NonDeterministic)
		{
			lock (nonDeterministic)
			{
				return nonDeterministic.Next(min, max);
			}
		}

		EnsureStreams();
		long[] streams = CurrentStreams();
		ulong next;
		if (streams == null)
		{
			long position = state.streamStates[(int)id];
			next = Step(ref position);
			state.streamStates[(int)id] = position;
		}
		else
		{
			next = Step(ref streams[(int)id]);
		}
		ulong span = (ulong)((long)max - min);
		return (int)(min + (long)(next % span));
	}

	/// <summary>
	/// The preview copy while the owner previews, taken afresh at the first preview draw after a real one; null
	/// otherwise.
	/// </summary>
	private static long[] CurrentStreams()
	{
		bool preview = owner != null && owner.PreviewMode;
		if (!preview)
		{
			lastDrawWasPreview = false;
			return null;
		}
		if (!lastDrawWasPreview || previewStreams == null)
		{
			previewStreams = state.streamStates.ToArray();
			lastDrawWasPreview = true;
		}
		return previewStreams;
	}

	private static void EnsureStreams()
	{
		for (int i = state.streamStates.Count; i < StreamCount; i++)
		{
			state.streamStates.Add(StartValue(i, 0));
		}
	}

	private static long StartValue(int stream, int salt)
	{
		ulong mixed = (ulong)(uint)state.seed;
		mixed = Mix(mixed ^ ((ulong)(uint)stream << 32));
		mixed = Mix(mixed ^ (ulong)(uint)state.nodeIndex);
		mixed = Mix(mixed ^ ((ulong)(uint)salt << 16));
		return (long)mixed;
	}

	// SplitMix64: the position moves by a fixed odd step and is scrambled into the output.
	private static ulong Step(ref long position)
	{
		position = unchecked(position + (long)0x9E3779B97F4A7C15UL);
		return Mix((ulong)position);
	}

	private static ulong Mix(ulong z)
	{
		unchecked
		{
			z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
			z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
			return z ^ (z >> 31);
		}
	}
}
