using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;

namespace EvreRa
{
	public class RenderUtils
	{
		public const int SelectedDecal = 0;
		public const int MoveDecal = 1;
		public const int BlipDecal = 2;
		public const int ShadowDecal = 3;
		public const int WaterDecal = 4;

		public const int ReservedDecal = 5;
		
		public ArrayList BiasOffsets;

		public static RenderUtils instance = new RenderUtils();

		public Material BlackMaterial;
		public Material WhiteMaterial;
		public Material DarkGrayMaterial;
		public Material ShadowMaterial;

		public Color replayGoodColour;
		public Color replayBadColour;
		public Color GreyedOutColour;

		public int goodColour;
		public int badColour;

		public int guiGreen;
		public int guiRed;
		public Color ShadowColor;

		/// <summary>
		/// Maps a hue angle in degrees, 0 to 360, onto a full-brightness RGB wheel. For example, 60
		/// gives yellow (255, 255, 0) and 180 gives cyan. Because maxBrightness is 1, the base term
		/// is 0.
		/// </summary>
		public Color GetColor(float angle)
		{
			float a = angle;
			float maxBrightness = 1.0f;
			float brightness = 1.0f;
			float R = 0;
			float G = 0;
			float B = 0;
			if (a < 120.0)
			{
				R = System.Math.Min ((120.0f - a) / 60.0f, 1.0f);
				G = System.Math.Min (a / 60.0f, 1.0f);
			}
			else if (a < 240.0)
			{
				G = System.Math.Min ((240.0f - a) / 60.0f, 1.0f);
				B = System.Math.Min ((a - 120.0f) / 60.0f, 1.0f);
			}
			else
			{
				R = System.Math.Min ((a - 240.0f) / 60.0f, 1.0f);
				B = System.Math.Min ((360.0f - a) / 60.0f, 1.0f);
			}
			brightness = 255.0f;
			Color col = Color.FromArgb( (int)((1.0f - maxBrightness + maxBrightness * R) * brightness),
				(int)((1.0f - maxBrightness + maxBrightness * G) * brightness),
				(int)((1.0f - maxBrightness + maxBrightness * B) * brightness) );
			return col;
		}

		/// <summary>
		/// Goes from red at 0, through dark orange at 0.5, to green at 1.
		/// </summary>
		public Color getColorPercent(float val)
		{
			if(val<0.5f)
			{
				return ColorOperator.Lerp (System.Drawing.Color.Red, System.Drawing.Color.DarkOrange, val * 2.0f);
			}
			float normalised = (val- 0.5f) / 0.5f;
			return ColorOperator.Lerp (System.Drawing.Color.DarkOrange, System.Drawing.Color.Green, normalised);
		}

	}
}
