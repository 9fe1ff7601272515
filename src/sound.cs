/*
 * Wraps one DirectSound buffer for one file path. The buffer is created lazily on the first
 * PreLoad or Play while audio is active, with a 3D buffer unless info.d2 is set. Volume, pitch and
 * position are stored even without a buffer and are pushed to it again on each Play. _count tracks
 * how many buffers have been created and not yet disposed.
 */
using System;
using System.IO;

namespace EvreRa
{
	/// <summary>
	/// Summary description for Sound.
	/// </summary>
	public class Sound
	{
		public static int _count = 0;
		public class Info
		{
			public bool loop = false;
			public bool d2 = false;
		}

		Microsoft.DirectX.Vector3					position;
		int												volume;
		Microsoft.DirectX.DirectSound.SecondaryBuffer	buffer = null;
		Microsoft.DirectX.DirectSound.Buffer3D			buffer3d = null;
		string											path = "";
		int												frequency = 0;
		float											pitch = 1;

		public Sound( string name )
		{
			path = name;
		}

		public string Path
		{
			get { return path; }
		}

		/// <summary>
		/// Only the first call's Info shapes the buffer; a later d2 value does not rebuild it.
		/// frequency records the file's native rate, which is the base for pitch.
		/// </summary>
		void InitBuffers( Info info )
		{
			if ( buffer == null )
			{
				Debug.instance.AddLog( "InitBuffers " + path );

				Microsoft.DirectX.DirectSound.BufferDescription bufferDescription = new Microsoft.DirectX.DirectSound.BufferDescription();
				bufferDescription.Control3D = !info.d2;
				bufferDescription.GlobalFocus = true;
				bufferDescription.ControlFrequency = true;
				bufferDescription.StaticBuffer = true;
				bufferDescription.ControlVolume = true;

				buffer = new Microsoft.DirectX.DirectSound.SecondaryBuffer( path, bufferDescription, Audio.device );
				_count++;
				frequency = buffer.Frequency;

				if ( !info.d2 )
				{
					buffer3d = new Microsoft.DirectX.DirectSound.Buffer3D( buffer );
				}
			}
		}

		/// <summary>
		/// The count drops only when a buffer actually existed.
		/// </summary>
		public void Dispose()
		{
			if ( buffer != null )
			{
				_count--;
				buffer.Dispose();
				buffer = null;
			}

			if ( buffer3d != null )
			{
				buffer3d.Dispose();
				buffer3d = null;
			}
		}

		public void Stop()
		{
			if ( buffer != null )
			{
				buffer.Stop();
			}
		}

		public void SetVolume( int _volume )
		{
			volume = _volume;

			if ( buffer != null )
			{
				buffer.Volume = volume;
			}
		}

		public int Volume
		{
			get { return volume; }
		}

		/// <summary>
		/// Pitch multiplies the native rate; 22050 at pitch 1.5 plays at 33075.
		/// </summary>
		public void SetPitch( float _pitch )
		{
			pitch = _pitch;

			if ( buffer != null )
			{
				buffer.Frequency = (int)(frequency * pitch);
			}
		}


		public void SetPosition( Microsoft.DirectX.Vector3 _position )
		{
			position = _position;

			if ( buffer3d != null )
			{
				buffer3d.Position = position;
			}
		}

		public void PreLoad( Info info )
		{
			if ( Audio.bActive )
			{
				InitBuffers( info );
			}
		}

		/// <summary>
		/// Play restarts from the beginning each time. It returns false when audio is inactive or
		/// the play call throws. A 2D play disposes any 3D buffer, after which SetPosition no
		/// longer moves the sound.
		/// </summary>
		public bool Play( Info info )
		{
			if ( Audio.bActive )
			{
				InitBuffers( info );

				SetPitch( pitch );
				SetVolume( volume );
				SetPosition( position );

				if ( buffer != null )
				{
					Microsoft.DirectX.DirectSound.BufferPlayFlags playFlags = 0;

					if ( info.loop ) playFlags |= Microsoft.DirectX.DirectSound.BufferPlayFlags.Looping;
					if ( info.d2 && buffer3d != null )
					{
						buffer3d.Dispose();
						buffer3d = null;
					}

					try
					{
						buffer.SetCurrentPosition( 0 );
						buffer.Frequency = (int)(frequency * pitch);
						buffer.Play( 0, playFlags );
					}
					catch ( Exception )
					{
						return false;
					}
				}

				return true;
			}
			return false;
		}
	}
}
