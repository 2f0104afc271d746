/// <summary>
/// Relic effect that returns end-of-turn energy conservation parameters. These come only from two
/// factories, each pairing a mode with an optional amount.
/// </summary>
public interface IConserveEnergyEndOfTurnRelicEffect : IRelicEffect
{
	IConserveEnergyEndOfTurnRelicEffect.ConserveParamaters GetConserveParameters();

	public sealed class ConserveParamaters
	{
		public IConserveEnergyEndOfTurnRelicEffect.ConserveMode Mode { get; private set; }

		/// <summary>
		/// Nullable: CreateFlatAmount sets it, and CreateAll leaves it null.
		/// </summary>
		public int? Amount { get; private set; }

		/// <summary>
		/// Private, so code outside the class gets parameters only through the two factories.
		/// </summary>
		private ConserveParamaters()
		{
		}

		public static IConserveEnergyEndOfTurnRelicEffect.ConserveParamaters CreateFlatAmount(int amount)
		{
			return new IConserveEnergyEndOfTurnRelicEffect.ConserveParamaters
			{
				Mode = IConserveEnergyEndOfTurnRelicEffect.ConserveMode.FlatAmount,
				Amount = amount
			};
		}

		public static IConserveEnergyEndOfTurnRelicEffect.ConserveParamaters CreateAll()
		{
			return new IConserveEnergyEndOfTurnRelicEffect.ConserveParamaters
			{
				Mode = IConserveEnergyEndOfTurnRelicEffect.ConserveMode.All
			};
		}
	}

	public enum ConserveMode
	{
		/// <summary>
		/// Zero default; neither factory produces it.
		/// </summary>
		Unspecified,
		FlatAmount,
		All
	}
}
