/*
 * In-game chat overlay. Each received chat packet is pushed to the front of a list capped at seven
 * lines, and each line fades over a 20-second timeout and is dropped when it runs out. Clicking
 * the edit pane starts text entry, and typed characters build the current line. The line is sent
 * in the local side's colour on Return, or as soon as it grows wider than 290. A mouse click or
 * Escape ends editing. The input, packet, processing and drawing methods do nothing while the
 * scene is inactive.
 */
namespace EvreRa
{
	using System.Collections;
	using System.Drawing;
	using Microsoft.DirectX;
	using Microsoft.DirectX.Direct3D;

	/// <summary>
	/// Summary description for Chat.				
	/// </summary>
	public class Chat : Scene
	{
		/// <summary>
		/// Pane callback that starts text entry when the edit pane is clicked.
		/// </summary>
		private class EditText : Gui.GuiCallback
		{
			public override void Toggle()
			{
				base.Toggle();
				Chat.instance.doEditText();
			}
		}
		private class ChatItem
		{
			public string str;				
			public Color color;
			/// <summary>
			/// Seconds left before the line is removed, which also sets how faded it is drawn.
			/// </summary>
			public float time;
		}

		public static Chat instance = new Chat();

		private ArrayList chatText = new ArrayList(64);
		private EditText editText = new EditText();

		private Gui gui = null;
		private TextUtils.Blinker blinker = new TextUtils.Blinker();
		private string currentChat = "";
		private float timeout = 20;
		private bool editingText = false;

		public Chat()
		{
		}

		public override void Init()
		{
			base.Init();
			Active = true;
			gui = new Gui("ChatUI");
			gui.Active = true;
			currentChat = "";
		}

		public override void DeInit()
		{
			if (Active)
			{
				base.DeInit();
				Active = false;
				editingText = false;
				gui.DeInit();
			}
		}

		public override void Process(RenderInfo Info)
		{
			if (Active)
			{
				base.Process(Info);
				if (editingText)
				{
					blinker.Process(Info.Time);
				}

				// The index steps back after RemoveAt so the element shifted into slot i is not
				// skipped.
				for (int i = 0; i < chatText.Count; i++)
				{
					ChatItem item = (ChatItem)chatText[i];
					item.time -= Info.Time;
					if (item.time < 0)
					{
						chatText.RemoveAt(i);
						i--;
					}
				}
			}
		}

		public void ProcessChat(Network.Packet packet)
		{
			if (Active)
			{
				ChatItem item = new ChatItem();
				item.str = packet.getString();
				Vector3 color = packet.getVector3();
				// Colour components arrive as 0..1 values in a vector; for example, (1, 0.5, 0)
				// becomes RGB (255, 127, 0).
				item.color = Color.FromArgb((int)(color.X * 255), (int)(color.Y * 255), (int)(color.Z * 255));
				item.time = timeout;
				chatText.Insert(0, item);
				// The newest line goes first, and anything beyond seven lines is trimmed.
				if (chatText.Count > 7)
				{
					chatText.RemoveRange(7, chatText.Count - 7);
				}
			}
		}

		public override void Render(RenderInfo Info)
		{
			if (Active)
			{
				// Panes are rebuilt every frame, and the edit pane's callback is attached again,
				// because RemoveAllPanes clears them.
				gui.RemoveAllPanes();
				gui.CreatePane("textback");
				Gui.Pane pane = gui.CreatePane("editback");
				pane.target = editText;

				string text = currentChat;
				if (editingText && blinker.blinkOn)
				{
					text += "|";
				}
				if (text.Length > 0)
				{
					Gui.ScreenTemplate.Text textTemplate = gui.GetText("edittext");
					GraphicsFont.instance.DrawTextScaled(gui.ToFont(textTemplate.position.X), gui.ToFont(textTemplate.position.Y), 0, textTemplate.size.X, textTemplate.size.Y, textTemplate.colour, text);
				}
				
				Gui.ScreenTemplate.Text chatTemplate = gui.GetText("chat");
				float y = chatTemplate.position.Y;
				foreach(ChatItem chat in chatText)
				{
					// Alpha falls linearly with the remaining time: 10 of 20 seconds gives 127.
					// Each older line is drawn 0.8 text heights above the previous one.
					int alpha = (int)(255 * (chat.time / timeout));
					Color color = Color.FromArgb(alpha, chat.color);
					GraphicsFont.instance.DrawTextScaled(gui.ToFont(chatTemplate.position.X), gui.ToFont(y), 0, chatTemplate.size.X, chatTemplate.size.Y, color, chat.str);
					y -= chatTemplate.size.Y *0.8F;
				}

				gui.Render(Info.device);
			}
		}

		public void doEditText()
		{
			editingText = true;
			blinker.Init();
		}

		public void MouseMove(int x, int y)
		{
			if (Active)
			{
				gui.MouseMove(x, y);
			}
		}

		public void MouseDown(int x, int y)
		{
			if (Active)
			{
				// Any click first ends editing; a click on the edit pane then starts it again
				// through its callback.
				editingText = false;
				gui.MouseDown(x, y);
			}
		}

		public void KeyPress(int data)
		{
			if (Active)
			{
				if (editingText && TextUtils.instance.validKey(data))
				{
					TextUtils.processKey(data, ref currentChat);
					// Once the line grows wider than 290 it is sent immediately, so long input
					// goes out as several messages.
					if (GraphicsFont.instance.GetTextExtent(currentChat).Width > 290)
					{
						submitCurrentChatString();
					}
				}
			}
		}

		private void submitCurrentChatString()
		{
			// The host sends with the home colour, and any other game type sends with the other
			// colour.
			Vector3 color = Scenario.instance.getOtherColor();
			if (Online.instance.GameType == Online.EType.eHost)
			{
				color = Scenario.instance.getHomeColor();
			}
			Network.instance.SendChatMessage(currentChat, color);
			currentChat = "";
		}

		public override bool KeyDown(System.Windows.Forms.Keys key)
		{
			if (Active)
			{
				// While editing, true is returned for every key. Return on an empty line sends
				// nothing, and Escape also discards the typed line.
				if (editingText)
				{
					if (key == System.Windows.Forms.Keys.Escape)
					{
						editingText = false;
						currentChat = "";
					}
					else if (key == System.Windows.Forms.Keys.Return)
					{
						if (currentChat.Length > 0)
						{
							submitCurrentChatString();
						}
					}
					else if (TextUtils.validKey(key))
					{
						TextUtils.processKey(key, ref currentChat);
					}
					return true;
				}
			}
			return false;
		}
	}
}
