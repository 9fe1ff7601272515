/*
 * A start-up scene that loads game content over several frames, one stage per Process call, and
 * lists progress lines on screen. The constructor parses Data/Files.xml. The static lists and
 * CurrentMod are exposed through properties so other code can read or replace them. Process walks
 * those lists in later stages and finally hands control to the front-end scene.
 */
using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;

namespace EvreRa
{
	public class Loading : Scene
	{
		/// <summary>
		/// Shared static queues read by the stages in Process; 24 is only an initial capacity, and
		/// the lists grow as entries are added.
		/// </summary>
		private static ArrayList textures = new ArrayList(24);
		private static ArrayList meshes = new ArrayList(24);
		private static ArrayList files = new ArrayList(24);
		/// <summary>
		/// Holds the mod of the file being loaded during stage 1 and is empty otherwise, so code
		/// running inside a load can read it through CurrentMod.
		/// </summary>
		private static string currentMod = "";
		private ArrayList text = new ArrayList(12);
		private Gui gui = new Gui();
		/// <summary>
		/// Counts Process calls: each call runs the case for the current value and then increments
		/// it, so stage 0 only queues the first status line.
		/// </summary>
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
			new MapLoader().Load("Data/Files.xml");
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

		/// <summary>
		/// One step a frame, so the screen shows each line as its step starts: the queued data
		/// files (each with its mod), meshes, textures, music, then the game scene, whose screens
		/// bind their templates once the files are in. Then the main menu.
		/// </summary>
		public override void Process(RenderInfo Info)
		{
			switch (stage)
			{
				case 0:
					text.Add("Loading data files...");
					break;
				case 1:
					foreach (File f in files)
					{
						// Set before each load so anything that reads CurrentMod during that
						// file's load sees that file's mod.
						currentMod = f.mod;
						Debug.instance.AddLog("loading file " + f.name);
						new MapLoader().Load(f.name);
					}
					// Cleared after the loop so loads made after this stage are not tagged with
					// the last file's mod.
					currentMod = "";
					text.Add("Loading meshes...");
					break;
				case 2:
					Meshes.Init(Info.device);
					Models.Init(Info.device);
					text.Add("Loading textures...");
					break;
				case 3:
					foreach (string t in textures)
					{
						Textures.GetTexture(t, Info.device);
					}
					text.Add("Loading music...");
					break;
				case 4:
					Music.Init();
					text.Add("Starting...");
					break;
				// Reached when stage is 5 or more; it finishes initialisation and switches the
				// active scene to the front end.
				default:
					Trail.Initialise(Info.device);
					Model.initHighlightedMaterials();
					Scene.TheApp.Init(Info);
					Debug.instance.AddLog("loading complete");
					Scene.SetActiveScene(this, FrontEnd.instance);
					break;
			}
			stage++;
		}

		public override void Render(RenderInfo Info)
		{
			gui.Render(Info.device);

			float y = -0.5f;
			float size = 0.05f;
			foreach (string t in text)
			{
				GraphicsFont.instance.DrawTextScaled(-0.75f, y, 0.0f, size, size, System.Drawing.Color.White, t);
				// Each status line is drawn 0.11 further along y than the previous one, in the
				// order the lines were added.
				y += 0.11f;
			}
			GraphicsFont.instance.DrawTextScaled(-0.9f, 0.9f, 0.0f, size, size, System.Drawing.Color.White, "Version: "+dx.Form1.Version);
		}
	}
}
