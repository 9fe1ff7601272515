/*
 * Holds the battlefield as one shared World object: hex models, prop models, map element templates
 * and name mappings, plus a hex-shaped selection marker. Initialise builds the world objects and
 * the marker. The picking overload of Intersects then casts a ray at the hexes, caches the picked
 * hex centre and a snapped facing angle in static fields, and colours the marker by whether the
 * selected mech can turn or move there. Render draws hexes, mech shadows with depth testing off,
 * then the marker. Process advances only the props, and RenderWorldTransparent draws them apart
 * from Render.
 */
using System;
using System.Drawing;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.Direct3DX;

namespace EvreRa
{
	/// <summary>
	/// Summary description for World.
	/// </summary>
	public partial class World : Object
	{
		/// <summary>
		/// Created on first use of the class; the constructor stores it in Map.TheWorld, and any
		/// later World would replace it there.
		/// </summary>
		public static World instance=new World();
		/// <summary>
		/// Hex models; getIntersectedHex returns positions in this list, and Intersects passes them
		/// straight to Map.GetAt as element indexes.
		/// </summary>
		private ArrayList hexList = new ArrayList(256);
		/// <summary>
		/// Prop models: Process advances them, RenderWorldTransparent draws them, and the ray
		/// overload of Intersects tests them.
		/// </summary>
		private ArrayList propList = new ArrayList(128);
		public static FloodFillPath floodFillPath=null;
		public static ArrayList path=null;
		private ArrayList		mapElementTemplates=new ArrayList(4)	;		
		private ArrayList		mapElementMappings=new ArrayList(4);

		/// <summary>
		/// Private structures
		/// </summary>
		public class MapElementMapping
		{
			public string	name;
			public int		index;
		}
		public class MapElementTemplate
		{
			public string				name;
			public System.Collections.ArrayList	models=new System.Collections.ArrayList(2);
			public string		texture;
			public string		hexTexture;
			public Vector2		scale;
			public Vector2		minColor;
			public Vector2		maxColor;
			public float		count;
			public float		radius;
			public float		forcedHeight;
			public int			moveCost;
			public int			losCost;
			public bool			randomRotate;
			public bool			colorHex;

			public MapElementTemplate()
			{
				count=0.0f;
				radius=0.0f;
				// Templates start with forcedHeight at float.MaxValue, colorHex true, and counts
				// and costs at zero.
				forcedHeight=float.MaxValue;
				moveCost=0;
				losCost=0;
				randomRotate=false;
				colorHex=true;
			}
		}

		/// <summary>
		/// End private structures
		/// </summary>

		private Model selectionSquare=null;

		/// <summary>
		/// Cached pick information
		/// </summary>
		static private Vector3 cachedIntersect=Vector3.Empty;
		/// <summary>
		/// These fields are static, so the last pick can be read through the static properties
		/// without a World reference.
		/// </summary>
		static private float cachedDestinationAngle=0.0f;

		static private bool cachedIntersectValid=false;

		/// <summary>
		/// End cached pick information
		/// </summary>

		public World()
		{
			AddType(EType.eWorld,true);
			Collides=true;
			Map.TheWorld=this;
		}

		public override bool CollisionCallback(Object Other)
		{
			// Accepts every collision with the world.
			return true;
		}

		public System.Collections.ArrayList MapElementTemplates
		{
			get{return mapElementTemplates;}
			set{mapElementTemplates=value;}
		}
		public System.Collections.ArrayList MapElementMappings
		{
			get{return mapElementMappings;}
			set{mapElementMappings=value;}
		}
		public string getMapElementName(int index)

		{
			// Linear scan; the first mapping with this index wins, and null means none matched.
			foreach (World.MapElementMapping mapping in mapElementMappings)
			{
				if (mapping.index==index)
				{
					return mapping.name;
				}
			}
			return null;
		}
		public World.MapElementTemplate getMapElementTemplate(string name)
		{
			foreach (World.MapElementTemplate template in mapElementTemplates)
			{
				// string == compares by value and is case-sensitive; the first match wins, null if
				// none.
				if (template.name==name)
				{
					return template;
				}
			}
			return null;
		}
		public void ClearHighlight()
		{
			// selectionSquare exists only after Initialise calls createMarker, so this,
			// SetHighlighted, picking and Render all need Initialise first.
			selectionSquare.m_bSelected=false;
			selectionSquare.highlightIndex=0;
		}
		// Delete existing models, and clear model vectors
		public override void DeInitialise()
		{
			base.DeInitialise ();

			models.Clear ();

			propList.Clear();
			hexList.Clear();
		}

		private void createMarker()
		{
			Model model=new Model(-1,"hex");
			model.material.Diffuse=Color.FromArgb(0,Color.White);
			model.material.Ambient=Color.FromArgb(0,Color.White);
			model.useMaterial = true;
			
			model.texture="hex.png";
			model.position.X=0;
			model.position.Y=0;
			model.position.Z=0;
			selectionSquare=model;
		}
		public override void Initialise()
		{
			Map.CachedDestination=Vector3.Empty;
			CreateWorldObjects();

			createMarker();
		}

		public override void SetHighlighted(bool Highlight,bool solid)
		{
			if (Highlight)
			{
				// Requests to highlight are ignored; only clearing reaches the marker, because
				// picking sets its highlight itself.
				return;
			}
			selectionSquare.m_bHighlighted=Highlight;
		}

		public override bool Intersects(Vector3 Pos,Vector3 Dir,ref Object.IntersectInfo Info)
		{
			// Dir's length is read as the ray's reach before normalising, so callers encode range
			// in it.
			float maxDistance=Dir.Length();
			Dir.Normalize();
			foreach (Model model in this.propList)
			{
				if (model.meshName=="floor")
				{
					continue;
				}
				Vector3 relative=model.position;
				relative-=Pos;
				float length = relative.Length();
				// Only props within 2.5 units of the ray origin and not behind it (negative dot)
				// are tested; floor props are always skipped.
				if (length>2.5f)
				{
					continue;
				}
				float dot=Vector3.Dot (Dir,relative);
				if (dot>=0)
				{
					if (Intersects(model,Pos,Dir,maxDistance,ref Info))
					{
						return true;
					}
				}
			}
			return false;
		}

		// Given a ray, return and index of an intersected hex
		private int getIntersectedHex(Vector3 Pos,Vector3 Dir,ref Vector3 retpos)
		{
			int index=0;
			// index counts every hex, so the result is a position in hexList; -1, with retpos
			// untouched, means nothing was hit.
			int retindex=-1;
			float mindist=float.MaxValue;
			foreach (Model model in this.hexList)
			{
				float dist=1.0f;
				if (Model.Intersects(model,Pos,Dir,ref dist))
				{
					// test is Dir*dist, so with Dir already normalised its squared length ranks
					// hits by distance along the ray.
					Vector3 test = Pos+Dir*dist;
					test-=Pos;
					float tlength=test.LengthSq();
					if (tlength<mindist)
					{
						retpos = Pos+Dir*dist;
						mindist=tlength;
						retindex=index;
					}
				}
				index++;
			}
			return retindex;
		}
		private int NormaliseIntAngle (int angle)
		{
			// Wraps values above 3 down by sixes: 4 becomes -2 and 9 becomes 3, while values at or
			// below 3 pass unchanged.
			while (angle>3)
			{
				angle-=6;
			}
			return angle;
		}

		public override bool Intersects(Vector3 Pos,Vector3 Dir,ref Object Selected)
		{
			Dir.Normalize();

			selectionSquare.highlightIndex=0;
			selectionSquare.m_bHighlighted=false;

			Object currentMech=Objects.instance.GetSelectedMech();
			if (currentMech==null)
			{
				// Without a selected mech the marker stays cleared and Selected is left unchanged.
				return false;
			}

			
			Selected=null;

			Vector3 pos=Vector3.Empty;
			int idx = getIntersectedHex (Pos,Dir,ref pos);
			if (idx>=0)
			{
				Selected=this;

				Map.Element element=Map.GetAt(idx);
				if (element==null)
				{
					// Selected remains this even though false is returned.
					return false;
				}
				// Don't highlight yet - we don't know if the move is valid.
				
				float hexAngle = (float)Math.PI/3.0f;
				Vector3	relative = pos;
				relative-=element.position;
				relative.Y=0.0f;
				relative.Normalize();
				// atan2(X,Z) gives the bearing of the hit point around the hex centre; half a 60°
				// sector is added so that truncation below rounds to a facing.
				cachedDestinationAngle=MathUtils.NormaliseAngle ((float)Math.Atan2 (relative.X,relative.Z));
				cachedDestinationAngle+=hexAngle*0.5f;


				Vector3	meVector = element.position;
				meVector-=currentMech.Position;
				float distFromHex=meVector.Length ();

				int destAngle=0;
				// Only when the mech stands on this hex: destAngle counts the 60° turns between
				// its forward facing and the picked direction, e.g. 100° is 1.67 sectors and
				// rounds to 2.
				if (distFromHex<0.1f)
				{
					Vector3 facing=currentMech.GetFacing(Mech.NumberFacings.eForward);
					float ang = (float)Math.Acos(Vector3.Dot(facing,relative));

					destAngle = (int)Math.Round (ang/hexAngle);
				}

				// Truncation snaps to a sector; a bearing of 0.4 rad plus 0.52 gives 0.92, which
				// is 0.88 sectors and so facing 0.
				int angle = (int)(cachedDestinationAngle/hexAngle);
				cachedDestinationAngle = angle*hexAngle;

				pos=element.position;
				this.selectionSquare.position=pos;
				// The marker sits on the hex centre, raised by the move render bias; the cached
				// intersect is that centre, not the ray's hit point.
				selectionSquare.position.Y+=(float)RenderUtils.instance.BiasOffsets[(int)RenderUtils.ERenderBias.eMove];
				cachedIntersect=pos;

				MapSelection.instance.Valid=false;

				bool final=false;
				// See if this hex is a valid destination
				if ((destAngle>0)&&(distFromHex<0.1f))
				{
					// Turning in place is valid when move points cover one per 60° turn; otherwise
					// the marker gets highlight index 2.
					float points = ((Mech)currentMech).GetMovePoints(false);
					selectionSquare.m_bHighlighted=true;
					if (points>=destAngle)
					{
						MapSelection.instance.Valid=true;
					} else
					{
						selectionSquare.highlightIndex=2;
					}
				} else if (Map.OkForMove (pos,currentMech,true,ref final))
				{
					Mech mech=(Mech)currentMech;
					Vector3 desired = Vector3.Empty;
					Vector3 actual = Vector3.Empty;
					
					// Hexes that pass Map.OkForMove are valid only if the mech can find a path to
					// them.
					MapSelection.instance.Valid=mech.calculatePath(pos,ref desired,ref actual);
					if (!MapSelection.instance.Valid)
					{
						// Draw red
						selectionSquare.highlightIndex=2;
					}
					selectionSquare.m_bHighlighted=true;
				}
				else
				{
					// Rejected hexes get index 2 but are not flagged as highlighted.
					selectionSquare.highlightIndex=2;
				}
				// Any hex hit returns true; MapSelection.instance.Valid carries whether the move
				// is allowed.
				return true;
			}
			return false;

		}

		public static Vector3 CachedIntersect
		{
			get{return cachedIntersect;}
		}

		public static float CachedDestinationAngle
		{
			get{return cachedDestinationAngle;}
		}
		public static bool CachedIntersectValid
		{
			get{return cachedIntersectValid;}
			set{cachedIntersectValid=value;}
		}

		public static float previousPointerAngle=0.0f;
		public override void Process(RenderInfo Info)
		{
			ModelProcess Process=new ModelProcess();
			Process.Device=Info.device;
			// Only props are advanced, using originalTime; hexes are not processed here.
			Process.Time=Info.originalTime;

			foreach (Model model in propList)
			{
				model.Process(Process);
			}
		}
		public void RenderWorldTransparent(ModelProcess Process)
		{
			foreach (Model model in propList)
			{
				model.Render(Process);
			}
		}
		public override void Render(ModelProcess Process)
		{
			base.Render (Process);

			for (int count=0;count<hexList.Count;count++)
			{
				((Model)hexList[count]).Render(Process);
			}
			// Render shadows

			Textures.SetTexture ("",Process.Device);
			// Shadows are drawn with depth testing off, so hex geometry cannot hide them; it is
			// switched back on before the marker is drawn.
			Process.Device.RenderState.ZBufferEnable=false;
			foreach (Mech mech in Mech.Mechs)
			{
				mech.renderShadow(Process);
			}
			Process.Device.RenderState.ZBufferEnable=true;
			this.selectionSquare.Render(Process);
		}
	}
}
