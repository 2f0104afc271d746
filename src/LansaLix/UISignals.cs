namespace LansaLix
{
	public static class UISignals
	{
		/// <summary>
		/// A control landed on a UI component.
		/// </summary>
		public static readonly Signal<CoreInputControlMapping, IGameUIComponent> GameUITriggered = new Signal<CoreInputControlMapping, IGameUIComponent>();
	}
}
