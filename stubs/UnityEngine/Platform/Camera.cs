// Stand-in for UnityEngine.Camera: an orthographic 2D camera; screen/world conversion is plain math on its position, size and viewport (nothing is rendered).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        // The viewport, normalised to the screen.
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public int pixelHeight => (int)(Screen.height * rect.height);

        // The first active, enabled camera tagged MainCamera; failing that, the first active, enabled camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (!camera.enabled) continue;
                    if (camera.CompareTag("MainCamera")) return camera;
                    first ??= camera;
                }
                return first;
            }
        }

        float UnitsPerPixel => pixelHeight > 0 ? 2f * orthographicSize / pixelHeight : 0f;

        Vector2 ViewportCentre => new Vector2(Screen.width * (rect.x + rect.width / 2f), Screen.height * (rect.y + rect.height / 2f));

        // Screen pixels to world units; z is the distance in front of the camera. Camera rotation is not applied.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            Vector2 centre = ViewportCentre;
            float upp = UnitsPerPixel;
            return new Vector3(eye.x + (position.x - centre.x) * upp, eye.y + (position.y - centre.y) * upp, eye.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            Vector2 centre = ViewportCentre;
            float upp = UnitsPerPixel;
            if (upp == 0f) return new Vector3(centre.x, centre.y, position.z - eye.z);
            return new Vector3(centre.x + (position.x - eye.x) / upp, centre.y + (position.y - eye.y) / upp, position.z - eye.z);
        }
    }
}
