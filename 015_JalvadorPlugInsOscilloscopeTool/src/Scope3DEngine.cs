/*
 * Render engine for the 3D scope view with a single directional light whose direction follows the
 * camera. The settings' horizontal and vertical angles turn the light away from that direction.
 * The constructor sets up the camera from the FrontViewPlane setting and subscribes to setting
 * changes, so a later change of the plane resets the orientation. Initialize turns on light 0,
 * InitializePerFrame recomputes the light's colors and direction every frame, and Shutdown removes
 * the subscription.
 */
using SharpDX;
using System;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    public class Scope3DEngine : EngineBase
    {
        Light _light0;
        /// <summary>
        /// Light direction in view space, pointing along negative Z; it is transformed into world
        /// space each frame.
        /// </summary>
        static Vector3 vecLight = new Vector3(0, 0, -1);
        Scope3DView _view;

        private void InitLight0()
        {
            _light0.Position = Vector3.Zero;
            _light0.Type = LightType.Directional;
            _light0.Range = 0;
            Device.EnableLight(0, true);
        }

        private void UpdateLight0()
        {
            Scope3DViewSettings settings = _view.Settings;
            _light0.Diffuse = Scope3DHelpers.DrawingColorToColor3(settings.lightDiffuseColor);
            _light0.Specular = Scope3DHelpers.DrawingColorToColor3(settings.lightSpecularColor);
            _light0.Ambient = Scope3DHelpers.DrawingColorToColor3(settings.lightAmbientColor);

            // Set direction, it should follow camera  
            Matrix mtxTransform = Camera.Viewport;
            // Inverting the viewport matrix maps the view-space direction back into world space.
            mtxTransform.Invert();
            if (settings.lightHorizontalAngle != 0)
                mtxTransform = Matrix.RotationY(MathUtil.DegreesToRadians(settings.lightHorizontalAngle)) * mtxTransform;
            if (settings.lightVerticalAngle != 0)
                mtxTransform = Matrix.RotationX(MathUtil.DegreesToRadians(-settings.lightVerticalAngle)) * mtxTransform;
            Vector3.TransformNormal(ref vecLight, ref mtxTransform, out _light0.Direction);

            Device.SetLight(0, ref _light0);
        }

        public Scope3DEngine(Scope3DView view)
        {
            // A null view would fail later at _view.Settings in every frame, so it is rejected
            // here.
            if (view is null)
                throw new ArgumentNullException(nameof(view));

            _view = view;

            // Settings.Default is static, so Shutdown must remove this handler or the settings
            // object keeps the engine reachable.
            Settings.Default.PropertyChanged += OnSetting_PropertyChanged;

            Camera.FrontViewPlane = Settings.Default.FrontViewPlane;
            SetDefaultCameraOrientation();
            Camera.ZoomAll();
            Camera.Update();
        }

        void OnSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Settings.Default.FrontViewPlane))
            {
                Camera.FrontViewPlane = Settings.Default.FrontViewPlane;
                SetDefaultCameraOrientation();
            }
        }

        /// <summary>
        /// The front matrix for the chosen plane, turned -30 degrees about Y and then 10 degrees
        /// about X.
        /// </summary>
        public void SetDefaultCameraOrientation()
        {
            // Use Settings.FrontViewPlane
            Camera.Rotation = Camera.GetFrontMatrix(false) * Matrix.RotationY(MathUtil.DegreesToRadians(-30)) * Matrix.RotationX(MathUtil.DegreesToRadians(10));
        }

        public override void Initialize(RenderDevice device)
        {
            // Set before base.Initialize so blending is already on when the base class sets up the
            // device.
            DefaultBlendState.Enable = true;
            base.Initialize(device);
            InitLight0();
        }

        public override void InitializePerFrame()
        {
            base.InitializePerFrame();
            // Runs after the base per-frame setup, so the light uses the camera state of this
            // frame.
            UpdateLight0();
        }

        public override void Shutdown()
        {
            Settings.Default.PropertyChanged -= OnSetting_PropertyChanged;
            base.Shutdown();
        }
    }
}
