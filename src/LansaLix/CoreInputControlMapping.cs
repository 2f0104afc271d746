namespace LansaLix
{
	/// <summary>
	/// One control as the input system reports it: the control's id, the kind of input that produced it
	/// (inputTypeID, 0 for the pointer) and whether it repeats a control that is being held.
	/// </summary>
	public class CoreInputControlMapping
	{
		/// <summary>
		/// The framework's own control ids; a game numbers its controls after these.
		/// </summary>
		public enum InputControlId : uint
		{
			OldUI_Select = 1
		}

		public readonly uint inputTypeID;

		private readonly uint id;
		private readonly bool held;

		public CoreInputControlMapping(uint id, uint inputTypeID = 0, bool held = false)
		{
			this.id = id;
			this.inputTypeID = inputTypeID;
			this.held = held;
		}

		public uint GetID()
		{
			return id;
		}

		public bool IsNotHeld()
		{
			return !held;
		}
	}
}
