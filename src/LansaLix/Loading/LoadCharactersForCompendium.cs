/*
 * Loads the given characters' assets for the compendium through the base task's DLC filter. It
 * passes no onDone, so nothing is called back when loading ends.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Loading
{
	public sealed class LoadCharactersForCompendium : AssetLoadingTask
	{
		private readonly IReadOnlyList<CharacterData> characters;

		public LoadCharactersForCompendium(IReadOnlyList<CharacterData> characters, LoadingScreen.DisplayStyle displayStyle)
			: base(displayStyle, null)
		{
			this.characters = characters;
		}

		protected override void StartLoad(AssetLoadingManager manager, AssetLoadingManager.DoesOwnerPassFilter filter, Action callback)
		{
			manager.LoadCharactersForCompendium(characters, filter, callback);
		}
	}
}
