/*
 * Helpers for typed text input. They keep a key-state table indexed by code, check which
 * characters may be appended, and append characters or apply backspace. A Blinker flips its flag
 * every quarter second while Process is fed frame time.
 */
using System;
using System.Windows.Forms;

namespace EvreRa
{
	/// <summary>
	/// Summary description for TextUtils.
	/// </summary>
	public class TextUtils
	{
		public static TextUtils instance = new TextUtils();

		public class Blinker
		{
			public float blink = 0.25f;
			public bool blinkOn = false;

			public void Init()
			{
				blinkOn = true;
				blink = 0.25f;
			}
			public void DeInit()
			{
				blinkOn = false;
			}
			public void Process(float time)
			{
				// When the countdown passes zero it flips once and restarts at 0.25, dropping the
				// remainder, so a 0.4 second frame still flips only once.
				blink-=time;
				if(blink<0)
				{
					blinkOn = !blinkOn;			
					blink = 0.25f;
				}
			}
		}
		
		/// <summary>
		/// Codes outside 0 to 255 throw an index exception in the key methods.
		/// </summary>
		private bool[] keyDown = new bool[256];
	

		public TextUtils()
		{
			for(int i=0; i<256; i++)
			{
				keyDown[i] = false;
			}
		}

		public bool IsKeyDown(int data)
		{
			return keyDown[data];
		}

		public void SetKeyDown(int data)
		{
			keyDown[data] = true;
		}
		public void SetKeyUp(int data)
		{
			keyDown[data] = false;
		}

		public bool isAscii(Keys key)
		{
			// Codes 65 to 90 are Keys.A through Keys.Z, so only letters count here and digits do
			// not.
			if( ((int)key)>=65 && ((int)key)<= 90)
			{
				return true;
			}
			return false;
		}

		public bool validKey(int data)
		{
			// Only printable ASCII from 32 to 126 is accepted, minus the network packet separator,
			// so typed text never contains the character that splits packets.
			if(data == Network.Packet.seperator)
			{
				return false;
			}
			if(data >= 32 && data <= 126)
			{
				return true;
			}
			return false;
		}


		public static bool validKey(Keys key)
		{
			if(key == Keys.Back)
			{
				return true;
			}

			return false;
		}
		public static void processKey(int data, ref string txt)
		{
			txt += Convert.ToChar(data);
		}

		public static void processKey(Keys key, ref string txt)
		{
			// Backspace on an empty string is ignored instead of throwing.
			if(key == Keys.Back && txt.Length > 0)
			{
				txt = txt.Remove(txt.Length-1, 1);
			
			}
		}

	}
}
