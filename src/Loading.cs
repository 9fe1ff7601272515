using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;

namespace EvreRa
{
	/// <summary>
	/// Scene shown while startup files load; the file, texture and mesh lists are static so other
	/// code can fill and read them without a Loading instance.
	/// </summary>
	public class Loading : Scene
	{
		private static ArrayList textures = new ArrayList(24);
		private static ArrayList meshes = new ArrayList(24);
		private static ArrayList files = new ArrayList(24);
		private static string currentMod = "";
		private ArrayList text = new ArrayList(12);
		private Gui gui = new Gui();
		private int stage = 0;

		public class File
		{
			public string	name;
			public string	mod;
			
			public File(string n)
			{
				name = n;
			}
			public File(string n, string m)
			{
				name = n;
				mod = m;
			}
		}

		public Loading()
		{
			// Constructing this scene immediately parses the file list, so creating it has side
			// effects beyond the GUI.
			MapLoader x = new MapLoader();
			x.Load("Data/Files.xml");
		}

		public static ArrayList TextureList
		{
			get
			{
				return textures;
			}
			set
			{
				textures = value;
			}
		}
		public static ArrayList FileList
		{
			get
			{
				return files;
			}
			set
			{
				files = value;
			}
		}
		public static ArrayList MeshList
		{
			get
			{
				return meshes;
			}
			set
			{
				meshes = value;
			}
		}
		public static string CurrentMod
		{
			set
			{
				currentMod = value;
			}
			get
			{
				return currentMod;
			}
		}

		public override void Render(RenderInfo Info)
		{
			gui.Render(Info.device);

			// Lines start at y = -0.5 and step down by 0.11 per entry, so twelve lines reach about
			// 0.71.
			float y = -0.5f;
			float size = 0.05f;
			foreach (string t in text)
			{
				GraphicsFont.instance.DrawTextScaled(-0.75f, y, 0.0f, size, size, System.Drawing.Color.White, t);
				y += 0.11f;
			}
			// The version is always drawn, even when the text list is empty.
			GraphicsFont.instance.DrawTextScaled(-0.9f, 0.9f, 0.0f, size, size, System.Drawing.Color.White, "Version: "+dx.Form1.Version);
		}
	}
}
