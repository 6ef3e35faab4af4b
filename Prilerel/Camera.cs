/*
 * Holds the view and projection matrices for one viewpoint, plus three orientation axes (Down,
 * Right, Forward) that glide toward new targets over time. Initialize picks the near clip plane
 * from the current mode and calls Zoom, which builds the projection from the stored aspect ratio
 * and clip planes. Each frame, Update first eases the axes through UpdateAxis and then has
 * UpdateViewMatrix turn them into LookVector and the view matrix, using the yaw and pitch fields.
 * The view is built at the origin, so it carries rotation only, and the position passed in is just
 * stored.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Helpers;
using Prilerel.Primitive;
using Prilerel.GameObjects;

namespace Prilerel
{
    public class Camera
    {
        /// <summary>
        /// TargetCamera has the same value as firstPerson, so a switch on either name lands in the
        /// firstPerson case.
        /// </summary>
        public enum CameraMode { chase, interior, firstPerson, TargetCamera = firstPerson };
        /// <summary>
        /// Read by Initialize to choose nearClip. Changing it later leaves nearClip as it was until
        /// Initialize runs again, and only firstPerson makes UpdateViewMatrix rebuild the view.
        /// </summary>
        public CameraMode currentCameraMode = CameraMode.firstPerson;

        private const float ROT_TIME = 2f;

        /// <summary>
        /// Field of view for zoom level 1; Zoom halves it for each level above 1.
        /// </summary>
        private static readonly float FOV = MathHelper.ToRadians(70f);
        public Vector3 position; // the position

        /// <summary>
        /// Written by UpdateViewMatrix as the eased Forward turned by cameraRotation.
        /// </summary>
        public Vector3 LookVector;
        //set rotation to 0
        public float UpDownRotation = 0;
        /// <summary>
        /// Yaw and pitch in radians, since both go straight into Quaternion.CreateFromAxisAngle.
        /// </summary>
        public float RightLeftRotation = 0;
        private float nearClip;
        private float farClip;

        

        private float _aspectRatio;

        public bool IsArenaCamera { get; private set; }

       
        #region Cached Vectors

        /// <summary>
        /// Start point of the current axis transition. When a new target arrives it takes the
        /// previous desired axes, not the in-between axes.
        /// </summary>
        private Vector3 PrevDown = Vector3.Down;
        private Vector3 PrevRight = Vector3.Right;
        private Vector3 PrevForward = Vector3.Forward;

        private Vector3 DesiredDown = Vector3.Down;
        private Vector3 DesiredRight = Vector3.Right;
        private Vector3 DesiredForward = Vector3.Forward;

        /// <summary>
        /// Progress of the axis transition from 0 to 1; starting at 1 makes a new camera report
        /// that it is done rotating.
        /// </summary>
        private float _axisInterpolationFraction = 1.0f;
        #endregion

        public Matrix viewMatrix;

        public Matrix projectionMatrix;

        // fun quaternions
        public Quaternion cameraRotation = Quaternion.Identity;


        #region Down, Right, Forward Lerp
        public Vector3 Down { get; protected set; }
        public Vector3 Right { get; protected set; }
        public Vector3 Forward { get; protected set; }
        #endregion

        /// <summary>
        /// Exact comparison holds because UpdateAxis clamps with Math.Min, which yields exactly
        /// 1.0f at the end.
        /// </summary>
        public bool CameraDoneRotating { get { return (_axisInterpolationFraction == 1.0f); } }

        float _fov = MathHelper.PiOver4;
        public float ZoomedAspectPS = 1f;

        public Camera()
        {
            Initialize(1, false);
        }

        public Camera(float aspectRatio)
        {
            Initialize(aspectRatio, false);
        }
        public Camera(float aspectRatio, bool arenaCamera)
        {
            Initialize(aspectRatio, arenaCamera);
        }

        public void Initialize(float aspectRatio, bool arenaCamera)
        {
            IsArenaCamera = arenaCamera;
            Down = Vector3.Down;
            Right = Vector3.Right;
            Forward = Vector3.Forward;

            _aspectRatio = aspectRatio;
            farClip = 20000;
            switch (currentCameraMode)
            {
                case CameraMode.chase:
                    nearClip = 0.1f;
                    break;
                case CameraMode.interior:
                    nearClip = 10f;
                    break;
                case CameraMode.firstPerson:
                    nearClip = 0.01f;
                    break;
            }
            position = new Vector3(0, 0, 50);
            viewMatrix = Matrix.Identity;
            Zoom(1);
        }

        //POST :  Calculates and sets the projection matrix according given zoom level
        //        Zoom levels: 1-x
        public void Zoom(int zoomLevel)
        {
            // Each level halves the angle: level 1 gives 70 degrees, 2 gives 35, 3 gives 17.5.
            // Level 0 gives 140, and level -1 gives 280, outside the (0, pi) range
            // CreatePerspectiveFieldOfView accepts, so that call throws.
            _fov = (float)(FOV / Math.Pow(2, (zoomLevel - 1)));
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(_fov, _aspectRatio, nearClip, farClip);
            // Stores the level itself, not the resulting angle.
            ZoomedAspectPS = zoomLevel;
        }

        public void Update(Vector3 position, Vector3 desiredDown, Vector3 desiredRight, Vector3 desiredForward, GameTime gameTime)
        {
            UpdateAxis(desiredDown, desiredRight, desiredForward, gameTime);
            UpdateViewMatrix(position);
        }

        void UpdateAxis(Vector3 desiredDown, Vector3 desiredRight, Vector3 desiredForward, GameTime gameTime)
        {
            
            // The vectors are compared with exact float equality; a match marks the transition
            // complete.
            if (Down.Equals(desiredDown) && Right.Equals(desiredRight) && Forward.Equals(desiredForward))
                _axisInterpolationFraction = 1;
            else
            {

                // Only a change of target restarts the transition, so repeated calls with the same
                // target keep advancing it.
                if (!DesiredDown.Equals(desiredDown) || !DesiredRight.Equals(desiredRight) || !DesiredForward.Equals(desiredForward))
                {
                    _axisInterpolationFraction = 0;

                    PrevDown = DesiredDown;
                    PrevForward = DesiredForward;
                    PrevRight = DesiredRight;


                    DesiredDown = desiredDown;
                    DesiredForward = desiredForward;
                    DesiredRight = desiredRight;
                }
               
                // At 0.5 per second a full transition takes two seconds, however many frames it
                // spans.
                _axisInterpolationFraction = Math.Min(1.0f, _axisInterpolationFraction + (float)gameTime.ElapsedGameTime.TotalSeconds * 0.5f);

                // At fraction 0.5, one second in, t is 1 - 0.25 = 0.75, so most of the turn
                // happens early.
                var t = 1.0f - (1.0f - _axisInterpolationFraction) * (1.0f - _axisInterpolationFraction); // quadratic ease out


                // A straight lerp between two unit vectors is shorter than 1 part-way, so each
                // result is renormalized.
                Down = Vector3.Normalize(Vector3.Lerp(PrevDown, DesiredDown, t));
                Right = Vector3.Normalize(Vector3.Lerp(PrevRight, DesiredRight, t));
                Forward = Vector3.Normalize(Vector3.Lerp(PrevForward, DesiredForward, t));
            }
        }

        /// <summary>
        /// Sets the axes directly without touching the Prev/Desired state or the fraction. A later
        /// Update with the same stored target recomputes the axes from that state, so they snap
        /// back to the target if the last transition had finished.
        /// </summary>
        public void SetAxis(Vector3 down, Vector3 right, Vector3 forward)
        {
            Down = down;
            Right = right;
            Forward = forward;
        }

        public void UpdateViewMatrix(Vector3 position)
        {
            this.position = position;

            switch (currentCameraMode)
            {
                case CameraMode.firstPerson:
                     // Yaw turns about the up axis (-Down) by RightLeftRotation, and pitch turns
                     // about Right by UpDownRotation. The result is applied to the eased Forward.
                     cameraRotation = Quaternion.CreateFromAxisAngle(-Down, RightLeftRotation) * Quaternion.CreateFromAxisAngle(Right, UpDownRotation);
                    LookVector = Vector3.Transform(Forward, cameraRotation);

                    var cameraTarget = Vector3.Zero + LookVector;
                    // The eye sits at the origin with -Down as up, so the matrix holds orientation
                    // only and the stored position never enters it.
                    viewMatrix = Matrix.CreateLookAt(Vector3.Zero, cameraTarget, Vector3.Negate(Down));
                    break;
            }
        }

    }
}
