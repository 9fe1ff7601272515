using System;
using System.Drawing;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	/// <summary>
	/// Builds the hexes and props of the world from the map cells.
	/// </summary>
	public partial class World
	{
		/// <summary>
		/// Makes one hex per map cell, in map index order so that a hex's place in hexList is its
		/// cell's index, and scatters the props of every terrain kind the cell has. The cell takes
		/// its move and line of sight costs and any forced height from those kinds. Placement uses
		/// the synced rolls, because props stop missiles and both sides must agree on them.
		/// </summary>
		private void CreateWorldObjects()
		{
			hexList.Clear();
			propList.Clear();

			Color baseColor=Color.White;
			if (Scenario.instance.CurrentWorldType!=null)
			{
				baseColor=Scenario.instance.CurrentWorldType.baseColor;
			}

			for (int z=0;z<Map.Length;z++)
			{
				for (int x=0;x<Map.Width;x++)
				{
					Map.Element element=Map.GetAt(x,z);

					ArrayList templates=new ArrayList(2);
					// Terrain kinds run from eGround (0) to eStructure (4).
					for (int type=0;type<=(int)Map.Element.EType.eStructure;type++)
					{
						if (element.HasType(type))
						{
							MapElementTemplate template=getMapElementTemplate(getMapElementName(type));
							if (template!=null)
							{
								templates.Add(template);
							}
						}
					}

					int moveCost=0;
					int losCost=0;
					foreach (MapElementTemplate template in templates)
					{
						if (template.forcedHeight!=float.MaxValue)
						{
							element.position.Y=template.forcedHeight;
						}
						moveCost+=template.moveCost;
						losCost+=template.losCost;
					}
					element.MoveCost=moveCost;
					element.LOSCost=losCost;

					MapElementTemplate first=null;
					if (templates.Count>0)
					{
						first=(MapElementTemplate)templates[0];
					}
					hexList.Add(createHex(element,first,baseColor));

					foreach (MapElementTemplate template in templates)
					{
						createProps(element,template);
					}
				}
			}
		}

		/// <summary>
		/// The first terrain kind textures the hex. With colorHex set the hex takes the world
		/// type's base colour, otherwise white; either way it is shaded by a brightness drawn
		/// between minColor.X and maxColor.X.
		/// </summary>
		private Model createHex(Map.Element element,MapElementTemplate template,Color baseColor)
		{
			Model model=new Model(-1,"hex");
			model.position=element.position;
			model.useMaterial=true;

			Color colour=Color.White;
			float brightness=1.0f;
			if (template!=null)
			{
				if (template.hexTexture!=null)
				{
					model.texture=template.hexTexture;
				}
				if (template.colorHex)
				{
					colour=baseColor;
				}
				brightness=getBrightness(template.minColor.X,template.maxColor.X,"hexColour");
			}
			model.material=createMaterial(colour,brightness);
			return model;
		}

		/// <summary>
		/// Places count props on the cell: the whole part always, the fraction as a chance of one
		/// more. Each takes a random model of the template, lies within radius of the cell centre,
		/// is scaled between scale.X and scale.Y and shaded between minColor.Y and maxColor.Y. Flat
		/// "floor" props, such as a water surface, are lifted a little so they do not fight the
		/// hex.
		/// </summary>
		private void createProps(Map.Element element,MapElementTemplate template)
		{
			if (template.models.Count==0)
			{
				return;
			}

			int count=(int)template.count;
			if (Rand.Float("propCount")<template.count-count)
			{
				count++;
			}

			for (int i=0;i<count;i++)
			{
				int index=(int)(Rand.Float("propModel")*template.models.Count);
				index=Math.Min(index,template.models.Count-1);
				string meshName=(string)template.models[index];

				Model model=new Model(-1,meshName);

				// The square root spreads props evenly over the disc instead of bunching them in
				// the middle.
				float angle=Rand.Float("propAngle",0,(float)(2*Math.PI));
				float distance=template.radius*(float)Math.Sqrt(Rand.Float("propDistance"));
				model.position=element.position;
				model.position.X+=distance*(float)Math.Sin(angle);
				model.position.Z+=distance*(float)Math.Cos(angle);
				if (meshName=="floor")
				{
					model.position.Y+=(float)RenderUtils.instance.BiasOffsets[(int)RenderUtils.ERenderBias.eWater];
				}

				float scale=1.0f;
				if (template.scale.X!=0.0f || template.scale.Y!=0.0f)
				{
					scale=Rand.Float("propScale",template.scale.X,template.scale.Y);
				}
				model.scale=new Vector3(scale,scale,scale);

				if (template.randomRotate)
				{
					model.m_bPreRotate=true;
					model.m_PreRotation.Y=Rand.Float("propRotate",0,(float)(2*Math.PI));
				}

				if (template.texture!=null)
				{
					model.texture=template.texture;
				}
				model.useMaterial=true;
				model.material=createMaterial(Color.White,getBrightness(template.minColor.Y,template.maxColor.Y,"propColour"));

				propList.Add(model);
			}
		}

		/// <summary>
		/// A range left at 0 to 0, as when the template gives no Color, means full brightness.
		/// </summary>
		private float getBrightness(float min,float max,string debug)
		{
			if (min==0.0f && max==0.0f)
			{
				return 1.0f;
			}
			return Rand.Float(debug,min,max);
		}

		/// <summary>
		/// Diffuse is the colour times brightness, held within 0 to 255; ambient is the same hue
		/// at about 100/255 of that, as for the players' colours.
		/// </summary>
		private Material createMaterial(Color colour,float brightness)
		{
			brightness=Math.Max(0.0f,brightness);
			Color light=Color.FromArgb(Math.Min(255,(int)(colour.R*brightness)),
				Math.Min(255,(int)(colour.G*brightness)),
				Math.Min(255,(int)(colour.B*brightness)));
			Color dark=Color.FromArgb(light.R*100/255,light.G*100/255,light.B*100/255);

			Material material=new Material();
			material.Diffuse=light;
			material.Ambient=dark;
			return material;
		}
	}
}
