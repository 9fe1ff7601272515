/*
 * Manages timed and permanent dynamic lights on a Direct3D device. AddLight and AddSpotLight
 * register a light and return an id used by UpdateLight, AddLightLink and RemoveLight. Process
 * runs each frame: it fades the timed lights and the ambient colour, removes expired lights and
 * gives the nearest ones the device's light slots. A per-slot Setting cache skips committing
 * lights that have not changed, and Reset must be called with the device before Process.
 */
using System;
using System.Collections;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Windows.Forms;
using System.Drawing;

namespace EvreRa
{
    public class Lighting
    {
        public static Lighting instance=new Lighting();

        private Microsoft.DirectX.Direct3D.Device device=null;

        private ArrayList elements=new ArrayList(32);
        /// <summary>
        /// A Time of 0 means the light never expires; otherwise Timeout counts down from Time and
        /// the colour fades with it.
        /// </summary>
        private class Element : IComparable
        {
            public Vector3 Position;
            public Vector3 Direction;
            public float Dist;
            public float Range;
            public float Time;
            public float Timeout;
            public Color Colour;
            public ArrayList linkedObjects=new ArrayList(2);

            /// <summary>
            /// Orders lights by distance from the eye, nearest first, so sorting puts the closest
            /// lights into the limited device slots.
            /// </summary>
            public int CompareTo(object obj)
            {
                Element e=(Element)obj;
                if (Dist<e.Dist) return -1;
                if (Dist>e.Dist) return 1;
                return 0;
            }
            public void CalcDist(Vector3 pos)
            {
                // A light linked to objects follows them: its position becomes the sum of the
                // existing linked objects' positions divided by the number of links.
                if (linkedObjects.Count>0)
                {
                    Vector3 average=Vector3.Empty;
                    foreach(int objid in linkedObjects)
                    {
                        Object obj = Objects.instance.GetObject(objid);
                        if (obj!=null)
                        {
                            average+=obj.Position;
                        }
                    }
                    average*=1.0f/linkedObjects.Count;
                    Position=average;
                }

                Vector3 vec=Position;
                vec-=pos;
                Dist=vec.Length();
            }

            public float[] Attenuation=new float[3];
            public bool spot=false;
            public int id=-1;
        }

        private class Setting
        {
            public bool enabled=false;
            public float range=-1;
            public int color=0;
            public Vector3 position=Vector3.Empty;
            public float[] attenuation=new float[3];
        }

        /// <summary>
        /// Each array holds three factors copied into Attenuation0, Attenuation1 and Attenuation2
        /// of a Direct3D light, which are the constant, linear and quadratic terms.
        /// </summary>
        public static float[] ExplosionAttenuation=new float[]{1.0f,0.1f,0.1f};
        public static float[] RocketAttenuation=new float[]{10.0f,2.0f,0.1f};
        public static float[] LaserAttenuation=new float[]{1.0f,1.0f,1.0f};


        /// <summary>
        /// Caches what was last committed for each slot. It is created in Reset, and Process needs
        /// it.
        /// </summary>
        private Setting[] settings=null;
        /// <summary>
        /// A shared counter for light ids; ids keep increasing and are not reused, even after
        /// Reset.
        /// </summary>
        private static int id=0;
        private Color ambient=Color.Black;
        private float ambientTimeout=0.0f;
        private float ambientTime=0.0f;


        private int numLights=0;
        public Lighting()
        {
        }
        /// <summary>
        /// Takes the device's light slot count, using 16 when the device reports -1, and drops all
        /// lights.
        /// </summary>
        public void Reset(Microsoft.DirectX.Direct3D.Device device)
        {
            this.device=device;

            numLights=device.DeviceCaps.MaxActiveLights;
            if (numLights==-1)
                numLights=16;

            settings=new Setting[numLights];
            for(int i=0; i<numLights; i++)
            {
                settings[i]=new Setting();
            }

            for(int i=0; i<numLights; i++)
            {
                settings[i].enabled=false;
                settings[i].range=-1;
            }
            elements.Clear();
        }

        public void Deinit()
        {
            elements.Clear();
        }


        /// <summary>
        /// Returns the new light's id. A time of 0 makes a permanent light, and attenuation must
        /// hold at least three values, which are copied.
        /// </summary>
        public int AddLight(Vector3 position, float range, float time, float[] attenuation, Color colour)
        {
            Element e=new Element();
            e.Position=position;
            e.Range=range;
            e.Time=time;
            e.Timeout=time;
            e.Colour=colour;
            e.Attenuation[0]=attenuation[0];
            e.Attenuation[1]=attenuation[1];
            e.Attenuation[2]=attenuation[2];
            e.id=id;
            elements.Add(e);
            id++;

            return e.id;
        }

        public int AddSpotLight(Vector3 position, float range, float time, float brightness, Color colour)
        {
            // brightness is used for all three attenuation factors, and the direction stays zero
            // until UpdateLight supplies one.
            float[] att=new float[]{brightness,brightness,brightness};
            int lightid=AddLight(position, range, time, att, colour);
            Element newele=GetElement(lightid);
            newele.spot=true;
            return newele.id;
        }

        private Element GetElement(int id)
        {
            foreach(Element e in elements)
            {
                if (e.id==id)
                    return e;
            }
            return null;
        }

        public void AddLightLink(int id, int link)
        {
            Element e=GetElement(id);
            if (e!=null)
                e.linkedObjects.Add(link);
        }

        public void UpdateLight(int id, Vector3 position)
        {
            Element e=GetElement(id);
            if (e!=null)
            {
                e.Position=position;
            }
        }
        public void UpdateLight(int id, Vector3 position, Vector3 direction)
        {
            Element e=GetElement(id);
            if (e!=null)
            {
                e.Position=position;
                e.Direction=direction;
            }
        }
        /// <summary>
        /// Resetting Time and Timeout together restarts the fade at full colour.
        /// </summary>
        public void UpdateLight(int id, float time)
        {
            Element e=GetElement(id);
            if (e!=null)
            {
                e.Time=time;
                e.Timeout=time;
            }
        }
        public void RemoveLight(int id)
        {
            // An unknown id gives null, and removing null from the ArrayList leaves the list
            // unchanged.
            Element e=GetElement(id);
            elements.Remove(e);
        }
        public void SetAmbient(Color col, float time)
        {
            ambientTime=time;
            ambientTimeout=time;
            ambient=col;
        }

        /// <summary>
        /// Takes the eye position and the elapsed time for this frame. Slot 0 of the device is
        /// never touched, and lights go into slots 1 upward.
        /// </summary>
        public void Process(Vector3 eyePosition, float time)
        {
            // fade ambient
            if (ambientTime>0)
            {
                ambientTime-=time;
                if (ambientTime<0)
                    ambientTime=0;
                // The fade is the remaining fraction plus up to half of itself in random flicker,
                // capped at 1; for example, 2 s left of 4 gives 0.5 before flicker. The pass where
                // ambientTime reaches 0 uses a fade of 0, and after that this block no longer
                // runs.
                float fade=ambientTime/ambientTimeout;
                fade+=Rand.FluffFloat()*(fade*0.5f);
                if (fade>1) fade=1;

                device.RenderState.Ambient=ColorOperator.Lerp(Color.Black, ambient,fade);
            }


            for(int i=0; i<elements.Count; i++)
            {
                Element e=(Element)elements[i];
                // Distance is refreshed before the expiry check so the sort below uses this
                // frame's positions.
                e.CalcDist(eyePosition);
                if (e.Time>0)
                {
                    e.Timeout-=time;
                    if (e.Timeout<=0)
                    {
                        elements.RemoveAt(i);
                        // Stepping i back keeps the element that shifted into this slot from being
                        // skipped.
                        i--;
                        continue;
                    }
                }
            }
            elements.Sort();

            // Because slot 0 is left alone, at most numLights-1 lights are used; with 8 slots,
            // that means the 7 nearest.
            int count=1;
            foreach(Element e in elements)
            {
                Color color=e.Colour;
                if (e.Time>0)
                {
                    // The fade is linear: with Time 4 and Timeout 3, the colour is three quarters
                    // of the way from black to Colour.
                    float ratio=e.Timeout/e.Time;
                    color=ColorOperator.Lerp(Color.Black, e.Colour,ratio);
                }
                int argb=color.ToArgb();

                // The light is committed only when something changed. Fading lights change colour
                // every frame, so they are committed each time.
                if (settings[count].enabled==false || settings[count].range!=e.Range || settings[count].color!=argb ||
                        settings[count].position!=e.Position ||
                        settings[count].attenuation[0]!=e.Attenuation[0] || settings[count].attenuation[1]!=e.Attenuation[1] || settings[count].attenuation[2]!=e.Attenuation[2])
                {
                    // if any setting is different
                    settings[count].enabled=true;
                    settings[count].range=e.Range;
                    settings[count].color=argb;
                    settings[count].position=e.Position;
                    settings[count].attenuation[0]=e.Attenuation[0];
                    settings[count].attenuation[1]=e.Attenuation[1];
                    settings[count].attenuation[2]=e.Attenuation[2];

                    device.Lights[count].Enabled=true;
                    device.Lights[count].Range=e.Range;
                    device.Lights[count].Ambient=color;
                    device.Lights[count].Diffuse=color;
                    device.Lights[count].Position=e.Position;
                    device.Lights[count].Attenuation0=e.Attenuation[0];
                    device.Lights[count].Attenuation1=e.Attenuation[1];
                    device.Lights[count].Attenuation2=e.Attenuation[2];
                    if (e.spot)
                    {
                        device.Lights[count].Type=Microsoft.DirectX.Direct3D.LightType.Spot;
                        device.Lights[count].Direction=e.Direction;
                        device.Lights[count].InnerConeAngle=0.1f;
                        device.Lights[count].OuterConeAngle=0.75f;
                        device.Lights[count].Falloff=1.0f;

                    }
                    else
                    {
                        device.Lights[count].Type=Microsoft.DirectX.Direct3D.LightType.Point;
                    }
                    device.Lights[count].Commit();
                }
                count++;
                if (count>=numLights)
                    break;
            }

            // disable unused lights
            for(int i=count; i<numLights; i++)
            {
                if (settings[i].enabled)
                {
                    settings[i].enabled=false;
                    device.Lights[i].Enabled=false;
                    device.Lights[i].Commit();
                }
            }
        }

        /// <summary>
        /// Holds explosion light parameters for one size, which GlobalExplosion.Explode reads.
        /// </summary>
        public class Light
        {
            public Color color;     // explosion light colour
            public float size;      // explosion light size
            public float time;      // time explosion light lasts
            public Vector3 attenuation;
        }
    }
}
