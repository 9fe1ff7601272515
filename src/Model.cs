/*
 * Holds the transform and material state of drawable meshes, plus a static list of built-in
 * meshes. Each frame, Process advances a Model's spin angles from ModelProcess.Time. Render then
 * rebuilds World, picks a material and draws the mesh's subsets. A non-negative meshIndex selects
 * a Models entry for GetMesh and material lookup; a negative one goes to Meshes by name. Render
 * always draws the mesh that Meshes returns for meshName and camera distance. Store and Restore
 * keep one snapshot of a model's state.
 */
using System;
using System.Collections;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	/// <summary>
	/// Per-frame inputs shared by Process and Render: elapsed time, the device to draw on, and the
	/// camera position and view direction.
	/// </summary>
	public class ModelProcess
	{
		public float Time;
		public Device Device;
		public ArrayList Objects;
		public Vector3 eyePosition;
		public Vector3 eyeDirection;
	}

	public class Model
	{
		/// <summary>
		/// Counts each Render call that passes the hidden and clip checks; nothing here resets it.
		/// </summary>
		static public int drawn = 0;
		/// <summary>
		/// Indexed by highlightIndex; initHighlightedMaterials appends nine entries, so valid
		/// indices are 0 to 8 after one call.
		/// </summary>
		static public ArrayList highlightedMaterials = new ArrayList(6);

		/// <summary>
		/// Snapshot written by Store and read by Restore; Restore needs a prior Store, and repeated
		/// Restores return to the same snapshot.
		/// </summary>
		private Model store = null;

		public Microsoft.DirectX.Direct3D.Material	material;

		public Matrix			World;
		public Matrix			PostWorld;

		public string			meshName;
		public string			texture;

		public Vector3			position;
		public Vector3			scale;
		public Vector3			postScale;

		/// <summary>
		/// Angles advance by π times the speed per unit of Process.Time, so a speed of 0.5 over a
		/// time of 1 adds π/2 radians.
		/// </summary>
		public Vector3			m_PreRotation;
		public Vector3			m_PreRotationSpeed;

		public Vector3			m_PostRotation;
		public Vector3			m_PostRotationSpeed;

		public Vector3			offset;

		public int				meshIndex;
		public int				subObjects;
		public int				linked;
		/// <summary>
		/// Any value above zero selects that highlight material even when m_bHighlighted is false;
		/// index 0 applies only with m_bHighlighted set.
		/// </summary>
		public int				highlightIndex;
		public float			materialMod;

		public bool				useMaterial;
		public bool				m_bOffset;
		public bool				m_bPreRotate;
		public bool				m_bPostRotate;
		public bool				m_bPostWorld;
		public bool				m_bSelected;
		public bool				m_bHighlighted;
		public bool				m_bClip;
		public bool				m_bHidden;

		public Model()
		{
		}

		/// <summary>
		/// Starts unscaled, untextured, unlinked and with one subset to draw; a negative meshIndex
		/// names a mesh loaded by Meshes.
		/// </summary>
		public Model(int meshIndex, string meshName)
		{
			this.meshIndex	= meshIndex;
			this.meshName	= meshName;
			texture			= "";
			scale			= new Vector3(1.0f, 1.0f, 1.0f);
			postScale		= new Vector3(1.0f, 1.0f, 1.0f);
			World			= Matrix.Identity;
			PostWorld		= Matrix.Identity;
			materialMod		= 1.0f;
			linked			= -1;
			subObjects		= 1;
		}

		/// <summary>
		/// Material is a value type, so each Add stores a copy of mat as it stands at that moment.
		/// Entries land at indices 0 to 8 in the order below, and a second call appends nine more
		/// after them.
		/// </summary>
		public static void initHighlightedMaterials()
		{
			//So select highlighting == areas available to move to
			//firing highlighting = a fire that will hit
			//firing highlighting = a fire that is in range
			Material	mat = new Material();

			mat.Ambient = Color.FromArgb(100, Color.Green);
			mat.Diffuse = Color.FromArgb(100, Color.LightGreen);
			highlightedMaterials.Add(mat);

			mat.Ambient = Color.Blue;
			mat.Diffuse = Color.LightBlue;
			highlightedMaterials.Add(mat);

			mat.Ambient = Color.FromArgb(100, Color.Red);
			mat.Diffuse = Color.FromArgb(100, Color.Pink);
			highlightedMaterials.Add(mat);

			mat.Ambient = Color.DarkGreen;
			mat.Diffuse = Color.Green;
			highlightedMaterials.Add(mat);

			mat.Ambient = Color.DarkOrange;
			mat.Diffuse = Color.Orange;
			highlightedMaterials.Add(mat);

			mat.Ambient = Color.Yellow;
			mat.Diffuse = Color.Yellow;
			highlightedMaterials.Add(mat);

			mat.Ambient = Color.Green;
			mat.Diffuse = Color.LightGreen;
			highlightedMaterials.Add(mat);

			mat.Ambient = Color.FromArgb(50, Color.Red);
			mat.Diffuse = Color.FromArgb(50, Color.Pink);
			highlightedMaterials.Add(mat);

			mat.Ambient = Color.FromArgb(50, Color.Green);
			mat.Diffuse = Color.FromArgb(50, Color.LightGreen);
			highlightedMaterials.Add(mat);

		}

		/// <summary>
		/// subObjects, linked and m_bClip are not part of the snapshot, so Restore leaves their
		/// current values in place.
		/// </summary>
		public void Store()
		{
			store = new Model();

			store.meshIndex			= this.meshIndex;
			store.meshName			= this.meshName;
			store.texture			= this.texture;
			store.position			= position;
			store.material			= material;
			store.useMaterial		= useMaterial;
			store.materialMod		= materialMod;
			store.scale				= scale;
			store.postScale			= postScale;
			store.highlightIndex	= highlightIndex;
			store.World				= World;
			store.PostWorld			= PostWorld;
			store.offset			= offset;
			store.m_PreRotation		= m_PreRotation;
			store.m_PreRotationSpeed = m_PreRotationSpeed;
			store.m_PostRotation	= m_PostRotation;
			store.m_PostRotationSpeed = m_PostRotationSpeed;
			store.m_bOffset			= m_bOffset;
			store.m_bPreRotate		= m_bPreRotate;
			store.m_bPostRotate		= m_bPostRotate;
			store.m_bPostWorld		= m_bPostWorld;
			store.m_bSelected		= m_bSelected;
			store.m_bHighlighted	= m_bHighlighted;
			store.m_bHidden			= m_bHidden;
		}

		public void Restore()
		{
			meshIndex				= store.meshIndex;
			meshName				= store.meshName;
			texture					= store.texture;
			position				= store.position;
			material				= store.material;
			useMaterial				= store.useMaterial;
			materialMod				= store.materialMod;
			scale					= store.scale;
			postScale				= store.postScale;
			highlightIndex			= store.highlightIndex;
			World					= store.World;
			PostWorld				= store.PostWorld;
			offset					= store.offset;
			m_PreRotation			= store.m_PreRotation;
			m_PreRotationSpeed		= store.m_PreRotationSpeed;
			m_PostRotation			= store.m_PostRotation;
			m_PostRotationSpeed		= store.m_PostRotationSpeed;
			m_bOffset				= store.m_bOffset;
			m_bPreRotate			= store.m_bPreRotate;
			m_bPostRotate			= store.m_bPostRotate;
			m_bPostWorld			= store.m_bPostWorld;
			m_bSelected				= store.m_bSelected;
			m_bHighlighted			= store.m_bHighlighted;
			m_bHidden				= store.m_bHidden;
		}

		public Mesh GetMesh()
		{
			if (meshIndex >= 0)
				return Models.GetMesh(meshIndex);

			return Meshes.GetMesh(meshName);
		}

		/// <summary>
		/// Moves the ray into the model's local space with the inverse of World, as Render last
		/// built it, and tests the mesh from GetMesh; Length is written only on a hit.
		/// </summary>
		public static bool Intersects(Model model, Vector3 Pos, Vector3 Dir, ref float Length)
		{
			Matrix	mat = model.World;
			mat.Invert();
			Vector3 Position = Vector3.TransformCoordinate(Pos, mat);
			Vector3 NDir = Vector3.TransformNormal(Dir, mat);

			IntersectInformation	info = new IntersectInformation();
			Mesh					mesh = model.GetMesh();

			if (mesh.Intersect(Position, NDir, out info))
			{
				Length = info.Dist;
				return true;
			}

			return false;
		}

		public virtual void Restore(Device device)
		{
		}
		
		/// <summary>
		/// Hidden models keep their angles. Pre-rotation skips axes whose speed is zero, while
		/// post-rotation adds on all three axes.
		/// </summary>
		public virtual void Process(ModelProcess Process)
		{
			if (m_bHidden == false)
			{
				if (m_bPreRotate)
				{
					if (m_PreRotationSpeed.X != 0.0f)
						m_PreRotation.X += (float)(Math.PI * m_PreRotationSpeed.X) * Process.Time;
					if (m_PreRotationSpeed.Y != 0.0f)
						m_PreRotation.Y += (float)(Math.PI * m_PreRotationSpeed.Y) * Process.Time;
					if (m_PreRotationSpeed.Z != 0.0f)
						m_PreRotation.Z += (float)(Math.PI * m_PreRotationSpeed.Z) * Process.Time;
				}
				if (m_bPostRotate)
				{
					m_PostRotation.X += (float)(Math.PI * m_PostRotationSpeed.X) * Process.Time;
					m_PostRotation.Y += (float)(Math.PI * m_PostRotationSpeed.Y) * Process.Time;
					m_PostRotation.Z += (float)(Math.PI * m_PostRotationSpeed.Z) * Process.Time;
				}
			}
		}

		/// <summary>
		/// World is rebuilt even for hidden models, so Intersects still sees the current placement.
		/// Transforms compose left to right: scaling applies first and the translation to position
		/// last.
		/// </summary>
		public virtual void Render(ModelProcess Process)
		{
			World = Matrix.Identity;
			Boolean bScaled = scale.X != 1.0f || scale.Y != 1.0f || scale.Z != 1.0f;
			if (bScaled)
				World *= Matrix.Scaling( scale );

			if (m_bPreRotate)
				World *= Matrix.RotationYawPitchRoll(m_PreRotation.Y, m_PreRotation.Z, m_PreRotation.X);
			// Models with a negative meshIndex are turned half a turn about Y after pre-rotation
			// and before the offset.
			if (meshIndex < 0)
				World *= Matrix.RotationY((float)Math.PI);

			if (m_bOffset)
				World *= Matrix.Translation(offset);

			if (m_bPostRotate)
				World *= Matrix.RotationYawPitchRoll(m_PostRotation.Y, m_PostRotation.Z, m_PostRotation.X);

			if (m_bPostWorld)
				World *= PostWorld;

			Boolean bPostScaled = postScale.X != 1.0f || postScale.Y != 1.0f || postScale.Z != 1.0f;
			if (bPostScaled)
				World *= Matrix.Scaling( postScale );

			World *= Matrix.Translation(position);

			// don't render.
			if (m_bHidden == true)
				return;

			// find the direction of the camera relative to us - do we need to clip?
			Vector3		eyeDiff = position;
			// The eye-to-model distance picks which mesh Meshes returns for meshName.
			eyeDiff -= Process.eyePosition;
			float	length = eyeDiff.Length();

			Mesh mesh = Meshes.GetMesh(meshName, length);
			Process.Device.Transform.World = World;

			// With a unit eyeDirection, a dot below 0.25 means the model lies more than about 75.5
			// degrees off the view direction, so it is skipped.
			if (m_bClip)
			{
				eyeDiff.Normalize();
				float dot = Vector3.Dot(eyeDiff, Process.eyeDirection);
				if (dot < 0.25f)
					return;
			}

			drawn++;

			//Renders a scaled object at the correct brightness.
			if (bPostScaled || bScaled)  
				Process.Device.RenderState.NormalizeNormals = true;

			// Material priority: highlight, then the model's own material scaled by materialMod,
			// then the Models entry for meshIndex, then a light grey default.
			if (m_bHighlighted || highlightIndex > 0)
			{
				Process.Device.Material = (Microsoft.DirectX.Direct3D.Material)highlightedMaterials[highlightIndex];
			}
			else if (useMaterial)
			{
				if (materialMod != 1.0f)
				{
					Material mat = new Material();
					// Each channel is multiplied and truncated, so R 200 with materialMod 0.5
					// gives 100. Results must stay within 0 to 255 for Color.FromArgb, and the
					// three-argument form makes the colour opaque.
					mat.Diffuse = Color.FromArgb((short)(material.Diffuse.R * materialMod), (short)(material.Diffuse.G * materialMod), (short)(material.Diffuse.B * materialMod));
					mat.Ambient = Color.FromArgb((short)(material.Ambient.R * materialMod), (short)(material.Ambient.G * materialMod), (short)(material.Ambient.B * materialMod));
					Process.Device.Material = mat;
				}
				else
				{
					Process.Device.Material = material;
				}
			}
			else if (meshIndex >= 0)
			{
				Process.Device.Material = Models.GetMaterial(meshIndex);
			}
			else
			{
				Material m_meshMaterial = new Material();

				m_meshMaterial.Diffuse = Color.LightGray;
				m_meshMaterial.Ambient = Color.Black;
				Process.Device.Material = m_meshMaterial;
			}
			
			Color DiffuseColour = Process.Device.Material.Diffuse;

			// A diffuse alpha of zero draws nothing; the highlight entries with alpha 100 or 50
			// still draw.
			if (DiffuseColour.A > 0)
			{
				Boolean	hasTexture = (texture.Length > 0);
				if (hasTexture)
					Textures.SetTexture(texture, Process.Device);

				for (int i=0; i<subObjects; i++)
				{
					mesh.DrawSubset(i);
				}
				
				//Reset Normalize Normals to its default state to increases the framerate.
				if (bPostScaled || bScaled) 
					Process.Device.RenderState.NormalizeNormals = false;
			}
		}
	}

	/// <summary>
	/// Entry i of ModelList pairs with entry i of MaterialList, and Init puts the box at index 0,
	/// matching EModels.eHut.
	/// </summary>
	public class Models
	{
		public enum EModels
		{
			eHut=0,
		}
          
		static System.Collections.ArrayList ModelList = new System.Collections.ArrayList(32);
		static System.Collections.ArrayList MaterialList = new System.Collections.ArrayList(32);

		public Models()
		{
		}

		/// <summary>
		/// Adds a 0.9 by 1 by 0.9 box mesh with a one-element dark grey material array.
		/// </summary>
		public static void Init(Device device)
		{
			// create extended material attributes
			Microsoft.DirectX.Direct3D.Material[] materials = new Microsoft.DirectX.Direct3D.Material[1];
			materials[0].Ambient = Color.Black;
			materials[0].Diffuse = Color.DarkGray;

			// create Mesh
			ModelList.Add(Mesh.Box(device, 0.9f, 1f, 0.9f));
			MaterialList.Add(materials);
			
		}

		/// <summary>
		/// Reads a mesh file into system memory and appends its materials to MaterialList only when
		/// the file has any; the mesh is returned, not added to ModelList.
		/// </summary>
		private static Mesh Load(string Name, Device device)
		{
			ExtendedMaterial[]	materials;
			GraphicsStream		adj;
			Mesh m_pMesh = Mesh.FromFile(Name, Microsoft.DirectX.Direct3D.MeshFlags.SystemMemory, device, out adj, out materials);
			
			if ((materials != null) && (materials.Length > 0))
			{
				Material[] meshMaterials = new Material[materials.Length];
				
				for( int i = 0; i < materials.Length; i++ )
					meshMaterials[i] = materials[i].Material3D;

				MaterialList.Add(meshMaterials);
			}

			return m_pMesh;
		}

		public static Mesh GetMesh(int Type)
		{
			return (Mesh)ModelList[Type];
		}

		/// <summary>
		/// Only the first material of the entry is returned, and an index past the list throws.
		/// </summary>
		public static Material GetMaterial(int Type)
		{
			Material[]	materials = (Material[])MaterialList[Type];
			return materials[0];
		}
	}
}
