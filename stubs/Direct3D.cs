// Stand-in for Managed DirectX 1.1 Direct3D: a plain device that draws no 3D, needs no texture
// file, and keeps the vertex data the program writes or reads (see README). Only what the
// program calls is here.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	[Flags] public enum VertexFormats { Position = 2, Transformed = 4, Normal = 16, PointSize = 32, Diffuse = 64, Texture0 = 0, Texture1 = 256 }
	[Flags] public enum Usage { None = 0, RenderTarget = 1, WriteOnly = 8, Points = 64, Dynamic = 512 }
	[Flags] public enum LockFlags { None = 0, NoSystemLock = 2048 }
	[Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
	[Flags] public enum MeshFlags { Managed = 0x220, SystemMemory = 0x110, SimplifyVertex = 2 }
	[Flags] public enum CreateFlags { SoftwareVertexProcessing = 32 }
	public enum Pool { Default, Managed }
	public enum Format { X8R8G8B8 = 22 }
	public enum PrimitiveType { PointList = 1, LineStrip = 3, TriangleStrip = 5 }
	public enum Blend { Zero = 1, One, SourceAlpha = 5, InvSourceAlpha }
	public enum Cull { None = 1, CounterClockwise = 3 }
	public enum FogMode { Linear = 3 }
	public enum LightType { Point = 1, Spot, Directional }
	public enum DeviceType { Hardware = 1 }
	public enum SwapEffect { Discard = 1 }
	public enum DepthFormat { D16 = 80 }

	public struct Material
	{
		public Color Ambient, Diffuse;
	}

	public struct ExtendedMaterial
	{
		public Material Material3D;
	}

	public struct Viewport
	{
		public int X, Y, Width, Height;
	}

	public struct DisplayMode
	{
		public Format Format;
	}

	public class Caps
	{
		/// <summary>
		/// Fixed at 8 in this stub; in Direct3D the count comes from the driver and differs between
		/// devices.
		/// </summary>
		public int MaxActiveLights { get { return 8; } }
	}

	public class PresentParameters
	{
		public bool Windowed = true;
		public SwapEffect SwapEffect = SwapEffect.Discard;
		public bool EnableAutoDepthStencil;
		public DepthFormat AutoDepthStencilFormat;
	}

	public class RenderStateManager
	{
		public bool ZBufferEnable = true, ZBufferWriteEnable = true, Lighting = true, FogEnable, AlphaBlendEnable,
			NormalizeNormals, PointSpriteEnable, PointScaleEnable;
		public Cull CullMode = Cull.CounterClockwise;
		public Blend SourceBlend = Blend.One, DestinationBlend = Blend.Zero, AlphaSourceBlend = Blend.One, AlphaDestinationBlend = Blend.Zero;
		public float PointSizeMin, PointScaleA, PointScaleB, PointScaleC, FogStart, FogEnd;
		public FogMode FogVertexMode;
		public Color FogColor, Ambient;
	}

	public class Transforms
	{
		public Matrix World = Matrix.Identity, View = Matrix.Identity, Projection = Matrix.Identity;
	}

	public class Light
	{
		public LightType Type = LightType.Directional;
		public Color Diffuse, Ambient;
		public Vector3 Position, Direction;
		public float Range, Falloff, Attenuation0, Attenuation1, Attenuation2, InnerConeAngle, OuterConeAngle;
		public bool Enabled;

		/// <summary>
		/// Empty in this stub, so no light setting ever reaches a device; in Direct3D, Commit
		/// applies the light's values to the device.
		/// </summary>
		public void Commit() { }
	}

	public class LightsCollection
	{
		Light[] lights = new Light[8];

		public Light this[int i]
		{
			get
			{
				if (lights[i] == null)
					lights[i] = new Light();
				return lights[i];
			}
		}
	}

	public class Surface : IDisposable
	{
		public void Dispose() { }
	}

	public class BaseTexture : IDisposable
	{
		public void Dispose() { }
	}

	public class Texture : BaseTexture
	{
		public Texture(Device device, int width, int height, int levels, Usage usage, Format format, Pool pool) { }

		public Surface GetSurfaceLevel(int level) { return new Surface(); }
	}

	public sealed class TextureLoader
	{
		/// <summary>Needs no file: every texture is a blank placeholder.</summary>
		public static Texture FromFile(Device device, string path)
		{
			return new Texture(device, 1, 1, 1, Usage.None, Format.X8R8G8B8, Pool.Managed);
		}
	}

	public class VertexBufferDescription
	{
		public VertexFormats VertexFormat;
	}

	/// <summary>Keeps its vertices as a typed array; Lock hands that array out.</summary>
	public class VertexBuffer : IDisposable
	{
		internal Array data;
		VertexBufferDescription description = new VertexBufferDescription();

		public VertexBuffer(Type vertexType, int count, Device device, Usage usage, VertexFormats format, Pool pool)
		{
			data = Array.CreateInstance(vertexType, count);
			description.VertexFormat = format;
		}

		internal VertexBuffer(Array vertices, VertexFormats format)
		{
			data = vertices;
			description.VertexFormat = format;
		}

		public VertexBufferDescription Description { get { return description; } }

		/// <summary>
		/// Every Lock overload in this stub ignores offset, size, type and flags and hands out the
		/// whole stored array itself, so writes land in the buffer at once; Direct3D locks just the
		/// requested range.
		/// </summary>
		public Array Lock(int offset, LockFlags flags) { return data; }

		public Array Lock(int offset, int size) { return data; }

		public Array Lock(int offset, Type type, LockFlags flags, params int[] ranks) { return data; }

		public GraphicsStream Lock(int offset, int size, LockFlags flags) { return new GraphicsStream(data); }

		public void Unlock() { }

		public void Dispose() { }
	}

	/// <summary>A view of vertex data, or of a mesh's adjacency.</summary>
	public class GraphicsStream
	{
		internal Array data;

		internal GraphicsStream(Array data) { this.data = data; }
	}

	public class CustomVertex
	{
		internal interface IPosition { Vector3 Position { get; } }

		public struct PositionNormalTextured : IPosition
		{
			public float X, Y, Z, Nx, Ny, Nz, Tu, Tv;
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;
			public Vector3 Position { get { return new Vector3(X, Y, Z); } }
		}

		public struct PositionNormal : IPosition
		{
			public float X, Y, Z, Nx, Ny, Nz;
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal;
			public Vector3 Position { get { return new Vector3(X, Y, Z); } }
		}

		public struct PositionColored : IPosition
		{
			public float X, Y, Z;
			public int Color;
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
			public PositionColored(Vector3 v, int c) { X = v.X; Y = v.Y; Z = v.Z; Color = c; }
			public Vector3 Position { get { return new Vector3(X, Y, Z); } set { X = value.X; Y = value.Y; Z = value.Z; } }
		}

		public struct TransformedColoredTextured
		{
			public float X, Y, Z, Rhw, Tu, Tv;
			public int Color;
			public const VertexFormats Format = VertexFormats.Transformed | VertexFormats.Diffuse | VertexFormats.Texture1;
		}
	}

	/// <summary>
	/// The device: keeps its states, transforms, lights and the window it belongs to. Clear and
	/// Present are where the Direct3DX Font stand-in's text reaches the window.
	/// </summary>
	public class Device : IDisposable
	{
		internal Control window;
		internal Bitmap backBuffer;
		internal Color clearColour = Color.Black;
		RenderStateManager renderState = new RenderStateManager();
		Transforms transform = new Transforms();
		LightsCollection lights = new LightsCollection();
		Caps caps = new Caps();
		BaseTexture[] textures = new BaseTexture[8];
		Surface windowTarget = new Surface();
		Surface renderTarget;

		public Material Material;
		public VertexFormats VertexFormat;
		public Viewport Viewport;

		/// <summary>
		/// Adapter, device type, flags and presentation parameters are ignored in this stub; the
		/// viewport and back-buffer bitmap take the window's client size, at least 1 by 1, and
		/// nothing here resizes them later.
		/// </summary>
		public Device(int adapter, DeviceType type, Control window, CreateFlags flags, params PresentParameters[] presentParameters)
		{
			this.window = window;
			Viewport.Width = Math.Max(1, window.ClientSize.Width);
			Viewport.Height = Math.Max(1, window.ClientSize.Height);
			backBuffer = new Bitmap(Viewport.Width, Viewport.Height);
			renderTarget = windowTarget;
		}

		public RenderStateManager RenderState { get { return renderState; } }
		public Transforms Transform { get { return transform; } }
		public LightsCollection Lights { get { return lights; } }
		public Caps DeviceCaps { get { return caps; } }
		public DisplayMode DisplayMode
		{
			// Always X8R8G8B8 in this stub, whatever mode the display is really in.
			get { DisplayMode m = new DisplayMode(); m.Format = Format.X8R8G8B8; return m; }
		}

		public void Clear(ClearFlags flags, Color colour, float z, int stencil)
		{
			// Only the colour target is cleared, into the bitmap, and only while the window's
			// surface is the target; the z and stencil values are ignored, as this stub keeps no
			// depth buffer.
			if ((flags & ClearFlags.Target) != 0 && DrawingToWindow)
			{
				using (Graphics g = Graphics.FromImage(backBuffer))
					g.Clear(colour);
			}
		}

		public void BeginScene() { }
		public void EndScene() { }

		/// <summary>Shows what was written since the last Clear in the window.</summary>
		public void Present()
		{
			if (window.IsDisposed)
				return;
			using (Graphics g = window.CreateGraphics())
				g.DrawImageUnscaled(backBuffer, 0, 0);
		}

		public void SetTexture(int stage, BaseTexture texture) { textures[stage] = texture; }
		public void SetStreamSource(int stream, VertexBuffer buffer, int offset) { }
		/// <summary>
		/// Draws nothing in this stub, and SetStreamSource keeps no buffer, so vertex data never
		/// reaches the window, unlike Direct3D.
		/// </summary>
		public void DrawPrimitives(PrimitiveType type, int start, int count) { }
		public Surface GetRenderTarget(int index) { return renderTarget; }

		public void SetRenderTarget(int index, Surface surface) { renderTarget = surface; }

		/// <summary>Text reaches the window only while the window's own surface is the target.</summary>
		internal bool DrawingToWindow { get { return renderTarget == windowTarget; } }

		public void Dispose() { backBuffer.Dispose(); }
	}

	public class ColorOperator
	{
		public static Color Lerp(Color a, Color b, float s)
		{
			return Color.FromArgb((int)(a.A + (b.A - a.A) * s), (int)(a.R + (b.R - a.R) * s), (int)(a.G + (b.G - a.G) * s), (int)(a.B + (b.B - a.B) * s));
		}
	}
}
