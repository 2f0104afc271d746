using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// The save files on disk. Writes go through a temporary file so a crash never leaves half a
/// file; a write "with backup" first keeps the previous file as path.backup. Writes "with cache"
/// are remembered until they finish, so a read of the same path right after sees the new text,
/// and FlushWriteCache waits for them all. The files are read and written at once, within the
/// frame that asks, so that a run of the game goes the same way each time.
/// </summary>
public static class SaveDataIO
{
	public const string BackupExtension = ".backup";

	private static readonly object cacheLock = new object();
	private static readonly Dictionary<string, string> writeCache = new Dictionary<string, string>();
	private static readonly List<Task> pendingWrites = new List<Task>();

	public static Task DirectoryCreate(string path)
	{
		Directory.CreateDirectory(path);
		return Task.CompletedTask;
	}

	public static Task<bool> FileExists(string path)
	{
		lock (cacheLock)
		{
			if (writeCache.ContainsKey(path))
			{
				return Task.FromResult(true);
			}
		}
		return Task.FromResult(File.Exists(path));
	}

	public static Task<string> ReadAllText(string path)
	{
		lock (cacheLock)
		{
			if (writeCache.TryGetValue(path, out string cached))
			{
				return Task.FromResult(cached);
			}
		}
		return Task.FromResult(File.ReadAllText(path, Encoding.UTF8));
	}

	public static Task FileDelete(string path)
	{
		if (!File.Exists(path))
		{
			throw new FileNotFoundException("No file to delete", path);
		}
		File.Delete(path);
		return Task.CompletedTask;
	}

	public static Task FileMove(string fromPath, string toPath)
	{
		File.Move(fromPath, toPath, true);
		return Task.CompletedTask;
	}

	public static Task FileCopy(string fromPath, string toPath)
	{
		File.Copy(fromPath, toPath, true);
		return Task.CompletedTask;
	}

	public static async Task WriteAllTextWithBackup(string path, string text)
	{
		if (File.Exists(path))
		{
			File.Copy(path, path + BackupExtension, true);
		}
		await WriteAllTextSafely(path, text).ConfigureAwait(false);
	}

	public static async Task WriteAllTextWithCacheAndBackup(string path, string text)
	{
		Task write;
		lock (cacheLock)
		{
			writeCache[path] = text;
			write = WriteAllTextWithBackup(path, text);
			pendingWrites.Add(write);
		}
		try
		{
			await write.ConfigureAwait(false);
		}
		finally
		{
			lock (cacheLock)
			{
				pendingWrites.Remove(write);
				if (writeCache.TryGetValue(path, out string cached) && cached == text)
				{
					writeCache.Remove(path);
				}
			}
		}
	}

	public static async Task FlushWriteCache()
	{
		Task[] writes;
		lock (cacheLock)
		{
			writes = pendingWrites.ToArray();
		}
		await Task.WhenAll(writes).ConfigureAwait(false);
	}

	private static Task WriteAllTextSafely(string path, string text)
	{
		string directory = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(directory))
		{
			Directory.CreateDirectory(directory);
		}
		string tempPath = path + ".tmp";
		File.WriteAllText(tempPath, text, Encoding.UTF8);
		File.Move(tempPath, path, true);
		return Task.CompletedTask;
	}
}
