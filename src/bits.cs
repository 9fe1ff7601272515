/*
 * Flying debris chunks are kept in one static list shared by all callers. BitExplosion adds chunks
 * to the list. Each Process call spins and moves every chunk under gravity, bounces it off the map
 * surface, and drops any chunk that leaves the map bounds or lands on water or on no map element.
 * Once a chunk settles it stops and counts down a 4 to 6 second lifetime before it is removed.
 * Render draws each chunk, then a flat shadow on the ground below it. Active reports whether any
 * chunk is still flying, and Init empties the list.
 */
using System;
using System.Collections;
using System.Diagnostics;


namespace EvreRa
{
	/// <summary>
	/// Summary description for bits.
	/// </summary>
	public class Bits
	{
		public Bits()
		{
		}

		/// <summary>
		/// State for one chunk. While time is 0 the chunk is flying; a positive time means it has
		/// settled and is counting down to removal. A lastGoodMapHeight of -1 means no nonzero
		/// landing height has been recorded yet.
		/// </summary>
		private class Bit
		{
			public Microsoft.DirectX.Vector3				position;
			public Microsoft.DirectX.Vector3				velocity;
			public Microsoft.DirectX.Vector3				scale;
			public Microsoft.DirectX.Vector3				rot;
			public Microsoft.DirectX.Vector3				currentrot = Microsoft.DirectX.Vector3.Empty;
			public Microsoft.DirectX.Direct3D.Material		material;
			public int										bounces = 0;
			public float									time = 0;
			public float									mapHeight = 0;
			public float									lastGoodMapHeight = -1.0f;
		}

		/// <summary>
		/// One list shared by every explosion; 64 is only the starting capacity.
		/// </summary>
		private static ArrayList	bits = new ArrayList( 64 );

		/// <summary>
		/// time is the elapsed step. Removing an entry shifts the later entries down, so each
		/// removal steps i back and the next loop pass visits the entry that moved into that slot.
		/// </summary>
		public static void Process( float time )
		{
			if (bits.Count <= 0) return;

			for ( int i=0; i<bits.Count; i++ )
			{
				Bit		bit = (Bit)bits[i];

				if ( bit.time > 0 )
				{
					bit.time -= time;
					if ( bit.time <= 0 )
					{
						bits.RemoveAt( i );
						i--;
					}
				}
				else
				{
					bit.currentrot+= bit.rot * time;

					// The height under the chunk is read before the chunk moves this step.
					float	mapHeight = Map.getHeightAt( bit.position );

					// A reading of exactly 0 is replaced by the last nonzero height the chunk
					// landed on, if it has one.
					if (mapHeight == 0 && bit.lastGoodMapHeight != -1) mapHeight = bit.lastGoodMapHeight;

					// This is captured before the move, so a landing counts only when the chunk
					// crosses from at or above the surface to below it within this step.
					bool	wasAboveMap = bit.position.Y >= mapHeight;

					// Gravity adds a downward speed of 3 per second, applied before the position
					// step.
					bit.velocity.Y-= 3 * time;
					bit.position +=  bit.velocity * time;

					bit.mapHeight = mapHeight;

					if ( !Map.Check3dBounds( bit.position, bit.velocity) )
					{
						bits.RemoveAt( i );
						i--;
						continue;
					}

					// Landing: the chunk is snapped onto the surface, and a nonzero surface height
					// is remembered for later zero readings.
					if ( wasAboveMap && bit.position.Y < mapHeight )
					{
						if (mapHeight != 0) bit.lastGoodMapHeight = mapHeight;
						bit.bounces++;

						bit.position.Y = mapHeight;

						Map.Element		element = Map.GetAt( bit.position );
						// A chunk that lands on water, or where the map has no element, vanishes
						// instead of bouncing.
						if ( element == null || element.HasType( Map.Element.EType.eWater ) )
						{
							bits.RemoveAt( i );
							i--;
							continue;
						}

						// The bounce keeps 80% of the sideways speed and reverses the vertical
						// speed at 70%; a Y speed of -2 becomes 1.4.
						if ( bit.velocity != Microsoft.DirectX.Vector3.Empty )
						{
							bit.velocity.X *= 0.8f;
							bit.velocity.Y = -bit.velocity.Y * 0.7f;
							bit.velocity.Z *= 0.8f;
						}


						// The chunk settles once its rebound is slower than 0.01 or it has bounced
						// more than 10 times. Otherwise each bounce halves its spin.
						if ( Math.Abs( bit.velocity.Y ) < 0.01f || bit.bounces > 10 )
						{
							bit.velocity = Microsoft.DirectX.Vector3.Empty;
							bit.time = 4 + Rand.FluffFloat() * 2;
						}
						else bit.rot*=0.5f;
					}
				}
			}
		}

		/// <summary>
		/// Returns true while any chunk is still flying (time exactly 0). Settled chunks and an
		/// empty list give false.
		/// </summary>
		public static bool Active()
		{
			foreach ( Bit	bit in bits )
			{
				if ( bit.time == 0.0f ) return true;
			}
			return false;
		}

		public static void Init()
		{
			bits.Clear();
		}

		/// <summary>
		/// Throws count chunks of roughly the given size up and out from pos; the multiplier scales
		/// their speed. Only the fluff random source is used, so debris never touches the synced
		/// rolls.
		/// </summary>
		public static void BitExplosion( Microsoft.DirectX.Vector3 pos, int count, float size, float multiplier, Microsoft.DirectX.Direct3D.Material material )
		{
			for ( int i=0; i<count; i++ )
			{
				Bit		bit = new Bit();

				bit.position = pos;
				bit.material = material;

				// Upward speed of 1 to 2 and sideways speed of up to 1 each way, before the multiplier.
				bit.velocity.X = ( Rand.FluffFloat() * 2 - 1 ) * multiplier;
				bit.velocity.Y = ( 1 + Rand.FluffFloat() ) * multiplier;
				bit.velocity.Z = ( Rand.FluffFloat() * 2 - 1 ) * multiplier;

				// Each axis gets its own scale, between half and one and a half times size, so the
				// chunks are uneven.
				bit.scale.X = size * ( 0.5f + Rand.FluffFloat() );
				bit.scale.Y = size * ( 0.5f + Rand.FluffFloat() );
				bit.scale.Z = size * ( 0.5f + Rand.FluffFloat() );

				// Spin of up to two turns a second about each axis.
				bit.rot.X = ( Rand.FluffFloat() * 2 - 1 ) * 4 * (float)Math.PI;
				bit.rot.Y = ( Rand.FluffFloat() * 2 - 1 ) * 4 * (float)Math.PI;
				bit.rot.Z = ( Rand.FluffFloat() * 2 - 1 ) * 4 * (float)Math.PI;

				// This sets the ground height the shadow uses until the first Process call updates
				// it.
				bit.mapHeight = Map.getHeightAt( pos );

				bits.Add( bit );
			}
		}

		/// <summary>
		/// All chunks share the "bit" mesh and texture and differ only in material and transform.
		/// </summary>
		public static void Render( Microsoft.DirectX.Direct3D.Device device )
		{
			if ( bits.Count <= 0 ) return;

			Microsoft.DirectX.Direct3D.Mesh		mesh = Meshes.GetMesh( "bit" );
			Textures.SetTexture( "bit.jpg", device );			

			// The world matrix scales the mesh unevenly, so normals must be renormalised for
			// lighting; the setting is switched off again before the shadows are drawn.
			device.RenderState.NormalizeNormals = true;

			foreach ( Bit bit in bits )
			{
				device.Material = bit.material;

				// The mesh is scaled first, then rotated, then moved to the chunk's position. The
				// order matters: translating before rotating would swing the chunk around the
				// origin. currentrot X, Y and Z are passed as yaw, pitch and roll.
				device.Transform.World = Microsoft.DirectX.Matrix.Scaling( bit.scale );
				device.Transform.World *= Microsoft.DirectX.Matrix.RotationYawPitchRoll( bit.currentrot.X, bit.currentrot.Y, bit.currentrot.Z );
				device.Transform.World*= Microsoft.DirectX.Matrix.Translation( bit.position );

				mesh.DrawSubset( 0 );
			}
			device.RenderState.NormalizeNormals = false;


			///////////	Render the shadows
			device.Material = RenderUtils.instance.BlackMaterial;
			mesh = Meshes.GetMesh( "floor" );
			Textures.SetTexture( "shadow.png", device );
			foreach ( Bit bit in bits )
			{
				// Only chunks above Y 0 get a shadow.
				if ( bit.position.Y > 0 )
				{
					Microsoft.DirectX.Vector3		shadowPos = bit.position;
					// The shadow sits at the recorded ground height, raised by the shadow bias
					// offset so it draws just above the surface.
					shadowPos.Y = bit.mapHeight + (float)RenderUtils.instance.BiasOffsets[(int)RenderUtils.ERenderBias.eShadow];

					// The shadow quad is 2.5 times the chunk's scale and is not rotated.
					device.Transform.World = Microsoft.DirectX.Matrix.Scaling( bit.scale * 2.5f );
					device.Transform.World *= Microsoft.DirectX.Matrix.Translation( shadowPos );
					mesh.DrawSubset( 0 );
				}
			}
		}
	}
}
