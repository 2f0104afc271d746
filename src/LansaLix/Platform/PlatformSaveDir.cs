using System.IO;
using UnityEngine;

namespace LansaLix.Platform
{
	/// <summary>
	/// Where a platform keeps the game's files: by default saves under the persistent data path, and archived
	/// runs in a folder inside the saves.
	/// </summary>
	public class PlatformSaveDir
	{
		public virtual string GetGameSaveDirectory()
		{
			return Path.Combine(Application.persistentDataPath, "saves");
		}

		public virtual string GetArchivedRunsDirectory()
		{
			return Path.Combine(GetGameSaveDirectory(), "archived_runs");
		}
	}
}
