using System.Collections.Generic;

/// <summary>
/// The covenant rank the logbook shows enemies at; option 0 is rank 0, with no covenant changes.
/// It hides no enemy.
/// </summary>
public sealed class CovenantRankFilter : OptionsFilter
{
	private const int NumRanks = 5;

	public override bool AppliesToUndiscoveredCards => true;

	public override bool FilterCardState(CardState card, SaveManager saveManager)
	{
		return true;
	}

	public override bool FilterCharacterData(CharacterData character, bool isDiscovered, SaveManager saveManager)
	{
		return true;
	}

	public override List<OptionDisplay> GetOptions()
	{
		List<OptionDisplay> options = new List<OptionDisplay>();
		for (int i = 0; i < NumRanks; i++)
		{
			options.Add(new OptionDisplay(i.ToString(), string.Empty, i));
		}
		return options;
	}

	public int GetSelectedIndex()
	{
		return OptionIndex;
	}
}
