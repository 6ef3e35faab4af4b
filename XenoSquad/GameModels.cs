/*
 * Loads the marine model and each weapon and ammo model at startup, and registers each one in
 * BaseModel under a string key. Shared effects load first. Then the marine normal map and two team
 * textures load, then the skinned marine. After that comes each weapon: it is loaded with the
 * premultiplied blend state and the default depth state, has its normals remapped to the marine
 * normal map, and is registered. The two ammo models skip the remap.
 */
#region

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Primitive;
using XenoSquad.GameObjects.Models;

#endregion

namespace XenoSquad
{
    public static class GameModels
    {

        /// <summary>
        /// Gives result = source + destination × (1 − source alpha) for both colour and alpha,
        /// which is the premultiplied-alpha blend; with source alpha 0.25, 75% of the destination
        /// shows through. Every model in this class is loaded with it.
        /// </summary>
        private static BlendState BlendPreMult = new BlendState
                                                {
                                                    ColorSourceBlend = Blend.One,
                                                    ColorDestinationBlend = Blend.InverseSourceAlpha,
                                                    ColorBlendFunction = BlendFunction.Add,
                                                    AlphaSourceBlend = Blend.One,
                                                    AlphaDestinationBlend = Blend.InverseSourceAlpha,
                                                    AlphaBlendFunction = BlendFunction.Add
                                                };

        /// <summary>
        /// Shared by the marine and the remapped weapons; null until LoadContent assigns it.
        /// </summary>
        public static Texture2D MarineNormalMap = null;
        /// <summary>
        /// Holds exactly two textures, indexed 0 and 1; null before LoadContent runs. This class
        /// only loads them and does not apply them to a model.
        /// </summary>
        public static Texture2D[] MarineTeamTextures = null;

        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            // Shared effects are loaded ahead of every model below.
            BaseModel.LoadEffects(content);

            BaseModel XenoMarine;

            // Loaded before any model because the remap calls below all take it.
            MarineNormalMap = content.Load<Texture2D>("Objects\\Suit\\marine_nor");
            MarineTeamTextures = new Texture2D[2];
            MarineTeamTextures[0] = content.Load<Texture2D>("Objects\\Suit\\marine");
            MarineTeamTextures[1] = content.Load<Texture2D>("Objects\\Suit\\warbot-06b");

            // The marine is the PlayerModel_Marine subtype and goes through remapSkinnedModel,
            // unlike the weapons, which use remapModelNorms.
            XenoMarine = new PlayerModel_Marine();

            XenoMarine.LoadContent(graphicsDevice, content, 
                "Objects\\Suit\\marine_XNA2", BlendPreMult, DepthStencilState.Default);

            XenoMarine.remapSkinnedModel(MarineNormalMap);

            // Keys are plain strings matched as written, spaces included, as in "Machine Gun" and
            // "Rocket Launcher".
            BaseModel.AddModel("XENO_MARINE", XenoMarine);

            // weapons from here..

            var pistol = new BaseModel();

            pistol.LoadContent(graphicsDevice, content,
                "Objects\\MarineWeapons\\Pistol_01", BlendPreMult, DepthStencilState.Default);

            pistol.remapModelNorms(MarineNormalMap);
            // Runs after the remap and halves whatever ScaleNorm the model holds at that point; a
            // value of 1.0 would become 0.5. No other weapon is rescaled.
            pistol.ScaleNorm *= .5f;
            BaseModel.AddModel("Pistol", pistol);

            var rifle = new BaseModel();

            rifle.LoadContent(graphicsDevice, content,
                "Objects\\MarineWeapons\\Rifle", BlendPreMult, DepthStencilState.Default);

            rifle.remapModelNorms(MarineNormalMap);
            BaseModel.AddModel("Rifle", rifle);

            var mgun = new BaseModel();

            mgun.LoadContent(graphicsDevice, content,
                "Objects\\MarineWeapons\\MachineGun", BlendPreMult, DepthStencilState.Default);

            mgun.remapModelNorms(MarineNormalMap);
            BaseModel.AddModel("Machine Gun", mgun);

            var shotgun = new BaseModel();

            shotgun.LoadContent(graphicsDevice, content,
                "Objects\\MarineWeapons\\Shotgun", BlendPreMult, DepthStencilState.Default);

            shotgun.remapModelNorms(MarineNormalMap);
            BaseModel.AddModel("Shotgun", shotgun);

            var sniper = new BaseModel();

            sniper.LoadContent(graphicsDevice, content,
                "Objects\\MarineWeapons\\Sniper", BlendPreMult, DepthStencilState.Default);

            sniper.remapModelNorms(MarineNormalMap);
            BaseModel.AddModel("Sniper", sniper);

            var grenademl = new BaseModel();

            grenademl.LoadContent(graphicsDevice, content,
                "Objects\\MarineWeapons\\Grenade_Launcher", BlendPreMult, DepthStencilState.Default);

            grenademl.remapModelNorms(MarineNormalMap);
            BaseModel.AddModel("Grenade Launcher", grenademl);

            var fthrwr = new BaseModel();

            fthrwr.LoadContent(graphicsDevice, content,
                "Objects\\MarineWeapons\\Flamethrower", BlendPreMult, DepthStencilState.Default);

            fthrwr.remapModelNorms(MarineNormalMap);
            BaseModel.AddModel("Flamethrower", fthrwr);

            var rocketl = new BaseModel();

            rocketl.LoadContent(graphicsDevice, content,
                "Objects\\MarineWeapons\\Rocket_Launcher", BlendPreMult, DepthStencilState.Default);

            rocketl.remapModelNorms(MarineNormalMap);
            BaseModel.AddModel("Rocket Launcher", rocketl);

            // Neither ammo model has its normals remapped; each is loaded and registered as is.
            var rocketAmmo = new BaseModel();

            rocketAmmo.LoadContent(graphicsDevice, content,
                "Objects\\MarineWeapons\\Ammo\\Rocket_Launcher_Ammo", BlendPreMult, DepthStencilState.Default);

            BaseModel.AddModel("Rocket Ammo", rocketAmmo);

            var grenadeAmmo = new BaseModel();

            grenadeAmmo.LoadContent(graphicsDevice, content,
                "Objects\\MarineWeapons\\Ammo\\Grenade_Ammo", BlendPreMult, DepthStencilState.Default);

            BaseModel.AddModel("Grenade Ammo", grenadeAmmo);

            var energyWeapon = new BaseModel();

            energyWeapon.LoadContent(graphicsDevice, content,
                "Objects\\MarineWeapons\\Energy_Weapon", BlendPreMult, DepthStencilState.Default);

            energyWeapon.remapModelNorms(MarineNormalMap);
            BaseModel.AddModel("Energy Weapon", energyWeapon);
        }
    }
}
