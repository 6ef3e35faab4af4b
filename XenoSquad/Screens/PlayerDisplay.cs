/*
 * Renders a player model on a menu screen, turning it in place with its chosen equipment.
 * Initialize must run before Update or Render, because it sets the model, the ProfilePlayer that
 * drives its animation, and the camera. Update advances the animation and the rotation, and Render
 * draws the model with the current lighting properties. Rotation is kept in half-turns from 0 to 2
 * and is converted to radians only when drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.Primitive;
using XenoSquad.ClassSystem;
using XenoSquad.GameObjects.Models;

namespace XenoSquad.Screens
{
    /// <summary>
    /// Shows a slowly rotating player model with its equipment.
    /// </summary>
    public class PlayerDisplay
    {
        private ProfilePlayer _player;
        private readonly Camera _camera;
        private float _currentRotationSpeed;
        private float _rotation;

        public PlayerModel_Marine PlayerDisplayModel { get; private set; }
        public LoadOut PlayerLoadOut { get; private set; }
        public bool Visible { get; set; }
        public bool RotateDisplay { get; set; }
        public float RotationSpeed { get; set; }
        public Vector3d CameraPosition { get; set; }
        public Vector3 LightDir { get; set; }
        public float LightPower { get; set; }
        public Vector3 SpotPosition { get; set; }
        public Vector3 SpotDir { get; set; }
        public Vector4 SpotColor { get; set; }
        public float SpotRadius { get; set; }
        public Vector4 Ambient { get; set; }

        public PlayerDisplay()
        {
            Visible = true;
            RotateDisplay = true;
            RotationSpeed = 0.1f;
            // Runs after RotationSpeed is set, because it copies that speed as the starting rate.
            ResetRotation();
            CameraPosition = new Vector3d(-0.05000000074505806, 1, 4);
            LightDir = Vector3.Normalize(new Vector3(0.5f, 0.5f, 0.5f));
            LightPower = 1f;
            SpotPosition = new Vector3(0, 0, -100);
            SpotDir = Vector3.Forward;
            SpotColor = Vector4.One;
            SpotRadius = 1f;
            Ambient = Vector4.One;
            _camera = new Camera { currentCameraMode = (Camera.CameraMode)2 };
        }

        public void ResetRotation()
        {
            // 0.6 half-turns is the start of the slow-turn window used in Update.
            _rotation = 0.6f;
            _currentRotationSpeed = RotationSpeed;
        }

        public void Initialize(PlayerModel_Marine model)
        {
            PlayerDisplayModel = model;
            PlayerDisplayModel.SetAnimationModel(0);
            _player = new ProfilePlayer(model);
            _camera.Initialize(GameManager.AspectRatio, false);
            _camera.UpDownRotation = 0;
            _camera.RightLeftRotation = 0;
            _camera.Update(CameraPosition.asVector3(), Vector3.Down, Vector3.Right, Vector3.Forward, new GameTime());
        }

        public void Update(GameTime gameTime)
        {
            _player.Update(gameTime);
            PlayerDisplayModel.AnimationTransitionHelper.EvaluateState(_player, PlayerDisplayModel, gameTime);
            PlayerDisplayModel.UpdateDisplay(gameTime);

            if (RotateDisplay)
            {
                // Between 0.6 and 1.2 half-turns, which is 108 to 216 degrees, the model turns at
                // RotationSpeed. Everywhere else it turns four times faster.
                float targetSpeed = _rotation >= 0.6 && _rotation < 1.2 ? RotationSpeed : RotationSpeed * 4;
                // Moving halfway to the target on each update eases the change. Going from 0.1
                // toward 0.4 gives 0.25, then 0.325.
                _currentRotationSpeed = MathHelper.Lerp(_currentRotationSpeed, targetSpeed, 0.5f);
                _rotation += (float)(gameTime.ElapsedGameTime.TotalSeconds * _currentRotationSpeed);
                // Subtracting 2 half-turns wraps a full turn and keeps the overshoot.
                if (_rotation > 2)
                {
                    _rotation -= 2;
                }
            }
        }

        public void Render(GameTime gameTime)
        {
            if (!Visible)
            {
                return;
            }

            var translation = Vector3.Zero - _camera.position;
            ((Game)GameManager.Game).GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            BaseModel model = PlayerDisplayModel;
            var world = Matrix.CreateScale(model.ScaleNorm) *
                        Matrix.CreateRotationY((float)(_rotation * Math.PI)) *
                        Matrix.CreateTranslation(translation);
            // The first marine team texture is reassigned before every draw.
            model.m_texture = GameModels.MarineTeamTextures[0];
            model.Draw(_camera, world, LightDir, LightPower, SpotPosition, SpotDir, SpotColor, SpotRadius, Ambient, 0.5f);
        }

        public void SetEquipment(LoadOut loadOut)
        {
            // Shows the load-out's primary weapon.
            SetEquipment(loadOut, loadOut.PrimaryWeapon);
        }

        public void SetEquipment(LoadOut loadOut, int weapon)
        {
            // Before Initialize there is no model, so the equipment is ignored and PlayerLoadOut
            // is left unchanged.
            if (PlayerDisplayModel != null)
            {
                PlayerDisplayModel.SetEquipment(loadOut, weapon);
                PlayerLoadOut = loadOut;
            }
        }
    }
}
