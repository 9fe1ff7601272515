/*
 * Plays an explosion's sound and light by size, and pairs each kind of hit with a named particle
 * effect from Dots. Each size keeps one Sound, loaded on first use and reused afterwards. Medium
 * and large explosions add a fading orange light through Lighting, while small ones have none.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;

namespace EvreRa
{
    public class GlobalExplosion
    {
        public static GlobalExplosion instance=new GlobalExplosion();

        /// <summary>
        /// eMax is the count of sizes and sizes the arrays, so passing it to Explode would index
        /// past them.
        /// </summary>
        public enum ESize
        {
            eSmall,
            eMedium,
            eLarge,
            eMax,
        };

        private string[] names=new string[(int)ESize.eMax];
        private Sound[] sounds = new Sound[(int)ESize.eMax];
        private Lighting.Light[] lights=new Lighting.Light[(int)ESize.eMax];

        public GlobalExplosion()
        {
            names[(int)ESize.eSmall]="Data/Audio/hit1.wav";
            names[(int)ESize.eMedium]="Data/Audio/hit2.wav";
            names[(int)ESize.eLarge]="Data/Audio/finalex2.wav";

            lights[(int)ESize.eSmall]=null;
            lights[(int)ESize.eMedium]=new Lighting.Light();
            lights[(int)ESize.eLarge]=new Lighting.Light();

            lights[(int)ESize.eMedium].color=Color.Orange;
            lights[(int)ESize.eMedium].size=0.5f;
            lights[(int)ESize.eMedium].time=2.0f;

            lights[(int)ESize.eLarge].color=Color.Orange;
            lights[(int)ESize.eLarge].size=1.0f;
            lights[(int)ESize.eLarge].time=4.0f;
        }


        public void Explode(Vector3 position, ESize size)
        {
            int isize=(int)size;
            // Loading is lazy, so a size that never explodes never loads its file.
            if (sounds[isize]==null)
            {
                sounds[isize]=new Sound(names[isize]);
            }

            Sound.Info info=new Sound.Info();
            sounds[isize].SetPosition(position);
            // The pitch is randomized to 0.9 plus a fifth of FluffFloat, so repeated hits do not
            // sound identical.
            sounds[isize].SetPitch(0.9f+Rand.FluffFloat()*0.2f);
            sounds[isize].Play(info);

            // Explode always passes ExplosionAttenuation, and the Light entry supplies only size,
            // time and colour.
            if (lights[isize]!=null)
            {
                Lighting.instance.AddLight(
                    position,
                    lights[isize].size,
                    lights[isize].time,
                    Lighting.ExplosionAttenuation,
                    lights[isize].color);
            }
        }


        public void AmmoExplosion(Vector3 position)
        {
            Dots.Explosion(position, "AmmoExplosion",1.0f);

            Explode(position, ESize.eSmall);
        }

        public void MechExplosion(Vector3 position)
        {
            Explode(position, ESize.eLarge);
            Dots.Explosion(position, "MechExplosion",1.0f);
        }

        public void MissileHitWorld(Vector3 position, float amount)
        {
            Explode(position, ESize.eSmall);
            // The sound plays at the original point, and only the particle effect is clamped to
            // ground level.
            if (position.Y<0) position.Y=0;
            Dots.Explosion(position, "MissileHitWorld",amount);
        }

        public void LoseChunk(Vector3 position)
        {
            Explode(position, ESize.eMedium);
            Dots.Explosion(position, "LoseChunk",1.0f);
        }

        public void ObjectHit(Vector3 position, float amount)
        {
            // Produces particles only, at half the given amount, with no sound or light.
            Dots.Explosion(position, "ObjectHit",amount*0.5f);
        }

        public void MechHitGround(Vector3 position, float amount)
        {
            position.Y=0;
            Dots.Explosion(position, "MechHitGround",amount);
        }

        public void CritialHit(Vector3 position)
        {
            Dots.Explosion(position, "CritialHit",1.0f);
        }
    }
}
