namespace LansaLix
{
	public static class IHasUnityObjectNullCheckExtensions
	{
		/// <summary>
		/// True for a null reference, and for an engine object that has been destroyed.
		/// </summary>
		public static bool IsNullOrDestroyed(this IHasUnityObjectNullCheck value)
		{
			return value.OrNull() == null;
		}
	}
}
