/*
 * Loads textures from Data/Textures by file name on first request and caches them in a static
 * list. SetTexture binds one to stage 0 and skips the device call when the same name was the last
 * bound through it. An empty name means no texture.
 */
using System;
using System.Collections;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;


namespace EvreRa
{
	/// <summary>
	/// Summary description for Textures.
	/// </summary>
	public class Textures
	{
		public class Mapping
		{
			public string name = "";
			public Texture texture = null;
			public Mapping(string Name, Texture text)
			{
				name = Name;
				texture = text;
			}
		}
		private static ArrayList textures = new ArrayList(12);

		public static Texture[] main = new Texture[6];

		public Textures()
		{
		}

		public static void SetTexture(string name, Device device)
		{
			// Only names bound through this method are tracked, so a texture set on the device any
			// other way is not seen here.
			if(currentTexture != name)
			{
				if(name.Length > 0)
				{
					device.SetTexture(0, GetTexture(name, device));
				}
				else
				{
					device.SetTexture(0, null);
				}	
				currentTexture = name;
			}
			else
			{
				currentTexture = name;
			}
		}

		private static string currentTexture = "";

		public static Texture GetTexture(string name, Device device)
		{
			if(name.Length > 0)
			{
				// The lookup is a linear, case-sensitive search by name.
				foreach(Mapping map in textures)
				{
					if(map.name == name) 
					{
						return map.texture;
					}	
				}

				Debug.instance.AddLog("loading texture " + name + "...");

				string location = "Data/Textures/" + name;

				Texture text = null;
				try
				{
					text = TextureLoader.FromFile(device, location);
				}
				catch(Exception e)
				{
					Debug.instance.AddLog(" - ERROR failed to load " + name + " : " + e.Message );
					// Failed loads are not cached, so every later request for that name tries the
					// file again, and SetTexture binds null.
					return null;
				}
				textures.Add( new Mapping(name, text) );

				Debug.instance.AddLog(" - loaded texture");

				return text;
			}
			else
			{
				return null;
			}
		}

	}
}
