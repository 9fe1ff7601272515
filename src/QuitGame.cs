/*
 * Shows a yes/no quit confirmation. Yes closes the dialog, stops action and ambient music,
 * notifies the online layer and switches to the front end. No, or Escape, just closes the dialog
 * and reactivates the app scene.
 */
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
  public class QuitGame : Message
  {
    public static QuitGame instance = new QuitGame();
    public QuitGame() : base()
    {
    }
   
    public override void Init()
    {
      base.Init();
      
      Active = true;
      titleText = "quittext";
      // The item text is also the key passed to MenuKeydown.
      menu.AddItem("Yes", "");
      menu.AddItem("No", "");
    }

    protected override void MenuKeydown(string key)
    {
      if (key == "Yes")
      {
        doQuitGame();
      }
      else if (key == "No")
      {
        Deinit();
        Scene.TheApp.Active = true;
      }

    }
    
    private void doQuitGame()
    {
      Deinit();
      Music.StopMusic(Music.EType.eAction);
      Music.StopMusic(Music.EType.eAmbient);
      Online.instance.QuitGame();
      Scene.SetActiveScene(Scene.TheApp, FrontEnd.instance);
    }
    
    /// <summary>
    /// Escape behaves like No and is reported as handled; any other key is passed on unhandled.
    /// </summary>
    public override bool KeyDown(Keys key)
    {
      if (key == Keys.Escape)
      {
        MenuKeydown("No");
        return true;
      }
      return false;
    }
  }
}
