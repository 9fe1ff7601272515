/*
 * Holds an ordered list of name/description items and a selected index, laid out as rows of equal
 * height starting at the position given to Init. Process hit-tests the mouse each frame, and
 * KeyDown moves the selection with Up/Down. Both play the up/down sound whenever they change the
 * selection.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa {
    public class Menu {
        public class MenuItem {
            public string name;
            public string description;

            public MenuItem(string n, string d) {
                name = n;
                description = d;
            }
        }

        private ArrayList menuItems = new ArrayList();
        /// <summary>
        /// Name of the item under the mouse after the last Process; null when there is none.
        /// </summary>
        private string currentString = null;

        private float ypos = 0.0f;
        private float ysize = 0.0f;
        private int index = 0;
        bool mouseActive = false;

        public Menu() {
        }

        public void Init(float textPos, float textSize) {
            ypos = textPos;
            ysize = textSize;
        }

        public void Deinit() {
            menuItems.Clear();
        }

        public void AddItem(string name, string desc) {
            MenuItem item = new MenuItem(name, desc);
            menuItems.Add(item);
        }

        public bool MouseActive() {
            return mouseActive;
        }

        public int Size { get { return menuItems.Count; } }
        public int Index { get { return index; } set { index = value; } }
        public string CurrentString { get { return currentString; } }

        public string Name(int i) { return ((MenuItem)menuItems[i]).name; }
        public string Description(int i) { return ((MenuItem)menuItems[i]).description; }

        /// <summary>
        /// Only my is tested; mx is ignored. Row i covers [ypos + i*ysize, ypos + (i+1)*ysize). For
        /// example, ypos 0.3 and ysize 0.05 put my 0.37 in row 1.
        /// </summary>
        public void Process(float mx, float my) {
            mouseActive = false;
            currentString = null;

            float ycheck = ypos;
            for (int i = 0; i < menuItems.Count; i++) {
                if (my >= ycheck && my < ycheck + ysize) {
                    mouseActive = true;
                    currentString = ((MenuItem)menuItems[i]).name;
                    // Hovering the row that is already selected plays no sound and leaves the
                    // index unchanged.
                    if (i == index)
                        break;
                    Gui.PlaySound(Gui.ESounds.eUpDown);
                    index = i;
                    return;
                }
                ycheck += ysize;
            }
        }

        public bool KeyDown(Keys key)
        {
            if (key == Keys.Up)
            {
                Gui.PlaySound(Gui.ESounds.eUpDown);
                // Up from 0 wraps to the last item. With an empty menu, the index becomes -1.
                if (--index < 0)
                    index = Size - 1;
                return true;
            }
            else
            if (key == Keys.Down)
            {
                Gui.PlaySound(Gui.ESounds.eUpDown);
                if (++index >= Size)
                    index = 0;
                return true;
            }
            // Other keys return false, so the caller can handle them.
            return false;
        }
    }
}
