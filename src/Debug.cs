/*
 * Keeps one shared instance that writes numbered lines to a text log and echoes desync messages to
 * the console, alongside desync, check and FPS-multiplier settings that other code reads and sets.
 * AddLog writes nothing until initLog has opened the file.
 */
using System;
using System.IO;
 
namespace EvreRa
{
	/// <summary>
	/// Summary description for Debug.
	/// </summary>
	public class Debug
	{
		public static Debug instance = new Debug();

		private StreamWriter debugLog = null;
		private String desyncString = "";
		///<summary>
		///  Allows us to override the FPS
		///</summary>
		private float fPSMultiplier = 1.0f;
		private int logline = 0;
		private bool desync = false;
        private bool check = false;

		public Debug()
		{
			
		}

        public void initLog()
        {
            debugLog = new System.IO.StreamWriter("Data/DebugLog.txt",false);
            logline = 0;
            AddLog("Log created for exe version "+dx.Form1.Version);
        }

		public bool Desync
		{
			get{return desync;}
			set{desync=value;}
		}
        public bool Check
        {
            get { return check; }
            set { check = value; }
        }
		public float FPSMultiplier
		{
			get {return fPSMultiplier;} 
			set {fPSMultiplier = value;}
		}

		/// <summary>
		/// Replaces each {index} placeholder with its argument's text, e.g. "hp {0}" with 5 gives
		/// "hp 5", then prints and clears at once, so the buffer never holds more than one message.
		/// </summary>
		public void AddDesyncLog( string str, params object [] arg )
		{
			for (int i = 0; i < arg.Length; i++)
			{
				str = str.Replace( "{" + i + "}", arg[i].ToString() );
			}
			desyncString += str;
			WriteDesyncLog();
		}

		public void WriteDesyncLog()
		{
			Console.Out.Write(desyncString);
			ClearDesyncLog();
		}

		public void ClearDesyncLog()
		{
			desyncString = "";
		}

        public void AddLog(string str)
        {
            if (debugLog != null)
            {
                debugLog.WriteLine(logline.ToString() + ":" + str);
                // Flushing after each entry puts it in the file immediately rather than leaving it
                // buffered.
                debugLog.Flush();
                logline++;
            }
        }
	}
}
