/*
 * Draws screen-space UI panes and texts laid out by named screen templates. A Gui finds its
 * ScreenTemplate by name and creates Panes from the template's pane entries. Each pane is rendered
 * as two coloured, textured triangles through one shared six-vertex buffer, with positions and
 * sizes given as fractions of the viewport. Mouse coordinates are converted to the same fractions
 * for hit tests, which play the pane's sound and toggle its callback. GlobalInit needs a device
 * before any rendering or mouse handling, since it records the viewport size and creates the
 * buffer.
 */
namespace EvreRa
{
	using Microsoft.DirectX.Direct3D;
	using Microsoft.DirectX;
	using System.Drawing;
	using System.Collections;


	public class Gui
	{
		/// <summary>
		/// Click target for a pane: Toggle flips active, and subclasses override it to react to the
		/// click.
		/// </summary>
		public class GuiCallback
		{
			public bool active = false;
			public virtual void Toggle()
			{
				active = !active;
			}
		}

		public class Pane
		{
			public Vector2 position;
			public Vector2 size;
			/// <summary>
			/// One ARGB colour per corner, in the order top-left, top-right, bottom-right,
			/// bottom-left, as RenderPane reads them.
			/// </summary>
			public int[] colours = new int[4];
			public string texture = "";
			/// <summary>
			/// When set, this surface is bound in place of the named texture.
			/// </summary>
			public Texture surface = null;
			/// <summary>
			/// eMax means no sound is played when the pane is clicked.
			/// </summary>
			public ESounds sound = ESounds.eMax;
			public GuiCallback target = null;
			/// <summary>
			/// Rotation about the pane's centre, in radians as taken by Matrix.RotationZ.
			/// </summary>
			public float angle = 0;
			public bool click = true;
			/// <summary>
			/// When true, texture coordinates run from 0.01 to 0.99 instead of 0 to 1, trimming the
			/// texture's outer edge.
			/// </summary>
			public bool crop = true;

			public Pane()
			{
				SetColour(System.Drawing.Color.White.ToArgb());
			}

			public Pane(ScreenTemplate.Pane paneTemplate)
			{
				position = paneTemplate.position;
				size = paneTemplate.size;
				texture = paneTemplate.texture;
				click = paneTemplate.click;
				crop = paneTemplate.crop;
				// Only the template sound name "click" maps to a sound; any other name leaves
				// eMax.
				if (paneTemplate.sound == "click")
				{
					sound = ESounds.eClick;
				}
				SetColour(paneTemplate.colour);
			}

			public void SetColour(int col)
			{
				for (int i = 0; i < 4; i++)
				{
					colours[i] = col;
				}
			}
		}
		public enum ESounds
		{
			eUpDown,
			eEnter,
			eClick,
			eShutdown,
			eMax
		}
		/// <summary>
		/// Indexed by ESounds, with eMax serving only as the array size.
		/// </summary>
		private static Sound[] guiSounds = new Sound[(int)ESounds.eMax];
		
		/// <summary>
		/// A named layout of panes, texts and edit boxes; its lookups return the first entry with
		/// the given name, or null.
		/// </summary>
		public class ScreenTemplate
		{
			public string name;
			public Pane getPane(string name)
			{
				foreach (Pane pane in panes)
				{
					if (pane.name == name)
					{
						return pane;
					}
				}
				return null;
			}
			public ArrayList panes = new ArrayList(12);
			public class Pane
			{
				public string name;
				public Vector2 position;
				public Vector2 size;
				public string texture = "";
				public string sound = "";
				public int colour = Color.White.ToArgb();
				public bool click = true;
				public bool crop = true;
			}
			public ArrayList text = new ArrayList(12);
			public class Text
			{
				public string name;
				public string text;
				public Vector2 position;
				public Vector2 size;
				public Color colour;
			}
			public Text getText(string name)
			{
				foreach (Text text in this.text)
				{
					if (text.name == name)
					{
						return text;
					}
				}
				return null;
			}
			public ArrayList editboxes = new ArrayList(12);
		}
		public static ArrayList templates = new ArrayList(12);

		public static ScreenTemplate FindScreenTemplate(string name)
		{
			foreach(ScreenTemplate screenTemplate in templates)
			{
				if (screenTemplate.name == name)
				{
					return screenTemplate;
				}
			}
			return null;
		}

		protected ArrayList panes = new ArrayList(32);
		protected Object target = null;
		protected Vector3 mousepos = Vector3.Empty;
	
		public void AddPane(Pane pane)
		{
			panes.Add(pane);
		}

		/// <summary>
		/// Builds a pane from the first template entry with this name and appends it to this gui's
		/// draw list, returning null if no entry matches. A gui made with the parameterless
		/// constructor has no template to search.
		/// </summary>
		public Pane CreatePane(string name)
		{
			foreach (ScreenTemplate.Pane pane in screenTemplate.panes)
			{
				if (pane.name == name)
				{
					return CreatePane(pane);
				}
			}
			return null;
		}

		private Pane CreatePane(ScreenTemplate.Pane paneTemplate)
		{
			Pane pane = new Pane(paneTemplate);
			panes.Add(pane);
			return pane;
		}

		private bool active = false;
		public virtual bool Active
		{
			set
			{
				this.active = value;
			}
			get
			{
				return this.active;
			}
		}

		public static void InitSound()
		{
			guiSounds[(int)ESounds.eUpDown] = new Sound("Data/Audio/gui1.wav");
			guiSounds[(int)ESounds.eEnter] = new Sound("Data/Audio/gui2.wav");
			guiSounds[(int)ESounds.eClick] = new Sound("Data/Audio/gui3.wav");
			guiSounds[(int)ESounds.eShutdown] = new Sound("Data/Audio/shutdown2.wav");
		}

		public static void GlobalDeinit()
		{
			foreach (Sound sound in guiSounds)
			{
				if (sound != null)
				{
					sound.Dispose();
				}
			}
			if (vertexBuffer != null)
			{
				vertexBuffer.Dispose();
				vertexBuffer = null;
			}
		}

		private ScreenTemplate screenTemplate = null;
		/// <summary>
		/// Maps a 0..1 screen fraction to -1..1 for GraphicsFont calls; for example, 0.25 becomes
		/// -0.5 and 1 stays 1.
		/// </summary>
		public float ToFont(float f)
		{
			return (f * 2) - 1;
		}

		public ScreenTemplate.Text GetText(string name)
		{
			foreach (ScreenTemplate.Text text in screenTemplate.text)
			{
				if (text.name == name)
				{
					return text;
				}
			}
			return null;
		}

		/// <summary>
		/// Draws the text in the colour given by its template entry.
		/// </summary>
		public void RenderText(string name)
		{
			ScreenTemplate.Text templateText = GetText(name);
			RenderFinalText(name, templateText, templateText.colour);
		}

		/// <summary>
		/// Looks the text up itself and draws it in the given colour instead of the template's.
		/// </summary>
		public void RenderText(string name, System.Drawing.Color color)
		{
			RenderFinalText(name, null, color);
		}

		private void RenderFinalText(string name, ScreenTemplate.Text text, System.Drawing.Color color)
		{
			if (text == null)
			{
				text = GetText(name);
			}
			GraphicsFont.instance.DrawTextScaled(ToFont(text.position.X), ToFont(text.position.Y), 0, text.size.X, text.size.Y, color, text.text);
		}

		/// <summary>
		/// Plays the sound as a 2D sound at a fixed volume of -2000; the sound must already have
		/// been loaded by InitSound.
		/// </summary>
		public static void PlaySound(ESounds sound)
		{
			Sound.Info info = new Sound.Info();
			info.d2 = true;
			guiSounds[(int)sound].SetVolume(-2000);
			guiSounds[(int)sound].Play(info);
		}

		public Object Target
		{
			get
			{
				return target;
			}
			// TargetSet runs only when the new value is a different reference; assigning the same
			// object again does nothing.
			set
			{
				object oldTarget = target;
				target = value;
				if (oldTarget != target)
				{
					TargetSet();
				}
			}
		}

		protected virtual void TargetSet()
		{
		}

		/// <summary>
		/// Guis registered by Init and removed by DeInit.
		/// </summary>
		public static ArrayList activeGuis = new ArrayList(16);
		static VertexBuffer vertexBuffer = null;		
		private static Vector2 viewport = Vector2.Empty;
		public static void GlobalInit(Device device)
		{
			viewport.X = device.Viewport.Width;
			viewport.Y = device.Viewport.Height;
			GlobalReinit(device);
		}

		/// <summary>
		/// The buffer lives in the default pool, so it is disposed and created again here.
		/// </summary>
		public static void GlobalReinit(Device device)
		{
			if (vertexBuffer != null)
			{
				vertexBuffer.Dispose();
			}
			// Six vertices hold the two triangles of one pane. The buffer is write-only and
			// dynamic because it is locked and rewritten for every pane drawn.
			vertexBuffer = new VertexBuffer(typeof(CustomVertex.TransformedColoredTextured), 6, device, Usage.WriteOnly | Usage.Dynamic, CustomVertex.TransformedColoredTextured.Format, Pool.Default);		
		}

		public Gui()
		{
		}

		public Gui(string name)
		{
			screenTemplate = FindScreenTemplate(name);
		}

		public virtual void Init(Device device)
		{
			Reinit(device);
			activeGuis.Add(this);
		}

		public virtual void Reinit(Device device)
		{
		}

		public virtual void DeInit()
		{
			activeGuis.Remove(this);
		}

		public void RemoveAllPanes()
		{
			panes.Clear();
		}

		/// <summary>
		/// CreatePane appends the highlight at the end of the list, so the last two slots are
		/// rewritten to put the highlight just before pane, which is then drawn over it. This
		/// expects pane to be the last entry. The highlight is centred on pane: a 0.3-wide
		/// highlight over a 0.2-wide pane at x 0.5 moves to x 0.45.
		/// </summary>
		public void insertHighlight(Pane pane, string highlight)
		{
			Pane highlightPane = CreatePane(highlight);
			panes[panes.Count - 2] = highlightPane; 
			panes[panes.Count - 1] = pane; 
			highlightPane.position = pane.position;
			highlightPane.position.X -= (highlightPane.size.X - pane.size.X) / 2;
			highlightPane.position.Y -= (highlightPane.size.Y - pane.size.Y) / 2;
		}

		/// <summary>
		/// Converts fractions to pixels and builds a w by h rectangle at the origin. It then moves
		/// the rectangle's centre to the origin, rotates it by angle, and moves it to x + w/2, y +
		/// h/2. For example, an 800x600 viewport with position (0.25, 0.5) and size (0.5, 0.1)
		/// gives a 400x60 quad at pixel (200, 300).
		/// </summary>
		private void RenderPane(Device device, float fx, float fy, float fw, float fh, Pane pane)
		{
			int w = (int)(fw * viewport.X);
			int h = (int)(fh * viewport.Y);
			int x = (int)(fx * viewport.X);
			int y = (int)(fy * viewport.Y);

			Vector3[] positions = new Vector3[4];
			positions[0].X = 0;
			positions[0].Y = 0;
			positions[0].Z = 0;
			positions[1].X = w;
			positions[1].Y = 0;
			positions[1].Z = 0;
			positions[2].X = w;
			positions[2].Y = h;
			positions[2].Z = 0;
			positions[3].X = 0;
			positions[3].Y = h;
			positions[3].Z = 0;
						
			Matrix matrix = Matrix.Translation(-(w / 2), -(h / 2), 0);
			if (pane.angle != 0.0F)
			{
				matrix *= Matrix.RotationZ(pane.angle);
			}
			matrix *= Matrix.Translation(x + (w / 2), y + (h / 2), 0);
			for (int i = 0; i < 4; i++)
			{
				positions[i] = Vector3.TransformCoordinate(positions[i], matrix);
			}
			
			// Locking with size zero covers the whole buffer, and all six vertices are written
			// before Unlock.
			CustomVertex.TransformedColoredTextured[] verts = (CustomVertex.TransformedColoredTextured[])vertexBuffer.Lock(0, 0);

			float z = 0;
			float xmin = 0.01F;
			float xmax = 0.99F;
			if (!pane.crop)
			{
				xmin = 0.0F;
				xmax = 1.0F;
			}

			verts[0].X = positions[0].X;
			verts[0].Y = positions[0].Y;
			verts[0].Z = z;
			verts[0].Rhw = 1;
			verts[0].Tu = xmin;
			verts[0].Tv = xmin;
			verts[0].Color = pane.colours[0];

			verts[1].X = positions[1].X;
			verts[1].Y = positions[1].Y;
			verts[1].Z = z;
			verts[1].Rhw = 1;
			verts[1].Tu = xmax;
			verts[1].Tv = xmin;
			verts[1].Color = pane.colours[1];

			verts[2].X = positions[2].X;
			verts[2].Y = positions[2].Y;
			verts[2].Z = z;
			verts[2].Rhw = 1;
			verts[2].Tu = xmax;
			verts[2].Tv = xmax;
			verts[2].Color = pane.colours[2];

			// Vertices 3 to 5 form the second triangle: top-left, bottom-right and bottom-left.
			verts[3].X = positions[0].X;
			verts[3].Y = positions[0].Y;
			verts[3].Z = z;
			verts[3].Rhw = 1;
			verts[3].Tu = xmin;
			verts[3].Tv = xmin;
			verts[3].Color = pane.colours[0];

			verts[4].X = positions[2].X;
			verts[4].Y = positions[2].Y;
			verts[4].Z = z;
			verts[4].Rhw = 1;
			verts[4].Tu = xmax;
			verts[4].Tv = xmax;
			verts[4].Color = pane.colours[2];

			verts[5].X = positions[3].X;
			verts[5].Y = positions[3].Y;
			verts[5].Z = z;
			verts[5].Rhw = 1;
			verts[5].Tu = xmin;
			verts[5].Tv = xmax;
			verts[5].Color = pane.colours[3];

			// A pane with its own surface ignores its texture name.
			if (pane.surface != null)
			{
				Textures.SetTexture("", device);
				device.SetTexture(0, pane.surface);
			}
			else
			{
				Textures.SetTexture(pane.texture, device);
			}
			vertexBuffer.Unlock();
			device.SetStreamSource(0, vertexBuffer, 0);
			device.VertexFormat = CustomVertex.TransformedColoredTextured.Format;
			// Each call draws one triangle from three consecutive vertices, starting at vertex 0
			// and at vertex 3.
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 1);
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 3, 1);
		}
		public virtual void Process(float Time)
		{
			
		}

		/// <summary>
		/// Does nothing unless the gui is active. It wraps its own BeginScene and EndScene and
		/// draws the panes in list order.
		/// </summary>
		public virtual void Render(Device device)
		{
			if (active)
			{
				device.BeginScene();
				device.Transform.World = Matrix.Identity;
				device.Material = RenderUtils.instance.WhiteMaterial;
				foreach (Pane pane in panes)
				{
					RenderPane(device, pane.position.X, pane.position.Y, pane.size.X, pane.size.Y, pane);
				}
				device.EndScene();
			}
		}

		/// <summary>
		/// Uses the last position stored by MouseMove. Edges count as inside, and panes with click
		/// off never match.
		/// </summary>
		public bool MouseHover(Pane pane)
		{
			if (pane.click && 
				mousepos.X >= pane.position.X &&
				mousepos.X <= pane.position.X + pane.size.X &&
				mousepos.Y >= pane.position.Y &&
				mousepos.Y <= pane.position.Y + pane.size.Y)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Stores the pointer as a viewport fraction; for example, x 400 on an 800-pixel viewport
		/// gives 0.5.
		/// </summary>
		public virtual void MouseMove(int x, int y)
		{
			mousepos.X = x / viewport.X;
			mousepos.Y = y / viewport.Y;
		}

		/// <summary>
		/// Only the first matching pane in list order reacts. True is returned even if that pane
		/// has no sound or callback, and an inactive gui always returns false.
		/// </summary>
		public bool MouseDown(int x, int y)
		{
			if (active)
			{
				float fx = (float)x;
				float fy = (float)y;
				fx /= viewport.X;
				fy /= viewport.Y;

				foreach (Pane pane in panes)
				{
					if (pane.click && 
						fx >= pane.position.X &&
						fx <= pane.position.X + pane.size.X &&
						fy >= pane.position.Y &&
						fy <= pane.position.Y + pane.size.Y)
					{
						if (pane.sound != ESounds.eMax)
						{
							PlaySound(pane.sound);
						}
						if (pane.target != null)
						{
							pane.target.Toggle();
						}
						return true;
					}
				}
			}
			return false;
		}
	}
}
