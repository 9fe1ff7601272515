using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	/// <summary>
	/// Base screen. Only the active scene is processed and rendered.
	/// </summary>
	public class Scene
	{
		/** List of Scenes which are managed by the app object. */
		static public ArrayList scenes = new ArrayList(6);
		
		/** Reference to the application wide app object, contains camera and some global rendering states. */
		static public App TheApp = null;
		/** Reference to the application wide loading object, contains all game resources. */
		static public Loading loader = null;
		/** True, if the scene is active. (Scene is currently displayed) */
		private bool active = false;
		
		
		/// <summary>
		/// Initialises All Scenes.
		/// </summary>
		static public void InitScenes()
		{
			TheApp = new App();
			// The order of this list is the order in which scenes are iterated. App and Loading
			// are created here, while the others are existing singletons.
			loader = new Loading();
			scenes.Add(TheApp);
			scenes.Add(loader);
			scenes.Add(FrontEnd.instance);
			scenes.Add(GameSetup.instance);
			scenes.Add(Lobby.instance);
			scenes.Add(Credits.instance);
			scenes.Add(QuitGame.instance);
			scenes.Add(CRCMismatch.instance);
			scenes.Add(SyncTimeout.instance);
			
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public Scene()
		{
		}
		
		/// <summary>
		/// Sets active state of the scene
		/// </summary>
		public bool Active
		{
			set
			{
				active = value;
			}
			get
			{
				return active;
			}
		}
		/// <summary>
		/// True, if the game should update the scene in the current state (if scene:active == true )
		/// </summary>
		public virtual bool ShouldProcess()
		{
			return (Active);
		}

		/// <summary>
		/// Renders the scene ( if ShouldProcess == true )
		/// </summary>
		public virtual void Render(RenderInfo Info)
		{

		}

		/// <summary>
		/// Processes the scene ( if ShouldProcess == true )
		/// </summary>
		public virtual void Process(RenderInfo Info)
		{

		}

		/// <summary>
		/// Called, when the scene becomes activated.
		/// </summary>
		public virtual void Init()
		{

		}
		
		/// <summary>
		/// Called, when the scene becomes deactivated.
		/// </summary>
		public virtual void DeInit()
		{

		}
		
		/// <summary>
		/// Called, when a key is pressed, while this scene is active.
		/// </summary>
		public virtual bool KeyDown(System.Windows.Forms.Keys key)
		{
			return false;
		}
		/// <summary>
		/// Called, when a key is released, while this scene is active.
		/// </summary>
		public virtual bool KeyUp(System.Windows.Forms.Keys key)
		{
			return false;
		}

		/// <summary>
		/// oldScene must not be null. newScene may be null, which just deactivates the old scene.
		/// DeInit runs before Init so that shared singletons are torn down before being set up
		/// again.
		/// </summary>
		static public void SetActiveScene(Scene oldScene, Scene newScene)
		{
			oldScene.DeInit();
			oldScene.Active = false;
			
			if (newScene!=null)
			{
				newScene.Init();
				newScene.Active = true;
			}

		}

	}
}
