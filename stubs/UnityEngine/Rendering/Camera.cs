// Stand-in for the engine's Camera: settings kept, view and projection matrices computed for real; nothing is rendered.
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public enum StereoscopicEye
        {
            Left,
            Right
        }

        Matrix4x4? customProjection;
        Matrix4x4? leftView, rightView, leftProjection, rightProjection;
        float? customAspect;
        Shader replacementShader;
        string replacementTag;

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public float orthographicSize { get; set; } = 5f;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);

        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public RenderTexture targetTexture { get; set; }

        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;

        public float stereoSeparation { get; set; } = 0.022f;

        // The viewport's size in pixels: the target's (the screen or targetTexture) times the viewport rect.
        public int pixelWidth
        {
            get { return Mathf.RoundToInt(TargetWidth() * rect.width); }
        }

        public int pixelHeight
        {
            get { return Mathf.RoundToInt(TargetHeight() * rect.height); }
        }

        // Width over height of the target (the screen or targetTexture) times the viewport rect, unless set.
        public float aspect
        {
            get
            {
                if (customAspect.HasValue)
                {
                    return customAspect.Value;
                }
                return TargetWidth() * rect.width / (TargetHeight() * rect.height);
            }
            set { customAspect = value; }
        }

        // A perspective projection (OpenGL convention, as the engine reports it) from fieldOfView, aspect and the clip planes, unless set.
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProjection.HasValue)
                {
                    return customProjection.Value;
                }
                float f = 1f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
                float n = nearClipPlane, r = farClipPlane;
                Matrix4x4 m = new Matrix4x4();
                m.m00 = f / aspect;
                m.m11 = f;
                m.m22 = -(r + n) / (r - n);
                m.m23 = -2f * r * n / (r - n);
                m.m32 = -1f;
                return m;
            }
            set { customProjection = value; }
        }

        public void ResetProjectionMatrix()
        {
            customProjection = null;
        }

        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineLoop.LiveGameObjects())
                {
                    if (go.activeInHierarchy && go.CompareTag("MainCamera"))
                    {
                        foreach (Component c in go.components)
                        {
                            Camera cam = c as Camera;
                            if (cam != null && cam.enabled)
                            {
                                return cam;
                            }
                        }
                    }
                }
                return null;
            }
        }

        static Camera rendering;

        // The camera that is rendering right now (only during Render).
        public static Camera current
        {
            get { return rendering; }
        }

        // Draws nothing, but sends what the engine sends while a camera renders: OnPreCull and OnPreRender to the
        // camera's scripts, OnWillRenderObject to the scripts of each enabled renderer in its culling mask, OnPostRender.
        public void Render()
        {
            Camera previous = rendering;
            rendering = this;
            EngineLoop.SendEngineMessage(gameObject, "OnPreCull", null);
            EngineLoop.SendEngineMessage(gameObject, "OnPreRender", null);
            foreach (GameObject go in EngineLoop.LiveGameObjects().ToArray())
            {
                if (go.activeInHierarchy && (cullingMask & (1 << go.layer)) != 0 && go.components.Exists(c => c is Renderer && ((Renderer)c).enabled))
                {
                    EngineLoop.SendEngineMessage(go, "OnWillRenderObject", null);
                }
            }
            EngineLoop.SendEngineMessage(gameObject, "OnPostRender", null);
            rendering = previous;
        }

        // Kept for the renders that would use it.
        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            replacementShader = shader;
            this.replacementTag = replacementTag;
        }

        // A ray from the near plane through a pixel of the camera's viewport, found by undoing projection and view.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tw = TargetWidth(), th = TargetHeight();
            float nx = 2f * (position.x - rect.x * tw) / (rect.width * tw) - 1f;
            float ny = 2f * (position.y - rect.y * th) / (rect.height * th) - 1f;
            Matrix4x4 clipToWorld = (projectionMatrix * WorldToCamera()).inverse;
            Vector3 near = clipToWorld.MultiplyPoint(new Vector3(nx, ny, -1f));
            Vector3 far = clipToWorld.MultiplyPoint(new Vector3(nx, ny, 1f));
            return new Ray(near, far - near);
        }

        float TargetWidth()
        {
            return targetTexture != null ? targetTexture.width : Screen.width;
        }

        float TargetHeight()
        {
            return targetTexture != null ? targetTexture.height : Screen.height;
        }

        // The world-to-camera matrix: the inverse of the camera's position and rotation, with Z negated, as the engine has it.
        Matrix4x4 WorldToCamera()
        {
            return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
        }

        // Without a headset each eye sits half the stereo separation to the side of the camera and shares its projection.
        public Matrix4x4 GetStereoViewMatrix(StereoscopicEye eye)
        {
            Matrix4x4? set = eye == StereoscopicEye.Left ? leftView : rightView;
            if (set.HasValue)
            {
                return set.Value;
            }
            float shift = (eye == StereoscopicEye.Left ? 1f : -1f) * stereoSeparation / 2f;
            return Matrix4x4.TRS(new Vector3(shift, 0f, 0f), Quaternion.identity, Vector3.one) * WorldToCamera();
        }

        public Matrix4x4 GetStereoProjectionMatrix(StereoscopicEye eye)
        {
            Matrix4x4? set = eye == StereoscopicEye.Left ? leftProjection : rightProjection;
            return set.HasValue ? set.Value : projectionMatrix;
        }

        public void SetStereoViewMatrices(Matrix4x4 leftMatrix, Matrix4x4 rightMatrix)
        {
            leftView = leftMatrix;
            rightView = rightMatrix;
        }

        public void SetStereoProjectionMatrices(Matrix4x4 leftMatrix, Matrix4x4 rightMatrix)
        {
            leftProjection = leftMatrix;
            rightProjection = rightMatrix;
        }

        public void ResetStereoViewMatrices()
        {
            leftView = null;
            rightView = null;
        }

        public void ResetStereoProjectionMatrices()
        {
            leftProjection = null;
            rightProjection = null;
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum StereoTargetEyeMask
    {
        None = 0,
        Left = 1,
        Right = 2,
        Both = 3
    }
}
