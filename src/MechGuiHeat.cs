using System;

namespace EvreRa
{
	/// <summary>
	/// The heat sink dots of the damage panel.
	/// </summary>
	public partial class MechGui
	{
		/// <summary>
		/// Draws one dot per heat sink from index up to count, left to right from x, and leaves
		/// index and x after the last one. Each batch therefore fills on from the one before:
		/// submerged sinks, then the rest that work, then those lost.
		/// </summary>
		private void RenderHeatSinkBatch(ref int index, ref float x, float y, int count, int argbColour)
		{
			for (; index < count; index++)
			{
				Gui.Pane pane = CreatePane("hsdamage");
				pane.position.X = x;
				pane.position.Y = y;
				pane.SetColour(argbColour);
				x += pane.size.X;
			}
		}
	}
}
