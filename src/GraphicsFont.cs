using System;
using System.Collections;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	/// <summary>
	/// Screen text through Direct3DX fonts. Scaled text is queued in TextList and drawn once a
	/// frame; its position is in -1..1 viewport space (see Gui.ToFont), its size a fraction of the
	/// viewport. DrawText, FontHeight and GetTextExtent work in pixels with the default font.
	/// </summary>
	public class GraphicsFont
	{
		public static GraphicsFont instance = new GraphicsFont();

		private const int defaultHeight = 16;
		private Device device = null;
		private Hashtable fonts = new Hashtable(16);
		private bool lighting;
		private bool zBuffer;

		public GraphicsFont()
		{
		}

		public void Init(Device dev)
		{
			device = dev;
		}

		public void DeInit()
		{
			foreach (Microsoft.DirectX.Direct3D.Font font in fonts.Values)
			{
				font.Dispose();
			}
			fonts.Clear();
		}

		/// <summary>
		/// One font per pixel height, made the first time that height is asked for.
		/// </summary>
		private Microsoft.DirectX.Direct3D.Font getFont(int height)
		{
			Microsoft.DirectX.Direct3D.Font font = (Microsoft.DirectX.Direct3D.Font)fonts[height];
			if (font == null)
			{
				font = new Microsoft.DirectX.Direct3D.Font(device, new System.Drawing.Font(FontFamily.GenericSansSerif, height, GraphicsUnit.Pixel));
				fonts[height] = font;
			}
			return font;
		}

		public float FontHeight
		{
			get { return defaultHeight; }
		}

		public void DrawTextScaled(float x, float y, float z, float scaleX, float scaleY, Color color, string text)
		{
			TextList.instance.addText(new TextList.Info(x, y, scaleX, scaleY, color, text));
		}

		public void DrawText(float px, float py, Color color, string text)
		{
			getFont(defaultHeight).DrawText(null, text, (int)px, (int)py, color);
		}

		public SizeF GetTextExtent(string text)
		{
			Rectangle r = getFont(defaultHeight).MeasureString(null, text, DrawTextFormat.None, Color.White);
			return new SizeF(r.Width, r.Height);
		}

		public void setUpRenderState(Device dev)
		{
			lighting = dev.RenderState.Lighting;
			zBuffer = dev.RenderState.ZBufferEnable;
			dev.RenderState.Lighting = false;
			dev.RenderState.ZBufferEnable = false;
		}

		public void drawText(float x, float y, float z, float scaleX, float scaleY, Color color, string text)
		{
			float px = (x + 1.0f) * 0.5f * device.Viewport.Width;
			float py = (y + 1.0f) * 0.5f * device.Viewport.Height;
			int height = Math.Max(6, (int)(scaleY * device.Viewport.Height));
			getFont(height).DrawText(null, text, (int)px, (int)py, color);
		}

		public void restoreRenderState(Device dev)
		{
			dev.RenderState.Lighting = lighting;
			dev.RenderState.ZBufferEnable = zBuffer;
		}
	}
}
