/*
 * Draws a sky mesh around the camera while active, setting the render states it needs and
 * restoring them afterwards.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	public class Skybox
	{
		public static Skybox instance = new Skybox();
		private float scale = 0.75f;
		private float angle = 0.0f;
		public bool Active
		{
			set { active = value; }
		}
		private bool active = false;
		public void Render(Device device)
		{
			if (!active)
			{
				return;
			}
			angle += 0.01f;
			Mesh mesh = Meshes.GetMesh("sky");
			Matrix previousView = device.Transform.View;
			// Clearing the view's translation keeps the sky centred on the camera, so only the
			// camera's rotation affects it.
			Matrix view = Camera.MainCamera.CurrentView;
			view.M41 = 0.0f;
			view.M42 = 0.0f;
			view.M43 = 0.0f;
			Cull previousCullMode = device.RenderState.CullMode;
			device.RenderState.CullMode = Cull.None;

			bool previousLighting = device.RenderState.Lighting;
			bool previousFog = device.RenderState.FogEnable;
			device.RenderState.Lighting = false;
			device.RenderState.FogEnable = false;
			// With depth writes off, everything drawn after the sky appears in front of it. Depth
			// writes are switched back on once the mesh is drawn.
			device.RenderState.ZBufferWriteEnable = false;
			device.Material = RenderUtils.instance.WhiteMaterial;
			device.Transform.View = view;
			Textures.SetTexture("sky01.png", device);
			device.Transform.World = Matrix.Scaling(1.0f, scale, 1.0f);
			mesh.DrawSubset(0);
			device.RenderState.ZBufferWriteEnable = true;

			device.RenderState.Lighting = previousLighting;
			device.RenderState.CullMode = previousCullMode;
			device.RenderState.FogEnable = previousFog;

			device.Transform.View = previousView;
		}
	}
}
