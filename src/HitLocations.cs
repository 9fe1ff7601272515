/*
 * Looks up where a hit lands, using named hit tables that are assigned to Locations from outside.
 * GetLocation picks the table by name and uses the two-dice roll for an 11-entry table or the
 * one-die roll for a 6-entry table. It returns the matching location or an empty string.
 */
using System.Collections;

namespace EvreRa
{
    public class HitLocations
    {
        public static HitLocations instance=new HitLocations();


        public class Location
        {
            public int roll;
            public string location;
        }

        public class HitTable
        {
            public string name;
            public ArrayList list=new ArrayList(11);
        }

        public class Info
        {
            public string name;
            public int roll1d;
            public int roll2d;
            public bool critical=false;
        }

        private ArrayList locations=new ArrayList(4);
        public ArrayList Locations
        {
            set {locations=value;}
            get {return locations;}
        }
        public HitLocations()
        {
        }

        private HitTable GetTable(string name)
        {
            foreach (HitTable table in locations)
            {
                if (table.name==name)
                {
                    return table;
                }
            }
            return null;
        }

        /// <summary>
        /// Info.name must match a loaded table, because otherwise GetTable returns null and reading
        /// table.list throws. critical is reset first and set only for a 2 on an 11-entry table.
        /// Any other table size keeps roll 0, and with an 11-entry table a roll2d of 7 returns the
        /// entry whose roll is 7.
        /// </summary>
        public string GetLocation(ref Info info)
        {
            HitTable table=GetTable(info.name);
            int roll=0;
            info.critical=false;
            // hack - should be 11 for two 6-sided roll results
            if (table.list.Count==11)
            {
                roll=info.roll2d;
                if (roll==2) info.critical=true;
            }
            else if (table.list.Count==6)
            {
                roll=info.roll1d;
            }
            foreach(Location hl in table.list)
            {
                if (roll==hl.roll)
                {
                    return hl.location;
                }
            }
            return "";
        }
    }
}
