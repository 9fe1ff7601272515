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

		/// <summary>
		/// Indexes BiasOffsets; the first entries match the decal numbers above.
		/// </summary>
		public enum ERenderBias
		{
			eSelected = SelectedDecal,
			eMove = MoveDecal,
			eBlip = BlipDecal,
			eShadow = ShadowDecal,
			eWater = WaterDecal,
			eReserved = ReservedDecal,
			eMechShadow,
			eMax
		}
		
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

		public RenderUtils()
		{
			BlackMaterial.Diffuse = Color.Black;
			BlackMaterial.Ambient = Color.Black;

			WhiteMaterial.Diffuse = Color.White;
			WhiteMaterial.Ambient = Color.White;

			DarkGrayMaterial.Diffuse = Color.DarkGray;
			DarkGrayMaterial.Ambient = Color.DimGray;

			// Shadows are a see-through black; an alpha of 0 would stop them being drawn at all.
			ShadowColor = Color.FromArgb(110, 0, 0, 0);
			ShadowMaterial.Diffuse = ShadowColor;
			ShadowMaterial.Ambient = ShadowColor;

			replayGoodColour = Color.LimeGreen;
			replayBadColour = Color.Red;
			GreyedOutColour = Color.FromArgb(90, 90, 90);

			goodColour = Color.FromArgb(60, 220, 60).ToArgb();
			badColour = Color.FromArgb(150, 40, 40).ToArgb();

			guiGreen = Color.FromArgb(0, 230, 0).ToArgb();
			guiRed = Color.FromArgb(230, 0, 0).ToArgb();

			// Heights above the surface beneath, small enough not to show as floating but enough to
			// win the depth test. Markers drawn over others sit higher: blips over the selection
			// ring, the ring over the move marker, and all of them over shadows and water.
			BiasOffsets = new ArrayList(new float[(int)ERenderBias.eMax]);
			BiasOffsets[(int)ERenderBias.eSelected] = 0.02f;
			BiasOffsets[(int)ERenderBias.eMove] = 0.015f;
			BiasOffsets[(int)ERenderBias.eBlip] = 0.025f;
			BiasOffsets[(int)ERenderBias.eShadow] = 0.008f;
			BiasOffsets[(int)ERenderBias.eWater] = 0.004f;
			BiasOffsets[(int)ERenderBias.eReserved] = 0.01f;
			BiasOffsets[(int)ERenderBias.eMechShadow] = 0.006f;
		}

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
			return Color.FromArgb( (int)((1.0f - maxBrightness + maxBrightness * R) * brightness),
				(int)((1.0f - maxBrightness + maxBrightness * G) * brightness),
				(int)((1.0f - maxBrightness + maxBrightness * B) * brightness) );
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
