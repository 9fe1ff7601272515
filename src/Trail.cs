/*
 * Fading line trails drawn from up to 64 world points each. A static list holds the live trails:
 * Process ages them and drops the expired ones, and Render draws them all through one shared
 * dynamic vertex buffer. Initialise must run before Render. Init registers a trail, AddPoint
 * appends points, and UpdateHead moves the newest point.
 */
using System;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using System.Collections;
using System.Drawing;

namespace EvreRa
{
	/// <summary>
	/// Summary description for Trail.
	/// </summary>
	public class Trail
	{
		public static void Render(Device device)
		{
			device.RenderState.Lighting = false;
			device.RenderState.FogEnable = false;
			// Blending uses source alpha so trails fade; afterwards lighting is turned back on,
			// but fog and the blend-enable setting are left as set here.
			device.RenderState.AlphaBlendEnable = true;

			Blend oldSrcA = device.RenderState.AlphaSourceBlend;
			Blend oldDestA = device.RenderState.AlphaDestinationBlend;

			device.RenderState.AlphaSourceBlend = Blend.SourceAlpha;
			device.RenderState.AlphaDestinationBlend = Blend.InvSourceAlpha;

			device.Material = RenderUtils.instance.WhiteMaterial;

			// An empty name unbinds any texture, so only the vertex colours show.
			Textures.SetTexture("", device);

			device.Transform.World = Matrix.Identity;
			device.VertexFormat = CustomVertex.PositionColored.Format;

			foreach(Trail trail in trails)
			{
				trail.render(device);
			}

			device.RenderState.AlphaSourceBlend = oldSrcA;
			device.RenderState.AlphaDestinationBlend = oldDestA;
			device.RenderState.Lighting = true;
		}

		public static void Process(float time)
		{
			for(int i=0; i<trails.Count; i++)
			{
				Trail trail = (Trail)trails[i];
				if(!trail.process(time))
				{
					trail.DeInit();
					trails.RemoveAt(i);
					// Stepping back after RemoveAt keeps the element shifted into slot i from
					// being skipped.
					i--;
				}
			}
		}
		public static void InitPhase()
		{
			trails.Clear();
		}
		public static void AddTrail(Trail trail)
		{
			trails.Add(trail);
		}


		private static VertexBuffer vertexBuffer = null;
		/// <summary>
		/// The buffer holds 64 vertices, matching the cap in AddPoint, so one trail always fits in
		/// a single lock.
		/// </summary>
		private const int size = 64;

		private static ArrayList trails = new ArrayList(16);
		ArrayList positions = new ArrayList(64);

		Color color = Color.Orange;
		float life = 0f;
		float maxLife = 0f;

		public float Life
		{
			set
			{
				// Both values are set together. A trail whose Life is never set has life 0, so
				// process fails and the trail is removed on the first Process.
				maxLife = life = value;
			}
		}

		public Color Colour
		{
			set
			{
				color = value;
			}
		}

		public static void Initialise(Device device)
		{
			vertexBuffer = new VertexBuffer (
				typeof( CustomVertex.PositionColored),	
				size, device, Usage.WriteOnly | Usage.Dynamic, 
				CustomVertex.PositionColored.Format, 
				Pool.Default);
		}

		public static void DeInitialise()
		{
			vertexBuffer.Dispose();
			vertexBuffer = null;
		}

		public void Init()
		{
			AddTrail(this);	
		}

		public void DeInit()
		{
			positions.Clear();
		}

		public void UpdateHead(Vector3 pos)
		{
			if(positions.Count > 0)
			{
				positions[positions.Count-1] = pos;
			}
		}

		public void AddPoint(Vector3 pos)
		{
			// Past 63 points the oldest is dropped before adding, so the count never exceeds 64.
			if(positions.Count> 63)
			{
				positions.RemoveAt(0);
			}
			positions.Add(pos);
		}
	

		private bool process(float time)
		{
			life -= time;

			if(life <= 0f)
			{
				return false;
			}
			return true;
		}

		private void render(Device device, bool ground)
		{
			if(positions.Count>1)
			{			
				CustomVertex.PositionColored[] data = (CustomVertex.PositionColored[]) vertexBuffer.Lock(0, LockFlags.None);

				Color trailColour = color;
				Color fadeColour =  Color.DarkGray;

				// This ratio fades the whole trail over its lifetime.
				float t = life / maxLife;


				float numberPoints = ((float)positions.Count)-1;
				float position = 1;
				// Position runs from 1 at the oldest point to 0 at the newest. Alpha is
				// t*60*(1-position), so 3 points with t=1 get alphas 0, 30 and 60, shading from
				// dark gray at the oldest to the trail colour at the newest.
				float decrement = 1.0f / numberPoints;

				for(int i=0; i<positions.Count; i++)
				{
					Vector3 point = (Vector3)positions[i];
					data[i].X = point.X;

					// The ground form flattens the trail to height 0.1 and draws it in black.
					if(ground)
					{
						data[i].Y = 0.1f;
					}
					else
					{
						data[i].Y = point.Y;
					}

					data[i].Z = point.Z;

					float pos2 = 1 - position;

					if(ground)
					{
						Color col = Color.FromArgb( (int)(t * 60 * pos2), Color.Black);
						data[i].Color = col.ToArgb();
					}
					else
					{
						Color col = Color.FromArgb( (int)(t * 60 * pos2), ColorOperator.Lerp(trailColour, fadeColour, position) );
						data[i].Color = col.ToArgb();
					}
						position -= decrement;
				}
				vertexBuffer.Unlock();
	
				device.SetStreamSource (0, vertexBuffer, 0);

				// A line strip of n points draws n-1 segments, which is why at least two points
				// are required.
				device.DrawPrimitives(PrimitiveType.LineStrip, 0, positions.Count -1);
			}
		}

		private void render(Device device)
		{
			render(device, false);
		}
	}
}
