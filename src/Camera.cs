/*
 * Keeps the default camera centered over the level and backed off along Z far enough to frame its
 * width, using degree angles and the viewport's current aspect ratio.
 */
using System;
using MTV3D65;
using ComponentFramework.Core;

namespace Stimergy {
    [AutoLoad]
    class Camera : Component {
        [ServiceDependency]
        IGameStateService GameState { get; set; }

        TVCamera camera;
        TVViewport viewport;

        public Camera(ICore core) : base(core) { }

        public override void Initialize() {
            this.camera = this.CameraFactory.GetCamera(0);
            this.camera.SetViewFrustum(45, 500, 0.01f);
            this.viewport = this.Core.Engine.GetViewport();
            this.Core.Engine.SetAngleSystem(CONST_TV_ANGLE.TV_ANGLE_DEGREE);
        }

        public override void Update(TimeSpan elapsedTime) {
            var aspect = (float)viewport.GetWidth() / viewport.GetHeight();
            // Example: a 64-wide level at 16:9 puts the camera about 44.3 units back (64 / 1.78 ×
            // 1.23).
            this.camera.SetPosition(GameState.LevelSize.X / 2, GameState.LevelSize.Y / 2, -GameState.LevelSize.X / aspect * 1.23f);
        }
    }
}
