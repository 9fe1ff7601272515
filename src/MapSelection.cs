/*
 * Holds one validity flag behind a read/write property, with one shared static instance created
 * when the class is first used.
 */
using Microsoft.DirectX;

namespace EvreRa
{
    public class MapSelection
    {
        private bool valid = false;

        public MapSelection()
        {
        }

        public bool Valid
        {
            get { return valid; }
            set { valid = value; }
        }

        public static MapSelection instance = new MapSelection();
    }
}
