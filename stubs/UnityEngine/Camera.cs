// Part of the stand-in for the Unity engine: cameras. They render nothing; they
// keep their settings and project world points onto the screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4,
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public float farClipPlane { get; set; } = 1000f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float fieldOfView { get; set; } = 60f;   // vertical, in degrees
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }

        // Draws nothing.
        public void Render() { }

        // Pixels from the bottom-left of the screen (or of the target texture),
        // z = distance in front of the camera along its forward axis.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);

            float w, h;
            RenderTexture rt = targetTexture;
            if (rt != null) { w = rt.width; h = rt.height; }
            else { w = Screen.width; h = Screen.height; }
            float aspect = h != 0f ? w / h : 1f;

            float halfH = orthographic
                ? orthographicSize
                : local.z * (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0);
            float halfW = halfH * aspect;

            float x = (local.x / halfW + 1f) * 0.5f * w;
            float y = (local.y / halfH + 1f) * 0.5f * h;
            return new Vector3(x, y, local.z);
        }

        // Enabled cameras on active GameObjects.
        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (Camera c in Player.Cameras())
                    if (c.enabled && c.gameObject.activeInHierarchy) list.Add(c);
                return list.ToArray();
            }
        }

        // The first enabled camera tagged "MainCamera", or null.
        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras)
                    if (c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }
    }
}
