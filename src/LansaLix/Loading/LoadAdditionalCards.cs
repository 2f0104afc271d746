using System;
using System.Collections.Generic;

namespace LansaLix.Loading
{
	/// <summary>
	/// Loads the assets of cards that come into play mid-run (and, with loadSpawnedCharacters, of the characters
	/// they spawn), then calls onDone.
	/// </summary>
	public sealed class LoadAdditionalCards : AssetLoadingTask
	{
		private readonly List<CardData> cards;
		private readonly bool loadSpawnedCharacters;

		public LoadAdditionalCards(List<CardData> cards, bool loadSpawnedCharacters, LoadingScreen.DisplayStyle displayStyle, Action onDone)
			: base(displayStyle, onDone)
		{
			this.cards = cards;
			this.loadSpawnedCharacters = loadSpawnedCharacters;
		}

		protected override void StartLoad(AssetLoadingManager manager, AssetLoadingManager.DoesOwnerPassFilter filter, Action callback)
		{
			manager.LoadAdditionalCards(cards, loadSpawnedCharacters, true, filter, callback);
		}
	}
}
