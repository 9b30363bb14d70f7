// Stand-in for UnityEngine.RectTransformUtility: screen points against a RectTransform's rectangle, as plain 2D math (rotation ignored).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // The screen point on the rectangle's plane, in the rectangle's local units. Overlay canvases (no camera) use screen pixels as world units.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            Vector3 origin = rect.position;
            Vector3 world = cam == null
                ? new Vector3(screenPoint.x, screenPoint.y, origin.z)
                : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, origin.z - cam.transform.position.z));
            Vector3 scale = rect.lossyScale;
            localPoint = new Vector2(
                scale.x != 0f ? (world.x - origin.x) / scale.x : 0f,
                scale.y != 0f ? (world.y - origin.y) / scale.y : 0f);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local)) return false;
            Rect r = rect.rect;
            return local.x >= r.x && local.x <= r.x + r.width && local.y >= r.y && local.y <= r.y + r.height;
        }
    }
}
