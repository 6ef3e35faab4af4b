using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Storage;
#if WINDOWS_PHONE
using NoDevAudio;
#else
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
#endif
using Microsoft.Xna.Framework.Media;


namespace Prilerel
{
    /// <summary>
    /// Effect for the player damage widget, colouring each body zone
    /// from gray through yellow, orange and red to black as damage rises.
    /// </summary>
    public class PlayerDamageWidgetEffect : Effect
    {
        EffectParameter textureParam;
        EffectParameter worldViewProjectionParam;
        EffectParameter[] colorParameters = new EffectParameter[15];
       

        Matrix worldViewProjection = Matrix.Identity;
        public Matrix WorldViewProjection
        {
            get { return worldViewProjection; }
            set { worldViewProjection = value; }
        }

        float[] DamageTally = new float[15];
        bool[] ColorDirty = new bool[15];
        public bool SetDamage(float[] damageFraction)
        {
            bool changed = false;
            // Update every zone whose damage has changed.
            for (int i = 0; i < 13; i++)
                if (DamageTally[i] != damageFraction[i])
                {
                    SetDamageColor(i, damageFraction[i]);
                    changed = true;
                }

            float shoulderDamage = (damageFraction[13] + damageFraction[15]) * 0.5f;
            if (DamageTally[13] != shoulderDamage)
            {
                SetDamageColor(13, shoulderDamage);
                changed = true;
            }


            float handDamage = (damageFraction[14] + damageFraction[16]) * 0.5f;
            if (DamageTally[14] != handDamage)
            {
                SetDamageColor(14, handDamage);
                changed = true;
            }
            return changed;
        }

        Vector4[] ZoneColors = new Vector4[15];
        Vector4 noDamage = Color.Gray.ToVector4();
        Vector4 lightDamage = Color.Yellow.ToVector4();
        Vector4 moderateDamage = Color.Orange.ToVector4();
        Vector4 heavyDamage = Color.Red.ToVector4();
        Vector4 destroyedDamage = Color.Black.ToVector4();

        private void SetDamageColor(int index, float fraction)
        {
            DamageTally[index] = fraction;
            ColorDirty[index] = true;

            if (fraction < 0.25f)
                ZoneColors[index] = Vector4.Lerp(noDamage, lightDamage, fraction / 0.25f);
            else if (fraction < 0.5f)
                ZoneColors[index] = Vector4.Lerp(lightDamage, moderateDamage, (fraction - 0.25f) / 0.25f);
            else if (fraction < 0.75f)
                ZoneColors[index] = Vector4.Lerp(moderateDamage, heavyDamage, (fraction - 0.5f) / 0.25f);
            else if(fraction < 1)
                ZoneColors[index] = heavyDamage;
            else
                ZoneColors[index] = destroyedDamage;
        }

        /// <summary>
        /// Creates a new PlayerDamageWidgetEffect from the given effect.
        /// </summary>
        public PlayerDamageWidgetEffect(Effect effect)
            : base(effect)
        {
            CacheEffectParameters();
        }


        /// <summary>
        /// Looks up shortcut references to our effect parameters.
        /// </summary>
        void CacheEffectParameters()
        {
            textureParam = Parameters["xTexture"];
            worldViewProjectionParam = Parameters["xWorldViewProjection"];

            colorParameters[0] = Parameters["xColorZone1"];
            colorParameters[1] = Parameters["xColorZone2"];
            colorParameters[2] = Parameters["xColorZone3"];
            colorParameters[3] = Parameters["xColorZone4"];
            colorParameters[4] = Parameters["xColorZone5"];
            colorParameters[5] = Parameters["xColorZone6"];
            colorParameters[6] = Parameters["xColorZone7"];
            colorParameters[7] = Parameters["xColorZone8"];
            colorParameters[8] = Parameters["xColorZone9"];
            colorParameters[9] = Parameters["xColorZone10"];
            colorParameters[10] = Parameters["xColorZone11"];
            colorParameters[11] = Parameters["xColorZone12"];
            colorParameters[12] = Parameters["xColorZone13"];
            colorParameters[13] = Parameters["xColorZone14"];
            colorParameters[14] = Parameters["xColorZone15"];

            for (int i = 0; i < DamageTally.Length; i++)
                DamageTally[i] = -1;
        }


        /// <summary>
        /// Gets or sets the current texture.
        /// </summary>
        public Texture2D Texture
        {
            get { return textureParam.GetValueTexture2D(); }
            set { textureParam.SetValue(value); }
        }


        protected override void OnApply()
        {
            worldViewProjectionParam.SetValue(worldViewProjection);

            for (int i = 0; i < 15; i++)
                if (ColorDirty[i])
                {
                    colorParameters[i].SetValue(ZoneColors[i]);
                    ColorDirty[i] = false;
                }
        }
    }
}
