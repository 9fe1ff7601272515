/*
 * Base for modal menu screens drawn over the app scene. Subclasses set titleText and add menu
 * items in Init. Render builds a gui from the "QuitUI" template on first use and lays the menu out
 * below the title text. An item chosen by mouse or by Enter or Space is passed to MenuKeydown.
 * Deinit plays the enter sound, releases the gui and deactivates the scene.
 */
namespace EvreRa
{
	using System;

	/// <summary>
	/// Summary description for Message.
	/// </summary>
	public class Message : Scene
	{
		private Gui gui = null;
		protected string titleText = "";
		protected Menu menu = new Menu();

		public Message()
		{
			
		}		
		
		public override void Process(RenderInfo Info)
		{
			base.Process (Info);
			// Converts the pick position to viewport fractions for Menu.Process.
			float mousex = Scene.TheApp.PickPosition.X / Info.device.Viewport.Width;
			float mousey = Scene.TheApp.PickPosition.Y / Info.device.Viewport.Height;
			menu.Process(mousex, mousey);
		}

		public override void Render(RenderInfo Info)
		{
			Scene.TheApp.Render(Info);

			if (gui == null)
			{
				gui = new Gui("QuitUI");
				gui.Init(Info.device);
				// CreatePane already adds the back pane to the gui's list, so its result need not
				// be kept.
				gui.CreatePane("back");
				gui.Active = true;
			}

			gui.Render(Info.device);

			Gui.ScreenTemplate.Text text = gui.GetText(titleText);
			GraphicsFont.instance.DrawTextScaled(gui.ToFont(text.position.X), gui.ToFont(text.position.Y), 0, text.size.X, text.size.Y, text.colour, text.text);

			// Menu rows start right below the title and step down by the menu text height, and the
			// selected row gets a ">" drawn one text width to its left. For example, a title at y
			// 0.3 with height 0.05 puts row 0 at 0.35 and row 1 at 0.40.
			float y = text.position.Y + text.size.Y;
			text = gui.GetText("menu");
			menu.Init(y, text.size.Y);
			for (int i = 0; i < menu.Size; i++)
			{
				if (i == menu.Index)
				{
					GraphicsFont.instance.DrawTextScaled(gui.ToFont(text.position.X) - text.size.X, gui.ToFont(y), 0, text.size.X, text.size.Y, text.colour, ">");				
				}
				GraphicsFont.instance.DrawTextScaled(gui.ToFont(text.position.X), gui.ToFont(y), 0, text.size.X, text.size.Y, text.colour, menu.Name(i));				
				y += text.size.Y;
			}
		}

		protected void Deinit()
		{
			Gui.PlaySound(Gui.ESounds.eEnter);
			if (gui != null)
			{
				gui.DeInit();
				gui = null;
			}
			Active = false;
			menu.Deinit();
		}

		public void MouseDown(int x, int y)
		{
			if (Active)
			{
				if (menu.MouseActive())
				{
					MenuKeydown(menu.CurrentString);
				}
			}
		}

		public override bool KeyDown(System.Windows.Forms.Keys key)
		{
			if (menu.KeyDown(key))
			{
				return true;
			}
			
			// Escape is consumed but does nothing here.
			if (key == System.Windows.Forms.Keys.Escape)
			{
				return true;
			}
			else if (key == System.Windows.Forms.Keys.Enter || key ==  System.Windows.Forms.Keys.Space)
			{
				MenuKeydown(menu.Name(menu.Index));
				return true;
			}
			return false;
		}

		protected virtual void MenuKeydown(string str)
		{			
		}
	}
}
