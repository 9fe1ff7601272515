// Stand-in for Managed DirectX 1.1 DirectSound: plays nothing and needs no sound file.
using System;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
	public enum CooperativeLevel { Normal = 1 }

	[Flags] public enum BufferPlayFlags { Looping = 1 }

	public class Device : IDisposable
	{
		public void SetCooperativeLevel(Control owner, CooperativeLevel level) { }

		public void Dispose() { }
	}

	public class BufferDescription
	{
		public bool Control3D, PrimaryBuffer, GlobalFocus, ControlFrequency, StaticBuffer, ControlVolume;
	}

	public class Buffer : IDisposable
	{
		/// <summary>
		/// Plain fields in this stub: setting them changes nothing and needs no ControlVolume or
		/// ControlFrequency flag, which a DirectSound buffer requires.
		/// </summary>
		public int Volume, Frequency = 22050;

		public Buffer(BufferDescription description, Device device) { }

		protected Buffer() { }

		public void SetCurrentPosition(int position) { }

		public void Play(int priority, BufferPlayFlags flags) { }

		public void Stop() { }

		public void Dispose() { }
	}

	public class SecondaryBuffer : Buffer
	{
		public SecondaryBuffer(string file, BufferDescription description, Device device) { }
	}

	public class Buffer3D : IDisposable
	{
		public Vector3 Position;

		public Buffer3D(SecondaryBuffer buffer) { }

		public void Dispose() { }
	}

	public struct Listener3DOrientation
	{
		public Vector3 Front, Top;
	}

	public class Listener3D : IDisposable
	{
		public float RolloffFactor, DopplerFactor;
		public Vector3 Position;
		public Listener3DOrientation Orientation;

		public Listener3D(Buffer primary) { }

		public void Dispose() { }
	}
}
