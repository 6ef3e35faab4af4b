/*
 * Shows a marine model slowly spinning, then draws each of its equipment meshes on its own in a
 * grid behind it. LoadContent builds the model and a target camera and hides every listed
 * equipment mesh on the main model except the body and the first helmet. Update keeps the
 * animation running by restarting a clip segment whenever it stops, advances the spin angle and
 * updates the camera. Draw renders the full model, resets the mesh part transforms, then draws
 * every name in _names as a separate part at its grid slot. The Cancel button sets the model to
 * null, so Update and Draw then skip it and only the base dialog remains.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Prilerel;
using Prilerel.Primitive;
using Prilerel.Primitive.Animated;
using Prilerel.Screens.Menu;
using XenoSquad.GameObjects;
using XenoSquad.GameObjects.Models;

namespace XenoSquad.Screens.Profile_LoadOut
{
    class EditProfileScreen : ButtonDialog
    {
        private AnimatedModel _playerModel;
        private Camera _camera;

        /// <summary>
        /// 29 mesh names; the index of each name sets its grid slot in Draw, so reordering moves
        /// parts on screen.
        /// </summary>
        private static string[] _names = 
        {
            "Armor_01_R", 
            "Armor_02_R", 
            "Armor_03_R", 
            "Armor_01_L", 
            "Armor_02_L", 
            "Armor_03_L", 
            "Axe", 
            "Battle_claw",
            "Chain_sword",
            "Energy_weapon",
            "Flamethrower",
            "Grenade_launcher",
            "Hammer",
            "Helmet_01",
            "Helmet_02",
            "Helmet_03",
            "Jump_pack",
            "Machine_gun",
            "Pistol_01",
            "Pistol_02",
            "Power_fist",
            "Rifle",
            "Rocket_launcher",
            "Shield_1_2",
            "Shield_3_4",
            "Shotgun",
            "Sniper",
            "Spear",
            "Sword_01"
        };

        /// <summary>
        /// Spin measured in full turns: Draw multiplies it by 2π, and Update adds 0.1 per second,
        /// so one turn takes 10 seconds.
        /// </summary>
        private float _slowRot;

        /// <summary>
        /// The camera sits 8 units along Z, and Draw offsets every world matrix by the negated
        /// camera position.
        /// </summary>
        private Vector3d _cameraPosition = new Vector3d(0, 0, 8);
        /// <summary>
        /// A fixed, normalized diagonal light shared by every draw call.
        /// </summary>
        private Vector3 _lightDir = Vector3.Normalize(new Vector3(0.5f, 0.5f, 0.5f));
        private float _lightPower = 1f;

        /// <summary>
        /// Spot light values passed unchanged to each draw call.
        /// </summary>
        private Vector3 _spotPosition = new Vector3(0, 0, -100);
        private Vector3 _spotDir = Vector3.Forward;
        private Vector4 _spotColor = Vector4.One;
        private float _spotRadius = 1f;
        private Vector4 _ambient = Vector4.One;

        public EditProfileScreen()
            : base("Edit ExoDrone Configuration")
        {
        }

        protected override void AddLayoutButtons(ContentManager content)
        {
            base.AddDisplayButton(XboxButtonType.A, "exit");
        }

        protected override void LoadContent(ContentManager content)
        {
            _playerModel =
                new PlayerModel_Marine((AnimatedModel)BaseModel.GetModel("XENO_MARINE"));

            // Starts with the model's first animation clip.
            _playerModel.setAnimationModel(_playerModel, _playerModel.Clips[0]);

            _camera = new Camera();
            _camera.currentCameraMode = Camera.CameraMode.TargetCamera;
            // Uses a fixed 16:9 aspect ratio whatever the viewport size.
            _camera.Initialize(16 / 9.0f, false);

            _camera.UpDownRotation = 0;
            _camera.RightLeftRotation = 0;

            // Only the body and Helmet_01 are set visible; every other listed equipment mesh is
            // hidden on the main model.
            _playerModel.SetMeshVisibility("Body", true);
            _playerModel.SetMeshVisibility("Jump_pack", false);
            _playerModel.SetMeshVisibility("Helmet_01", true);
            _playerModel.SetMeshVisibility("Helmet_02", false);
            _playerModel.SetMeshVisibility("Helmet_03", false);
            _playerModel.SetMeshVisibility("Armor_01_R", false);
            _playerModel.SetMeshVisibility("Armor_02_R", false);
            _playerModel.SetMeshVisibility("Armor_03_R", false);
            _playerModel.SetMeshVisibility("Armor_01_L", false);
            _playerModel.SetMeshVisibility("Armor_02_L", false);
            _playerModel.SetMeshVisibility("Armor_03_L", false);
            _playerModel.SetMeshVisibility("Power_fist", false);
            _playerModel.SetMeshVisibility("Battle_claw", false);
            _playerModel.SetMeshVisibility("Chain_sword", false);
            _playerModel.SetMeshVisibility("Pistol_01", false);
            _playerModel.SetMeshVisibility("Pistol_02", false);
            _playerModel.SetMeshVisibility("Spear", false);
            _playerModel.SetMeshVisibility("Rifle", false);
            _playerModel.SetMeshVisibility("Machine_gun", false);
            _playerModel.SetMeshVisibility("Shotgun", false);
            _playerModel.SetMeshVisibility("Sniper", false);
            _playerModel.SetMeshVisibility("Grenade_launcher", false);
            _playerModel.SetMeshVisibility("Flamethrower", false);
            _playerModel.SetMeshVisibility("Rocket_launcher", false);
            _playerModel.SetMeshVisibility("Energy_weapon", false);
            _playerModel.SetMeshVisibility("Shield_3_4", false);
            _playerModel.SetMeshVisibility("Hammer", false);
            _playerModel.SetMeshVisibility("Shield_1_2", false);
            _playerModel.SetMeshVisibility("Axe", false);
            _playerModel.SetMeshVisibility("Sword_01", false);
        }

        public override void HandleClick(Button button)
        {
            switch (button.Text)
            {
                case "Cancel":
                    // Only the model is dropped; the camera keeps updating.
                    _playerModel = null;
                    break;
            }
        }

        protected override void Update(GameTime gameTime)
        {
            var elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (_playerModel != null)
            {
                // Advances a running clip by elapsed seconds; when it has stopped, segment 0 to
                // 4900 is started again, so the animation loops.
                if (_playerModel.Player.isPlaying)
                    _playerModel.Player.Update(elapsedTime);
                else
                    _playerModel.PlayClipSegment((int)0, (int)4900, true, false);

                _slowRot += elapsedTime * 0.1f;
            }

            if (_camera != null)
            {
                _camera.Update(_cameraPosition.asVector3(),
                    Vector3.Down,
                    Vector3.Right,
                    Vector3.Forward,
                    gameTime);
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (_playerModel != null)
            {
                var scale = _playerModel.ScaleNorm;

                // Scales to the model's normalized size, spins about Y, then moves it into the
                // camera-relative frame used by the camera.
                var world = Matrix.CreateScale(scale) * Matrix.CreateRotationY(_slowRot * MathHelper.TwoPi) *
                            Matrix.CreateTranslation(Vector3.Zero - _camera.position);

                _playerModel.Draw(_camera, world, _lightDir, _lightPower, _spotPosition, _spotDir, _spotColor,
                    _spotRadius, _ambient, 0.5f);

                // Reset between the full model and the single parts so pose changes from the full
                // draw do not carry over to the grid.
                _playerModel.ResetMeshPartTransforms();

                for (var i = 0; i < _names.Length; i++)
                {
                    // Five columns per row: integer division gives the row and the remainder the
                    // column. For example i = 7 is row 1, column 2, giving y = 8 - 4 = 4 and x =
                    // -16 + 16 = 0. The 29 names fill six rows, x runs from -16 to 16 and the last
                    // row holds four parts.
                    var y = 8f - (i / 5 * 4f);
                    var x = -16f + i % 5 * 8f;

                    // Same scale and spin as the full model, but pushed 16 units back to the
                    // part's grid slot.
                    world = Matrix.CreateScale(scale) * Matrix.CreateRotationY(_slowRot * MathHelper.TwoPi) *
                            Matrix.CreateTranslation(Vector3.Zero - _camera.position + new Vector3(x, y, -16));

                    _playerModel.DrawMeshPart(_names[i], _camera, world, _lightDir, _lightPower, _spotPosition, _spotDir,
                        _spotColor, _spotRadius, _ambient);
                }
            }
            
            // Base dialog drawn last so the menu buttons appear over the 3D models.
            base.Draw(gameTime);
        }
    }
}
