/*
 * Manages the shared list of live dots: explosions spawn them from named templates or explicit
 * values, Process advances each one and drops finished ones, and Render copies visible dots into a
 * point-sprite vertex buffer and draws them with additive blending. Init(Device) must create the
 * buffer before Render runs, while Init() only empties the list. Named lookups check group
 * templates before single ones, and a name matching neither spawns nothing.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Collections;
using System.Drawing;

namespace EvreRa
{
	/// <summary>
	/// Summary description for Dots.
	/// </summary>
	public class Dots
	{
		/// <summary>
		/// Field order matches the Position, PointSize and Diffuse vertex format used to create and
		/// draw the buffer.
		/// </summary>
		public struct PointVertex 
		{
			public Vector3 position;
			public float size;
			public int colour;
		}

		public class DotTemplate
		{
			public float size;
			public Color colour;
		}

		public class Info
		{
			public Vector3 position;
			public int amount;
			public float width;
			public float speed;
			public float baseLife;
			public float randLife;
			public float size;
			public Vector3 gravity;
			public Color color;
		}

		public const int maxDots = 640;
		public static ArrayList dots = new ArrayList(maxDots);

		/// <summary>
		/// Returns the first template with that name, or a fresh template with zero amount if none
		/// matches.
		/// </summary>
		public static Dot.ExplosionTemplate getExplosionTemplate(string name)
		{
			foreach (Dot.ExplosionTemplate t in Dot.explosionTemplates)
			{
				if (t.name == name)
				{
					return t;
				}
			}

			return new Dot.ExplosionTemplate();
		}

		public static void Explosion(Vector3 pos, string name, float size)
		{
			foreach (Dot.SystemTemplate s in Dot.systemTemplates)
			{
				if (s.name == name)
				{
					systemExplosion(pos, s, size);
					return;
				}
			}

			foreach (Dot.ExplosionTemplate t in Dot.explosionTemplates)
			{
				if (t.name == name)
				{
					templateExplosion(pos, t, size);
					return;
				}
			}
		}

		public static void Explosion(Info info)
		{
			Explosion(info.position,
				info.amount,
				info.width,
				info.speed,
				info.baseLife,
				info.randLife,
				info.size,
				info.gravity,
				info.color
				);
		}

		/// <summary>
		/// Spawns up to amount dots within width of pos, flying outward at half to full speed. The
		/// spread comes from the fluff random source, so effects never touch the synced rolls.
		/// </summary>
		public static void Explosion(Vector3 pos, int amount, float width, float speed, float baseLife, float randLife, float size, Vector3 gravity, Color color)
		{
			for (int i = 0; i < amount; i++)
			{
				// Once the pool is full the rest of this explosion is dropped.
				if (!CanAddDot())
				{
					return;
				}

				Dot d = new Dot();
				d.life = baseLife + Rand.FluffFloat() * randLife;
				// A dot with no life would divide by zero in its first fade.
				if (d.life <= 0)
				{
					continue;
				}

				Vector3 offset = new Vector3(Rand.FluffFloat() * 2 - 1, Rand.FluffFloat() * 2 - 1, Rand.FluffFloat() * 2 - 1);
				d.position = pos + offset * width;

				Vector3 dir = new Vector3(Rand.FluffFloat() * 2 - 1, Rand.FluffFloat() * 2 - 1, Rand.FluffFloat() * 2 - 1);
				dir.Normalize();
				d.velocity = dir * (speed * (0.5f + 0.5f * Rand.FluffFloat()));

				d.size = size;
				d.gravity = gravity;
				d.originalColor = color;
				d.colour = color.ToArgb();

				dots.Add(d);
			}
		}

		//Takes care of explosion scale
		private static void templateExplosion(Vector3 pos, Dot.ExplosionTemplate t, float size)
		{
			// Scale multiplies spread and dot size only; e.g. size 2 doubles both while amount,
			// speed and life stay as in the template.
			Explosion(pos,
				t.amount,
				t.width * size,
				t.speed,
				t.baseLife,
				t.randLife,
				t.size * size,
				t.gravity,
				t.color
				);
		}

		private static void systemExplosion(Vector3 pos, Dot.SystemTemplate s, float size)
		{
			// Each entry goes back through the named lookup, so a group may list single templates
			// or other groups.
			foreach (string name in s.templates)
			{
				Explosion(pos, name, size);
			}
		}


		public static bool CanAddDot()
		{
			// At most 639 dots are kept, which fits within the 640-vertex buffer.
			if (dots.Count < (maxDots - 1))
			{
				return true;
			}

			return false;
		}

		public static void Init()
		{
			dots.Clear();
		}

		protected static VertexBuffer vertexBuffer = null;
		public static void Init(Device device)
		{
			vertexBuffer = new VertexBuffer(
				typeof(PointVertex),
				maxDots ,
				device, 
				Usage.Dynamic | Usage.Points | Usage.WriteOnly,
				VertexFormats.Position | VertexFormats.PointSize | VertexFormats.Diffuse,
				Pool.Default 
				);
		}

		public static void Process(float time, Vector3 eye)
		{
			// Stepping back after a removal keeps the dot that shifted into slot i from being
			// skipped.
			for (int i = 0; i < dots.Count;i++)
			{
				Dot d = (Dot)dots[i];
				if (!d.Process(time,eye))
				{
					dots.RemoveAt(i);
					i--;
				}
			}
		}

		public static void Render(Device device)
		{
			
			if (dots.Count > 0)
			{
				device.RenderState.Lighting = false;
				device.RenderState.FogEnable = false;
				device.RenderState.ZBufferWriteEnable = false;
				// Additive blending with depth writes off lets overlapping dots brighten each
				// other instead of hiding one another.
				device.RenderState.SourceBlend = Blend.One;
				device.RenderState.DestinationBlend = Blend.One;
				device.RenderState.PointSpriteEnable = true;
				device.RenderState.PointScaleEnable = true;
				device.RenderState.PointSizeMin = 0.0f;
				// With only the squared-distance factor set, on-screen point size falls off in
				// inverse proportion to distance from the camera.
				device.RenderState.PointScaleA = 0.0f;
				device.RenderState.PointScaleB = 0.0f;
				device.RenderState.PointScaleC = 1.0f;
			
				device.SetStreamSource(0, vertexBuffer, 0);
				device.VertexFormat = VertexFormats.Position | VertexFormats.PointSize | VertexFormats.Diffuse;

				// Locking with size zero maps the whole buffer; i counts only visible dots, so
				// invisible ones leave no gaps.
				PointVertex[] vertNew = (PointVertex [])vertexBuffer.Lock(0,0);

				int i = 0;
				foreach (Dot d in dots)
				{
					if (!d.invisible)
					{
						vertNew[i].position = d.position;
						vertNew[i].size = d.size;
						vertNew[i++].colour = d.colour;
					}
				}
				vertexBuffer.Unlock();
			
				device.Transform.World = Matrix.Identity;

				Textures.SetTexture("particle.png",device);
				// Draws just the i vertices written this frame, which is zero when every dot is
				// invisible.
				device.DrawPrimitives(PrimitiveType.PointList,0, i);
            
				// Restores the blend, sprite, depth and lighting states changed above; fog and
				// point scaling are left as set here.
				device.RenderState.SourceBlend = Blend.SourceAlpha;
				device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
				device.RenderState.PointSpriteEnable = false;
				device.RenderState.ZBufferWriteEnable = true;
				device.RenderState.Lighting = true;
			}
		}
	}
}
