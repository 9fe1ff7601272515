/*
 * Plays background music in three slots, title, ambient and action, and fades each in and out.
 * Init fills each slot with a Music built from the name lists, and it must run before the other
 * static members, which dereference the slots. StartMusic and StopMusic only set fade flags and a
 * starting volume. Process, called each frame, moves the volume toward its target, stops a track
 * that has faded out and passes the level to the Volume setter. Play and Volume act only while
 * Audio.bActive and Audio.bMusic are set.
 */
using System;
using System.Collections;
using Microsoft.DirectX.DirectSound;

namespace EvreRa
{
	class Music
	{
		public enum EType
		{
			eTitle=0,
			eAmbient=1,
			eAction=2,
			eMax=3,
		}

		private Sound sound = null;

		/// <summary>
		/// One slot per EType below eMax, indexed by the enum's integer value.
		/// </summary>
		private static GuiMusic[]	guiMusic = new GuiMusic[(int)EType.eMax];
		
		static ArrayList	ambientMusic = new ArrayList(1);
		static ArrayList	actionMusic = new ArrayList(1);
		static ArrayList	frontEndMusic = new ArrayList(1);
		/// <summary>
		/// Fade-in ceiling and fade-out starting level.
		/// </summary>
		static float		musicVol = 0.4f;

		private ArrayList starts = new ArrayList(2);

		/// <summary>
		/// Each slot keeps only the last name in its list; the earlier ones are released. A slot
		/// whose list is empty stays null, and DeInit, StopAllMusic and Process will then throw.
		/// </summary>
		public static void Init()
		{
			foreach (string name in frontEndMusic)
			{
				if (guiMusic[(int)EType.eTitle] != null) guiMusic[(int)EType.eTitle].music.Deinit();
				guiMusic[(int)EType.eTitle] = new GuiMusic();
				guiMusic[(int)EType.eTitle].music = new Music(name);
			}
			
			foreach (string name in AmbientMusic)
			{
				if (guiMusic[(int)EType.eAmbient] != null) guiMusic[(int)EType.eAmbient].music.Deinit();
				guiMusic[(int)EType.eAmbient] = new GuiMusic();
				guiMusic[(int)EType.eAmbient].music = new Music(name);
			}
		
			foreach (string name in ActionMusic)
			{
				if (guiMusic[(int)EType.eAction] != null) guiMusic[(int)EType.eAction].music.Deinit();
				guiMusic[(int)EType.eAction] = new GuiMusic();
				guiMusic[(int)EType.eAction].music = new Music(name);
			}
		}

		public static void DeInit()
		{
			foreach (GuiMusic gui in guiMusic)
			{
				gui.music.Stop();
				gui.music.Deinit();
			}
		}

		/// <summary>
		/// Starts playback at volume zero and lets Process raise it.
		/// </summary>
		public static void StartMusic(EType music)
		{
			guiMusic[(int)music].up = true;
			guiMusic[(int)music].down = false;
			guiMusic[(int)music].volume = 0.0f;
			guiMusic[(int)music].music.Play((music==EType.eAmbient));
		}

		/// <summary>
		/// The sound keeps playing until Process brings the volume to zero and stops it.
		/// </summary>
		public static void StopMusic(EType music)
		{
			guiMusic[(int)music].up = false;
			guiMusic[(int)music].down = true;
			guiMusic[(int)music].volume = musicVol;
		}

		public static void StopAllMusic()
		{
			foreach (GuiMusic gui in guiMusic)
			{
				gui.music.Stop();
			}
		}

		public static ArrayList AmbientMusic { get { return ambientMusic; } set { ambientMusic = value; } }
		public static ArrayList ActionMusic { get { return actionMusic; } set { actionMusic = value; } }
		public static ArrayList FrontEndMusic { get { return frontEndMusic; } set { frontEndMusic = value; } }

		class GuiMusic
		{
			public Music	music;
			public Boolean	up;
			public Boolean	down;
			public float	volume = 1.0f;
		}

		/// <summary>
		/// Fades in at 1 and out at 0.25 per unit time, so from 0.4 a fade-out takes 1.6 and a
		/// fade-in takes 0.4. The level goes through log10(v*10000)/4: 0.4 gives about 0.90, 0.0001
		/// gives 0, and 0 gives negative infinity, which the Volume setter clamps to -10000.
		/// </summary>
		public static void Process(float time)
		{
			foreach (GuiMusic gui in guiMusic)
			{
				// get current volume
				if (gui.up)
				{
					float push = 1.0f;
					gui.volume += push * time;
					if (gui.volume > musicVol)
					{
						gui.up = false;
						gui.volume = musicVol;
					}
				}
				else if (gui.down)
				{
					float pull = 0.25f;
					gui.volume -= pull * time;
					if (gui.volume <= 0.0f)
					{
						gui.down = false;
						gui.volume = 0.0f;
						gui.music.Stop();
					}
				}
				
				// dB = 20 * log10(x)
				// 1 = 0
				// 0.0001 = -80
				gui.music.Volume = (float)(Math.Log10(gui.volume*10000.0f) / 4.0f);
			}
		}

		/// <summary>
		/// A load failure switches Audio.bMusic off for all music, so Play and Volume do nothing
		/// from then on.
		/// </summary>
		public Music(string name)
		{
			if (Audio.bActive)
			{
				if (Audio.bMusic)
				{
					try
					{
						sound = new Sound("Data/Music/"+name);
						Sound.Info	info = new Sound.Info();
						info.loop = true;
						info.d2 = true;
						sound.PreLoad(info);
					}
					catch
					{
						Debug.instance.AddLog("- failed to create music sound "+name);
						Audio.bMusic = false;
					}
				}
			}
		}

		public ArrayList Starts
		{ 
			get{ return starts; }
			set{ starts = value; }
		}

		public void Play(bool randomStart)
		{
			if (Audio.bActive && Audio.bMusic)
			{
				Sound.Info	info = new Sound.Info();
				info.loop = true;
				info.d2 = true;
				sound.Play(info);
			}
		}

		public float Volume
		{
			get
			{
				if (Audio.bActive && Audio.bMusic) 
					return sound.Volume;
				else
					return 0.0f;
			}
			set
			{
				if (Audio.bActive && Audio.bMusic)
				{
					// Maps 1 to 0 and 0 to -10000, clamped to that range; 0.90 gives about -995.
					float volume = -((1.0f-value) * 10000.0f);
					volume = Math.Max(-10000.0f, volume);
					volume = Math.Min(0.0f, volume);
					sound.SetVolume((int)volume);
				}
			}
		}

		public void Stop()
		{
			if (sound != null)
			{
				sound.Stop();
			}
		}

		/// <summary>
		/// Nulling sound makes later Stop and Deinit calls do nothing.
		/// </summary>
		public void Deinit()
		{
			if (sound != null)
			{
				sound.Dispose();
				sound = null;
			}
		}
	}
}
