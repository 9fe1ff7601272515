// Stand-in for Managed DirectX 1.1 Direct3DX (meshes, frame hierarchies, geometry, fonts).
// Meshes do real geometry, since picking, line of sight and bounds run through them: FromFile
// reads the vertices and faces of a text .x file, Box builds a box, Intersect tests a ray
// against the triangles. Drawing a mesh draws nothing. Font writes its text into the window
// with System.Drawing. See README.
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace Microsoft.DirectX.Direct3D
{
	/// <summary>
	/// Only Dist is kept here; the Direct3DX structure also carries FaceIndex, U and V.
	/// </summary>
	public struct IntersectInformation
	{
		public float Dist;
	}

	public struct MeshData
	{
		public Mesh Mesh;
	}

	public class EffectInstance { }

	public class SkinInformation { }

	public class MeshContainer
	{
		public string Name;
		public MeshData MeshData;
	}

	public class Frame
	{
		public string Name;
		public Matrix TransformationMatrix = Matrix.Identity;
		public MeshContainer MeshContainer;
		public Frame FrameSibling;
		public Frame FrameFirstChild;
	}

	public abstract class AllocateHierarchy
	{
		public abstract Frame CreateFrame(string name);

		public abstract MeshContainer CreateMeshContainer(string name, MeshData meshData, ExtendedMaterial[] materials,
			EffectInstance effectInstances, GraphicsStream adjacency, SkinInformation skinInfo);
	}

	public class AnimationRootFrame
	{
		public Frame FrameHierarchy;
	}

	public class Mesh : IDisposable
	{
		CustomVertex.PositionNormalTextured[] vertices;
		int[] indices;

		internal Mesh(ArrayList positions, ArrayList triangles)
		{
			vertices = new CustomVertex.PositionNormalTextured[positions.Count];
			for (int i = 0; i < vertices.Length; i++)
			{
				Vector3 p = (Vector3)positions[i];
				vertices[i].X = p.X; vertices[i].Y = p.Y; vertices[i].Z = p.Z;
			}
			indices = (int[])triangles.ToArray(typeof(int));
		}

		Mesh(Mesh copy)
		{
			vertices = (CustomVertex.PositionNormalTextured[])copy.vertices.Clone();
			indices = copy.indices;
		}

		public int NumberVertices { get { return vertices.Length; } }
		public VertexFormats VertexFormat { get { return CustomVertex.PositionNormalTextured.Format; } }
		/// <summary>
		/// Wraps the vertex array in a new buffer on each get, where Direct3DX returns the mesh's
		/// own buffer.
		/// </summary>
		public VertexBuffer VertexBuffer { get { return new VertexBuffer(vertices, VertexFormat); } }

		public void DrawSubset(int subset) { }

		/// <summary>
		/// Releases nothing, whereas the Direct3DX mesh frees its device buffers here.
		/// </summary>
		public void Dispose() { }

		/// <summary>Nearest triangle the ray (pos + t dir, t >= 0) crosses; Dist is t.</summary>
		public bool Intersect(Vector3 pos, Vector3 dir, out IntersectInformation hit)
		{
			hit = new IntersectInformation();
			bool found = false;
			for (int f = 0; f < indices.Length / 3; f++)
			{
				Vector3 a = vertices[indices[f * 3]].Position, b = vertices[indices[f * 3 + 1]].Position, c = vertices[indices[f * 3 + 2]].Position;
				Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(dir, e2);
				float det = Vector3.Dot(e1, p);
				if (Math.Abs(det) < 1e-9f)
					continue;
				Vector3 s = pos - a;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0 || u > 1)
					continue;
				Vector3 q = Vector3.Cross(s, e1);
				float v = Vector3.Dot(dir, q) / det;
				if (v < 0 || u + v > 1)
					continue;
				float t = Vector3.Dot(e2, q) / det;
				if (t >= 0 && (!found || t < hit.Dist))
				{
					found = true;
					hit.Dist = t;
				}
			}
			return found;
		}

		public static Mesh Box(Device device, float width, float height, float depth)
		{
			ArrayList p = new ArrayList(), t = new ArrayList();
			for (int i = 0; i < 8; i++)
				p.Add(new Vector3((i & 1) == 0 ? -width / 2 : width / 2, (i & 2) == 0 ? -height / 2 : height / 2, (i & 4) == 0 ? -depth / 2 : depth / 2));
			int[] faces = { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3 };
			t.AddRange(faces);
			return new Mesh(p, t);
		}

		/// <summary>Takes a copy: the stand-in's meshes have nothing to weld.</summary>
		public static Mesh Clean(Mesh mesh, GraphicsStream adjacencyIn, GraphicsStream adjacencyOut)
		{
			return new Mesh(mesh);
		}

		/// <summary>Keeps every vertex: nothing is drawn, so a level of detail gains nothing.</summary>
		public static Mesh Simplify(Mesh mesh, GraphicsStream adjacency, GraphicsStream weights, int minValue, MeshFlags options)
		{
			return new Mesh(mesh);
		}

		public static Mesh FromFile(string path, MeshFlags flags, Device device, out GraphicsStream adjacency)
		{
			XFile x = new XFile(path);
			// Holds the triangle indices rather than the per-face neighbour list that Direct3DX
			// returns as adjacency.
			adjacency = new GraphicsStream(x.mesh.indices);
			return x.mesh;
		}

		public static Mesh FromFile(string path, MeshFlags flags, Device device, out GraphicsStream adjacency, out ExtendedMaterial[] materials)
		{
			// Always empty, where Direct3DX gives one entry per material in the file.
			materials = new ExtendedMaterial[0];
			return FromFile(path, flags, device, out adjacency);
		}

		public static AnimationRootFrame LoadHierarchyFromFile(string path, MeshFlags flags, Device device, AllocateHierarchy allocate, object userDataLoader)
		{
			AnimationRootFrame root = new AnimationRootFrame();
			root.FrameHierarchy = new XFile(path, allocate).root;
			return root;
		}

		/// <summary>
		/// Reads the text .x subset the data uses: Mesh blocks (vertices; faces) at the top or inside
		/// Frame blocks with a FrameTransformMatrix. Other blocks are skipped. A plain mesh file
		/// gives all its meshes as one, placed by their frames.
		/// </summary>
		class XFile
		{
			string[] tokens;
			int at;
			AllocateHierarchy allocate;
			ArrayList positions = new ArrayList(), triangles = new ArrayList();
			internal Mesh mesh;
			internal Frame root;

			internal XFile(string path) : this(path, null)
			{
				mesh = new Mesh(positions, triangles);
			}

			internal XFile(string path, AllocateHierarchy allocate)
			{
				this.allocate = allocate;
				string text = File.ReadAllText(path);
				int start = text.IndexOf('\n');
				tokens = text.Substring(start + 1).Replace("{", " { ").Replace("}", " } ").Split(new char[] { ' ', '\t', '\r', '\n', ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
				Frame last = null;
				while (at < tokens.Length)
				{
					Frame f = Block(Matrix.Identity);
					if (f == null)
						continue;
					if (last == null)
						root = f;
					else
						last.FrameSibling = f;
					last = f;
				}
				if (allocate != null && root == null)
					throw new InvalidDataException(path + " has no frame");
			}

			string Next() { return tokens[at++]; }

			float Float() { return float.Parse(Next(), CultureInfo.InvariantCulture); }

			int Int() { return int.Parse(Next(), CultureInfo.InvariantCulture); }

			/// <summary>Reads one block; returns the frame it made, if it was a Frame.</summary>
			Frame Block(Matrix parent)
			{
				string type = Next();
				string name = tokens[at] != "{" ? Next() : "";
				if (Next() != "{")
					throw new InvalidDataException("'{' expected after " + type);
				if (type == "Mesh")
				{
					ReadMesh(parent, name);
					SkipToEnd();
					return null;
				}
				if (type != "Frame")
				{
					SkipToEnd();
					return null;
				}
				Frame frame = allocate != null ? allocate.CreateFrame(name) : new Frame();
				Matrix world = parent;
				Frame lastChild = null;
				while (tokens[at] != "}")
				{
					if (tokens[at] == "FrameTransformMatrix")
					{
						at += 2;
						Matrix m = new Matrix();
						m.M11 = Float(); m.M12 = Float(); m.M13 = Float(); m.M14 = Float();
						m.M21 = Float(); m.M22 = Float(); m.M23 = Float(); m.M24 = Float();
						m.M31 = Float(); m.M32 = Float(); m.M33 = Float(); m.M34 = Float();
						m.M41 = Float(); m.M42 = Float(); m.M43 = Float(); m.M44 = Float();
						SkipToEnd();
						frame.TransformationMatrix = m;
						world = m * parent;
					}
					else if (tokens[at] == "Mesh" && allocate != null)
					{
						XFile part = new XFile(allocate);
						part.tokens = tokens;
						part.at = at + 1;
						string meshName = tokens[part.at] != "{" ? tokens[part.at++] : name;
						part.at++;
						part.ReadMesh(Matrix.Identity, meshName);
						part.SkipToEnd();
						at = part.at;
						MeshData data = new MeshData();
						data.Mesh = new Mesh(part.positions, part.triangles);
						// Materials, effects, adjacency and skin info go in as null, where
						// Direct3DX fills them from the file.
						frame.MeshContainer = allocate.CreateMeshContainer(meshName, data, null, null, null, null);
					}
					else
					{
						Frame child = Block(world);
						if (child == null)
							continue;
						if (lastChild == null)
							frame.FrameFirstChild = child;
						else
							lastChild.FrameSibling = child;
						lastChild = child;
					}
				}
				at++;
				return frame;
			}

			XFile(AllocateHierarchy allocate) { this.allocate = allocate; }

			void ReadMesh(Matrix place, string name)
			{
				int first = positions.Count;
				int count = Int();
				for (int i = 0; i < count; i++)
					positions.Add(Vector3.TransformCoordinate(new Vector3(Float(), Float(), Float()), place));
				int faces = Int();
				for (int i = 0; i < faces; i++)
				{
					int corners = Int();
					int[] c = new int[corners];
					for (int k = 0; k < corners; k++)
						c[k] = Int() + first;
					for (int k = 2; k < corners; k++)
						triangles.AddRange(new int[] { c[0], c[k - 1], c[k] });
				}
			}

			/// <summary>Skips to just past the '}' closing the current block.</summary>
			void SkipToEnd()
			{
				int depth = 1;
				while (depth > 0)
				{
					string t = Next();
					if (t == "{") depth++;
					else if (t == "}") depth--;
				}
			}
		}
	}

	public class Geometry
	{
		public static void ComputeBoundingBox(GraphicsStream data, int count, VertexFormats format, out Vector3 min, out Vector3 max)
		{
			min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			if (count == 0)
			{
				min = max = Vector3.Empty;
				return;
			}
			for (int i = 0; i < count; i++)
			{
				Vector3 p = ((CustomVertex.IPosition)data.data.GetValue(i)).Position;
				min.X = Math.Min(min.X, p.X); min.Y = Math.Min(min.Y, p.Y); min.Z = Math.Min(min.Z, p.Z);
				max.X = Math.Max(max.X, p.X); max.Y = Math.Max(max.Y, p.Y); max.Z = Math.Max(max.Z, p.Z);
			}
		}
	}

	/// <summary>Writes its text into the window's picture with System.Drawing.</summary>
	public class Font : IDisposable
	{
		Device device;
		System.Drawing.Font font;

		public Font(Device device, System.Drawing.Font font)
		{
			this.device = device;
			this.font = font;
		}

		public int DrawText(Sprite sprite, string text, int x, int y, Color colour)
		{
			if (device.DrawingToWindow)
			{
				using (Graphics g = Graphics.FromImage(device.backBuffer))
				using (Brush b = new SolidBrush(colour))
				{
					g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
					g.DrawString(text, font, b, x, y, StringFormat.GenericTypographic);
				}
			}
			// Returns the font's line height whatever the text, where Direct3DX returns the height
			// of the text it drew.
			return font.Height;
		}

		/// <summary>
		/// The format argument is ignored here, unlike in Direct3DX, where it shapes the measured
		/// rectangle.
		/// </summary>
		public Rectangle MeasureString(Sprite sprite, string text, DrawTextFormat format, Color colour)
		{
			using (Graphics g = Graphics.FromImage(device.backBuffer))
			{
				SizeF size = g.MeasureString(text, font, PointF.Empty, StringFormat.GenericTypographic);
				return new Rectangle(0, 0, (int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
			}
		}

		public void Dispose() { font.Dispose(); }
	}

	public class Sprite { }

	/// <summary>
	/// Has only None, unlike the Direct3DX enum with its alignment and clipping flags.
	/// </summary>
	[Flags] public enum DrawTextFormat { None = 0 }
}
