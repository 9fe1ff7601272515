using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;


namespace EvreRa
{
   /// <summary>
   /// DirectSound device with a 3D listener on the primary buffer. Listener state is static, so
   /// only one instance is meant to exist.
   /// </summary>
   public class Audio
   {
      public Audio(Control owner)
      {
				// Normal cooperative level leaves the primary buffer format as the system sets it.
				device.SetCooperativeLevel(owner, CooperativeLevel.Normal);

				// Now create our primary buffer
				BufferDescription desc = new BufferDescription();
				desc.Control3D = true;
				desc.PrimaryBuffer = true;

				primaryBuffer = new Microsoft.DirectX.DirectSound.Buffer(desc,device);
				listener = new Microsoft.DirectX.DirectSound.Listener3D(primaryBuffer);

				// We want to decrease the rack-off factor,
				// since we're compensating for the loss of the Z axis.
				listener.RolloffFactor = .5f;
    
				// We're not going to use doppler in this sample.
				listener.DopplerFactor = 0;
    
				// By default, the listener is at the origin.
				listener.Position = new Microsoft.DirectX.Vector3( 0, 0, 0 );
      }
      public static Device device = new Device();
		public static bool bActive=true;
		public static bool bMusic=true;
		private static Microsoft.DirectX.DirectSound.Listener3D listener=null;
		private static Microsoft.DirectX.DirectSound.Buffer primaryBuffer=null;
      // Set transform for our listener.
		public static void SetTransform(Vector3 position, Vector3 facing, Vector3 up)
		{
			// When audio is inactive, listener updates are skipped, and the listener may be null.
			if(bActive)
			{
				Listener3DOrientation orientation = new Listener3DOrientation();
				orientation.Front = facing;
				orientation.Top = up;
				listener.Position = position;
				listener.Orientation = orientation;
			}
		}

      /// <summary>
      /// Listener is disposed before the primary buffer it was created from. The shared static
      /// device is not disposed here.
      /// </summary>
      public void DeInit()
      {
			if(listener!=null)
			{
				listener.Dispose();
				listener=null;
			}
			if(primaryBuffer!=null)
			{
				primaryBuffer.Dispose();
				primaryBuffer=null;
			}
      }
   }
}
