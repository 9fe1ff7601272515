using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using EvreRa;

namespace dx
{
	/// <summary>
	/// The main window: starts the log, timer, device, sound and scenes, runs the frame loop and
	/// hands keys and the mouse to the scenes. The switch -soak lets the computer play both sides.
	/// </summary>
	public class Form1 : Form
	{
		public static string Version = "1.0";
		public static bool Soak = false;

		private Device device = null;
		private Audio audio = null;
		private Timer timer = null;
		private RenderInfo renderInfo = new RenderInfo();

		public Form1()
		{
			Text = "EvreRa";
			ClientSize = new Size(1024, 768);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			KeyPreview = true;
		}

		/// <summary>
		/// Everything that needs the device or the data; the data files themselves are read by the
		/// Loading scene, a step a frame.
		/// </summary>
		public void InitGame()
		{
			Debug.instance.initLog();
			Timer.Init();
			timer = new Timer();

			PresentParameters presentParams = new PresentParameters();
			presentParams.Windowed = true;
			presentParams.SwapEffect = SwapEffect.Discard;
			presentParams.EnableAutoDepthStencil = true;
			presentParams.AutoDepthStencilFormat = DepthFormat.D16;
			device = new Device(0, DeviceType.Hardware, this, CreateFlags.SoftwareVertexProcessing, presentParams);
			renderInfo.device = device;

			audio = new Audio(this);
			Gui.GlobalInit(device);
			Gui.InitSound();
			GraphicsFont.instance.Init(device);

			// The Dir scan in Files.xml adds the mods it finds to this list.
			GameSetup.instance.Mods = new ArrayList(4);
			Scene.InitScenes();
			Scene.loader.Active = true;
		}

		public void DeInitGame()
		{
			Online.instance.DeInit();
			Gui.GlobalDeinit();
			Music.DeInit();
			Trail.DeInitialise();
			audio.DeInit();
			GraphicsFont.instance.DeInit();
			Debug.instance.AddLog("quit");
		}

		/// <summary>
		/// Active scenes are processed, then drawn, with the frame's time in seconds, times the
		/// debug FPS multiplier. App scales the time it is given, so each scene gets it afresh.
		/// </summary>
		public void Frame()
		{
			float time = timer.Mult() * Debug.instance.FPSMultiplier;
			timer.Reset();
			foreach (Scene scene in Scene.scenes)
			{
				if (scene.ShouldProcess())
				{
					renderInfo.Time = time;
					renderInfo.originalTime = time;
					scene.Process(renderInfo);
				}
			}

			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1.0f, 0);
			device.Transform.View = Camera.MainCamera.CurrentView;
			device.Transform.Projection = Camera.MainCamera.CurrentProjection;
			resetDefaultLighting(device);
			renderInfo.Time = time;
			foreach (Scene scene in Scene.scenes)
			{
				if (scene.ShouldProcess())
				{
					scene.Render(renderInfo);
				}
			}
			device.BeginScene();
			TextList.instance.render(device);
			device.EndScene();
			device.Present();
		}

		/// <summary>
		/// No fog, lighting on, and one white light from above and in front.
		/// </summary>
		public static void resetDefaultLighting(Device device)
		{
			device.RenderState.FogEnable = false;
			device.RenderState.Lighting = true;
			device.RenderState.Ambient = Color.FromArgb(96, 96, 96);
			Vector3 direction = new Vector3(0.3f, -1.0f, 0.5f);
			direction.Normalize();
			device.Lights[0].Type = LightType.Directional;
			device.Lights[0].Direction = direction;
			device.Lights[0].Diffuse = Color.White;
			device.Lights[0].Ambient = Color.FromArgb(64, 64, 64);
			device.Lights[0].Enabled = true;
			device.Lights[0].Commit();
		}

		/// <summary>
		/// The first active scene, in Scene.scenes order, that takes the key keeps it.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			foreach (Scene scene in Scene.scenes)
			{
				if (scene.ShouldProcess() && scene.KeyDown(e.KeyCode))
				{
					break;
				}
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			foreach (Scene scene in Scene.scenes)
			{
				if (scene.ShouldProcess())
				{
					scene.KeyUp(e.KeyCode);
				}
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			Chat.instance.KeyPress(e.KeyChar);
			Lobby.instance.KeyPress(e.KeyChar);
		}

		/// <summary>
		/// The mouse reaches the game only once loading is over: the screens it touches bind
		/// their layouts when first used.
		/// </summary>
		private bool Loaded
		{
			get { return Scene.loader != null && !Scene.loader.Active; }
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (Loaded)
			{
				Scene.TheApp.MouseDown(e);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (Loaded)
			{
				Scene.TheApp.MouseUp(e);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (Loaded)
			{
				Scene.TheApp.MouseMove(e);
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if (Loaded)
			{
				Scene.TheApp.MouseWheel(e);
			}
		}

		/// <summary>
		/// Painting is the frame loop's; the form's own background would wipe the picture.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		[STAThread]
		static void Main(string[] args)
		{
			foreach (string arg in args)
			{
				if (arg == "-soak")
				{
					Soak = true;
				}
			}
			using (Form1 form = new Form1())
			{
				form.Show();
				form.InitGame();
				while (form.Created)
				{
					form.Frame();
					Application.DoEvents();
				}
				form.DeInitGame();
			}
		}
	}
}
