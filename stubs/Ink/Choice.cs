// Stand-in for ink (Ink.Runtime): an option the story offers.
namespace Ink.Runtime
{
	public class Choice
	{
		public string text { get; internal set; }

		public int index { get; internal set; }

		/// <summary>
		/// Where the choice stands in the story ("knot.step.option"); the same choice always has the same path.
		/// </summary>
		public string sourcePath { get; internal set; }

		/// <summary>
		/// The knot the choice leads to; null when it ends the story.
		/// </summary>
		public string pathStringOnChoice { get; internal set; }
	}
}
