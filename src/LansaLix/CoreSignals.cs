namespace LansaLix
{
	/// <summary>
	/// Signals of the framework that any object may dispatch or listen to.
	/// </summary>
	public static class CoreSignals
	{
		/// <summary>
		/// The new input device type, then the previous one.
		/// </summary>
		public static readonly Signal<InputDeviceType, InputDeviceType> InputModeChanged = new Signal<InputDeviceType, InputDeviceType>();

		public static readonly Signal<CoreInputControlMapping> ControlMappingTriggered = new Signal<CoreInputControlMapping>();

		public static readonly Signal<Damage.Type> DamageAppliedPlaySound = new Signal<Damage.Type>();

		public static readonly Signal AdaptiveMusicBoardUpdated = new Signal();

		public static readonly Signal CameraArrivedAtDestination = new Signal();
	}
}
