/*
 * Draws a circular HUD minimap that turns with the player. Update snaps an orthographic top-down
 * camera to the player and copies the world render chunks near it into a private render list.
 * DrawToRenderTargets draws those chunks, followed by control points, players, dropped items and
 * the map-bounds square, into an offscreen 224 by 224 target, and then clears the list. Draw
 * pastes that target onto the screen as a textured disk. InitializeResources must run before
 * Update, and Update must run before both draw calls, because the cameras, the target and the
 * tracked player are only set there.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.GameObjects;
using Prilerel.Items;
using Prilerel.MiniMapBase;
using Prilerel.Primitive;
using Prilerel.RenderProcessors;
using Prilerel.Screens;
using Prilerel.Screens.Hud;
using static Prilerel.PrilerelResources;
using static Prilerel.World.EffectVoxMap;
using XenoSquad.GameObjects;
using XenoSquad.GameWorld;
using System;


namespace XenoSquad.Screens.Hud
{
    internal class MiniMapHud : DefaultHudItem
    {
        #region private Members

        /// <summary>
        /// The size of the offscreen texture in pixels. These values also set the camera's view
        /// size and the label offsets.
        /// </summary>
        private const int _targetWidth = 224;
        private const int _targetHeight = 224;

        public readonly Vector4 PlayerTeamColor = Color.Green.ToVector4();
        public readonly Vector4 PlayerEnemyTeamColor = Color.Red.ToVector4();
        public readonly Vector4 PlayerNeutralColor = new Vector4(1, 1, 0, 0.5f);
        public readonly Vector4 DroppedItemColor = Color.Orange.ToVector4();
        public readonly Vector4 MapBoundsColor = Color.Red.ToVector4();
        /// <summary>
        /// Declared with zero alpha and not referenced in this class.
        /// </summary>
        public readonly Vector4 MiniMapRingColor = new Vector4(0, 0.75f, 0.5f, 0);
        private CameraOrthoGraphic _camera;
        private CameraOrthoGraphic _cameraScreen;
        /// <summary>
        /// Holds only the chunks that pass the range test in Update. DrawToRenderTargets empties it
        /// after drawing.
        /// </summary>
        private RenderList miniMapRenderList = new RenderList();
        private RenderTarget2D _miniMapTarget;
        protected Prilerel.RenderProcessors.Frustrum _drawFrustrum = new Frustrum();
        /// <summary>
        /// Draw reads this player's camera yaw, so it stays null until the first Update.
        /// </summary>
        private WorldAvatar miniMapPlayer;
        /// <summary>
        /// A fraction in the range 0 to 1 that rises over each whole second of game time. It drives
        /// the pulsing scale and colour of control points.
        /// </summary>
        private float _pulseFraction;
        #endregion

        #region Public Methods

        public MiniMapHud()
        {
            ZoomScale = 0.5f;
            DisplayFlag = 1;
        }
        /// <summary>
        /// World units per minimap pixel. 0.5 shows a 112 by 112 unit area on the 224 pixel target,
        /// and smaller values zoom in.
        /// </summary>
        public float ZoomScale
        {
            get;
            set;
        }


        public override void LoadContent(ContentManager contentManager, SpriteFont font)
        {
        }


        /// <summary>
        /// The Depth24 buffer lets the chunk pass depth-test itself. Both cameras are created here
        /// but positioned each frame.
        /// </summary>
        public override void InitializeResources()
        {
            //create a target to render to. 
            _miniMapTarget = new RenderTarget2D(GameManager.Game.GraphicsDevice, _targetWidth, _targetHeight, false, SurfaceFormat.Color, DepthFormat.Depth24);

            _camera = new CameraOrthoGraphic();
            _cameraScreen = new CameraOrthoGraphic();
        }


        public override void Update(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, GameTime gameTime)
        {
            miniMapPlayer = screen.Player;
            // Subtracting the whole seconds leaves the fractional part, so at 12.3 seconds the
            // pulse is about 0.3.
            _pulseFraction = (float)(gameTime.TotalGameTime.TotalSeconds - (int)gameTime.TotalGameTime.TotalSeconds);
            _camera.position.Y = 256;
            // Dividing by ZoomScale, truncating and multiplying back snaps the camera to a
            // ZoomScale grid. At 0.5, an X of 100.3 becomes int(200.6) * 0.5 = 100.
            _camera.position.X = ((int)((float)screen.Player.Position.X / ZoomScale) * ZoomScale);
            _camera.position.Z = ((int)((float)screen.Player.Position.Z / ZoomScale) * ZoomScale);
            // The view spans the target size times ZoomScale in world units, for example (int)(224
            // * 0.5) = 112 units on each side.
            _camera.InitializeOrthographic(_camera.position, Vector3.Forward, Vector3.Down, Vector3.Right, (int)(_targetWidth * ZoomScale), (int)(_targetHeight * ZoomScale));

            // The chunk range is 0.6 of the target width in world units, squared so it can be
            // compared with squared distances. At 0.5 this is 67.2, squared to about 4516.
            float distance = ZoomScale * (_targetWidth * 0.6f);
            distance *= distance;
            var loadedList = screen.World._renderList;
            // Empties any leftover entries so that chunks are not listed twice when Update runs
            // without a draw in between.
            if (miniMapRenderList._position != 0)
            {
                miniMapRenderList.Clear();
            }
            for (int i = 0; i < loadedList._position; i++)
            {
                var renderPos = loadedList._renderList[i].Position;
                float x, y, z;
                x = renderPos.X - _camera.position.X;
                y = renderPos.Z - _camera.position.Z;
                // The test point sits 8 units along X and Z from each chunk's stored position, not
                // at the position itself.
                x += 8;
                y += 8;
                z = x * x + y * y;
                if (z <= distance)
                {
                    miniMapRenderList.Add(loadedList._renderList[i]);
                }
            }
            // The list is sorted once here, after filtering and before drawing.
            miniMapRenderList.MiniMapSort();
        }


        public override void DrawToRenderTargets(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, SpriteBatch spriteBatch, GameTime gameTime)
        {
            //prepare to draw
            GameManager.Game.GraphicsDevice.SetRenderTarget(_miniMapTarget);
            // Clears to transparent so that the area outside the drawn terrain lets the back plate
            // show through when the target is pasted in Draw.
            GameManager.Game.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Transparent, 1.0f, 0);
            spriteBatch.Begin();

            // Terrain chunks are drawn first, with depth testing still on. The player's height is
            // passed along with them.
            EffectsHelper.RenderVChunks_MiniMap(_camera, miniMapRenderList, 1.0f, 0.75f, screen.Player.Position.Y);

            // Depth testing is turned off so that the dots, rings and lines that follow are always
            // drawn over the terrain.
            GameManager.Game.GraphicsDevice.DepthStencilState = DepthStencilState.None;

            var mapPoints = MapPointListSnapShot._mapPointSnapshot_MainThread;
            MiniMapResource._minimapEffect.CurrentTechnique = MiniMapResource._minimapEffect.Techniques["Technique_MapDot"];



            MiniMapResource._minimapEffect.Texture = MiniMapResource._mapRangeRing;
            // draw players on minimap
            Matrix  world = Matrix.CreateRotationX( -MathHelper.ToRadians(90)) * Matrix.CreateScale(2 / Math.Min(0.5f, ZoomScale));
            // The dot scale is 2 / min(0.5, ZoomScale). This gives 4 at zoom 0.5 or above, and 8
            // at zoom 0.25, so markers stay readable when zoomed in.
            Matrix localWorld = Matrix.Identity;
            Matrix viewProjection = _camera.viewMatrix * _camera.projectionMatrix;
            MiniMapResource._minimapEffect.DotColor = PlayerTeamColor;
            for (int i = 0; i < mapPoints.Length; i++)
            {
                MapPoint point = mapPoints.UnsafeAccess(i);
                // In this first pass the range-ring texture is drawn only around team-mates of
                // type PLAYER.
                if (point.TeamID == screen.Player.TeamId && point.Type == MapPoint.MapPointType.PLAYER)// show only self team and reasonable distance away
                {
                    // 16384 is 128 squared, so a marker is drawn only within 128 / ZoomScale units
                    // of the player, which is 256 units at 0.5.
                    if (Vector3.DistanceSquared(point.Position, screen.Player.Position) < 16384f / (ZoomScale * ZoomScale))
                    {
                        localWorld = world * Matrix.CreateTranslation(point.Position);
                        MiniMapResource._minimapEffect.WorldViewProjection = localWorld * viewProjection;
                        foreach (EffectPass pass in MiniMapResource._minimapEffect.CurrentTechnique.Passes)
                        {
                            pass.Apply();
                            RenderRect.Draw(GameManager.Game.GraphicsDevice);
                        }
                    }
                }
            }

            // draw control points on minimap
            world = Matrix.CreateRotationX( -MathHelper.ToRadians(90)) * Matrix.CreateScale((2 + (2 * _pulseFraction)) / Math.Min(0.5f, ZoomScale));
            for (int i = 0; i < mapPoints.Length; i++)
            {
                MapPoint point = mapPoints.UnsafeAccess(i);
                if (point.Type == MapPoint.MapPointType.CONTROLPOINT)
                {
                    if (Vector3.DistanceSquared(point.Position, screen.Player.Position) < 16384f / (ZoomScale * ZoomScale))
                    {
                        Prilerel.MiniMapBase.ControlPoint cPoint = point as Prilerel.MiniMapBase.ControlPoint;
                        // The control point's scale grows from 4 to 8 times Radius / 10 over each
                        // second at zoom 0.5. Its colour lerps between two team-dependent colours
                        // using the same pulse fraction.
                        localWorld = world * Matrix.CreateScale(point.Radius / 10) * Matrix.CreateTranslation(point.Position);
                        Vector4 color1, color2;
                        cPoint.CalculateControlPointColor(screen.Player.TeamId, out color1, out color2);
                        MiniMapResource._minimapEffect.DotColor = Vector4.Lerp(color1, color2, _pulseFraction);
                        MiniMapResource._minimapEffect.WorldViewProjection = localWorld * viewProjection;
                        // Unlike the first loop, only the first pass of the technique is applied
                        // here.
                        MiniMapResource._minimapEffect.CurrentTechnique.Passes[0].Apply();
                        RenderRect.Draw(GameManager.Game.GraphicsDevice);
                        // The label fades with height difference: 5 units gives 0.75, which is
                        // then doubled and capped at 1, and 15 units gives 0.25, doubled to 0.5.
                        // At 20 units or more the label is hidden.
                        float opacity = 1 - Math.Abs(cPoint.Position.Y - screen.Player.Position.Y) / 20;
                        if (opacity > 0)
                        {
                            opacity = Math.Min(1, opacity * 2);
                            // The world offset divided by ZoomScale plus 112 gives the pixel
                            // position on the target. Subtracting three pixels per character
                            // roughly centres the name.
                            Vector2 drawPos = new Vector2((cPoint.Position.X - screen.Player.Position.X) / ZoomScale + _targetWidth / 2 - cPoint.Name.Length * 3, (cPoint.Position.Z - screen.Player.Position.Z) / ZoomScale + _targetWidth / 2);
                            spriteBatch.DrawShadowString(GameFonts.TinyFont, cPoint.Name, drawPos, 1, Color.White, opacity);
                        }
                    }
                }
            }

            // draw players on minimap
            MiniMapResource._minimapEffect.Texture = MiniMapResource._mapDot;
            MiniMapResource._minimapEffect.DotColor = PlayerTeamColor;
            // Player dots use a fixed factor of 1.5 instead of the pulsing one. Dropped items
            // below reuse this same scale.
            world = Matrix.CreateRotationX( -MathHelper.ToRadians(90)) * Matrix.CreateScale(1.5f / Math.Min(0.5f, ZoomScale));

            var players = WorldAvatarListSingleton.Instance.GetSnapShot();
            for (int i = 0; i < players.Length; i++)
            {
                var player = players.UnsafeAccess(i);
                // Scanned means within ShowAllRadar rank units of the player, since both sides of
                // the comparison are squared. A rank of 3 reveals enemies within 3 units.
                bool playerScanned = Vector3.DistanceSquared(screen.Player.Position, player.Position) <=
                                     screen.Player.GetSkillRank((int)XenoSquad.ClassSystem.SkillSystem.XSStaticSkillTable.ShowAllRadar)*screen.Player.GetSkillRank((int)XenoSquad.ClassSystem.SkillSystem.XSStaticSkillTable.ShowAllRadar);
                // The branches below are checked in order, so a team-mate always gets the team
                // colour even when it is also dead or scanned. Every player that passes this test
                // matches one of the branches.
                if (player.TeamId == screen.Player.TeamId ||
                    player.MiniMapActiveDT > 0 || (player.Dead && player.DeadDT < 3)|| playerScanned)
                {//draw own team players in team color; draw enemies that died within 3 seconds, were recently active or are scanned in enemy color
                    if (player.TeamId == screen.Player.TeamId)
                    {
                        MiniMapResource._minimapEffect.DotColor = PlayerTeamColor;
                    }
                    else if (player.Dead && player.DeadDT < 3)
                    {
                        var targetColor = PlayerEnemyTeamColor;
                        // The alpha is derived from MiniMapActiveDT here, not from DeadDT.
                        targetColor.W = Math.Min(1, 3-player.MiniMapActiveDT);
                        MiniMapResource._minimapEffect.DotColor = targetColor;
                    }
                    else if (player.MiniMapActiveDT > 0 || playerScanned)
                    {
                        var targetColor = PlayerEnemyTeamColor;
                        // A scanned enemy is drawn fully opaque. Otherwise, the alpha follows
                        // MiniMapActiveDT, capped at 1.
                        targetColor.W = Math.Min(1, (playerScanned)?1: player.MiniMapActiveDT);
                        MiniMapResource._minimapEffect.DotColor = targetColor;
                    }
                    // Visibility and colour are decided first, and the range test is applied last.
                    if (Vector3.DistanceSquared(player.Position, screen.Player.Position) < 16384f / (ZoomScale * ZoomScale))
                    {
                        localWorld = world * Matrix.CreateTranslation(player.Position);
                        MiniMapResource._minimapEffect.WorldViewProjection = localWorld * viewProjection;
                        MiniMapResource._minimapEffect.CurrentTechnique.Passes[0].Apply();
                        RenderRect.Draw(GameManager.Game.GraphicsDevice);
                    }
                }
            }

            // draw dropped items
            MiniMapResource._minimapEffect.DotColor = DroppedItemColor;
            // Dropped items have no range test, so off-view items are only cut off by the camera's
            // projection.
            foreach (BaseItem droppedItem in screen.World.DroppedItems)
            {
                localWorld = world * Matrix.CreateTranslation(droppedItem.fPosition);
                MiniMapResource._minimapEffect.WorldViewProjection = localWorld * viewProjection;
                foreach (EffectPass pass in MiniMapResource._minimapEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    RenderRect.Draw(GameManager.Game.GraphicsDevice);
                }
            }

            // draw map bounds
            MiniMapResource._minimapEffect.Texture = ClipResource.LinePixel;
            // The bounds lines reuse the dot effect with a one-pixel line texture.
            MiniMapResource._minimapEffect.DotColor = MapBoundsColor;
            // Edge inset from 0 in world units; the map spans 0 to 512 with its centre at 256. The
            // insets match VDataManager's xzMin (113, 161, 209), so a larger map gets a larger square.
            float edgeZ = 0;
            // The three cases give insets of 112, 160 and 208. Any other size leaves the inset at
            // 0, which puts the lines on the 0 and 512 edges.
            switch (screen.World.Setup.Size)
            {
                case Prilerel.Maps.MapSetup.MapSize.LARGE:
                    edgeZ = 256 * 0.4375f;
                    break;
                case Prilerel.Maps.MapSetup.MapSize.MEDIUM:
                    edgeZ = 256 * 0.625f;
                    break;
                case Prilerel.Maps.MapSetup.MapSize.SMALL:
                    edgeZ = 256 * 0.8125f;
                    break;
            }
            // The north line sits at Z equal to the inset and is centred on X = 256.
            Vector3 mapEdgePosition = new Vector3(256, 256, edgeZ);
            //draw north
            localWorld = Matrix.CreateScale((512 - edgeZ * 2) / 2, 1, 1) * Matrix.CreateRotationX( -MathHelper.ToRadians(90)) * Matrix.CreateTranslation(mapEdgePosition);
            // Each side takes its scale from the inset. For LARGE the north and south lines get an
            // X scale of (512 - 224) / 2 = 144 and the west and east lines a Y scale of 288.
            MiniMapResource._minimapEffect.WorldViewProjection = localWorld * viewProjection;
            MiniMapResource._minimapEffect.CurrentTechnique.Passes[0].Apply();
            RenderRect.Draw(GameManager.Game.GraphicsDevice);
            //draw south
            mapEdgePosition.Z = 512 - edgeZ;
            // The south line mirrors the north one at Z = 512 minus the inset.
            localWorld = Matrix.CreateScale((512 - edgeZ * 2) / 2, 1, 1) * Matrix.CreateRotationX( -MathHelper.ToRadians(90)) * Matrix.CreateTranslation(mapEdgePosition);
            MiniMapResource._minimapEffect.WorldViewProjection = localWorld * viewProjection;
            MiniMapResource._minimapEffect.CurrentTechnique.Passes[0].Apply();
            RenderRect.Draw(GameManager.Game.GraphicsDevice);
            //draw west
            mapEdgePosition = new Vector3(edgeZ, 256, 512 - edgeZ);
            // The west line is placed at X equal to the inset, and the east line below at 512
            // minus the inset.
            localWorld = Matrix.CreateScale(0.5f, 512 - edgeZ * 2, 1) * Matrix.CreateRotationX( -MathHelper.ToRadians(90)) * Matrix.CreateTranslation(mapEdgePosition);
            MiniMapResource._minimapEffect.WorldViewProjection = localWorld * viewProjection;
            MiniMapResource._minimapEffect.CurrentTechnique.Passes[0].Apply();
            RenderRect.Draw(GameManager.Game.GraphicsDevice);
            //draw east
            mapEdgePosition.X = 512f - edgeZ;
            localWorld = Matrix.CreateScale(0.5f, 512 - edgeZ * 2, 1) * Matrix.CreateRotationX( -MathHelper.ToRadians(90)) * Matrix.CreateTranslation(mapEdgePosition);
            MiniMapResource._minimapEffect.WorldViewProjection = localWorld * viewProjection;
            MiniMapResource._minimapEffect.CurrentTechnique.Passes[0].Apply();
            RenderRect.Draw(GameManager.Game.GraphicsDevice);

            // draw the minimap
            spriteBatch.End();
            //draw the RT
            GameManager.Game.GraphicsDevice.SetRenderTarget(null);//no more minimap RT
            // Restores the default depth state that was turned off before the markers. The render
            // target was already switched back to the back buffer above.
            GameManager.Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            // Clearing here means the next frame's Update starts with an empty list.
            miniMapRenderList.Clear();
        }
        #endregion

        /// <summary>
        /// Pastes the offscreen target onto a 1280 by 720 orthographic screen space as a textured
        /// disk over the back plate.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            /*world local to screen space */
            
            spriteBatch.Draw(MiniMapResource._minimapBackPlate, new Vector2(30, 460), Color.White);
            // The blend state is saved and set to non-premultiplied for the transparent target,
            // then restored at the end so later HUD items draw as before.
            var tempBlend = GameManager.Game.GraphicsDevice.BlendState;
            GameManager.Game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

            // The offset is from the screen centre, placing the disk in the lower-left area near
            // the back plate.
            var miniMapPos = new Vector3(-478, -222, -250);

            // Rotating by the negative camera yaw turns the map with the player's view. Scaling by
            // 112 sizes the disk to the target's half width.
            var world = Matrix.CreateRotationZ(-miniMapPlayer.Camera.RightLeftRotation) * Matrix.CreateScale(_targetWidth / 2) * Matrix.CreateTranslation(miniMapPos);
            _cameraScreen.InitializeOrthographic(Vector3.Zero, Vector3.Up, Vector3.Forward, Vector3.Right, 1280, 720);
            var viewProjection = _cameraScreen.viewMatrix * _cameraScreen.projectionMatrix;
            MiniMapResource._minimapEffect.CurrentTechnique = MiniMapResource._minimapEffect.Techniques["TechniqueTextured_Disk"];
            MiniMapResource._minimapEffect.WorldViewProjection = world * viewProjection;
            MiniMapResource._minimapEffect.Texture = _miniMapTarget;
            foreach (EffectPass pass in MiniMapResource._minimapEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                RenderRect.Draw(GameManager.Game.GraphicsDevice);
            }
            GameManager.Game.GraphicsDevice.BlendState = tempBlend;
        }

        public override void Dispose()
        {
            if (_miniMapTarget != null)
            {
                _miniMapTarget.Dispose();
            }
            // Nulling the field after disposing makes a second Dispose call a no-op.
            _miniMapTarget = null;
        }
    }
}
