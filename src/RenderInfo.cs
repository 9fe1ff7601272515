/*
 * Bundles the Direct3D device with two frame-time values passed to rendering code.
 */
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;
using Device = Microsoft.DirectX.Direct3D.Device;

namespace EvreRa
{
  public class RenderInfo
  {
    public Device device;
    public float Time;
    public float originalTime;
  };
}
