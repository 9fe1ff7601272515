/*
 * Queues text during a frame and draws it all in one batch, between the font's render-state setup
 * and restore. The queue is emptied after each render, so text must be added again every frame to
 * stay visible.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using System.Collections;
using System.Drawing;

namespace EvreRa
{
	/// <summary>
	/// Summary description for TextList.
	/// </summary>
	public class TextList
	{
		public static TextList instance = new TextList();

		public class Info
		{
			public Vector2 position;
			public Vector2 size;
			public Color color;

			public string text;
			
			public Info(){}

			public Info( float px, float py, float sx, float sy, Color col, string txt) 
			{
				position.X = px;
				position.Y = py;
				size.X = sx;
				size.Y = sy;
				color = col;
				text = txt;
			}
		}

		/// <summary>
		/// Items are drawn in the order they were added.
		/// </summary>
		private ArrayList list = new ArrayList(32);

		public TextList()
		{
		}


		public void addText(Info info)
		{
			list.Add(info);
		}

		public void render(Device device)
		{
			GraphicsFont.instance.setUpRenderState(device);
			foreach(Info txt in list)
			{
				GraphicsFont.instance.drawText(txt.position.X, txt.position.Y, 0, 
					txt.size.X, txt.size.Y, txt.color, txt.text);
			}
			GraphicsFont.instance.restoreRenderState(device);
			// Clearing here means each queued item is shown for exactly one render.
			clear();
		}

		public void clear()
		{
			list.Clear();
		}

	}
}
