/*
 * Darkens everything outside one rectangle with four panels and reports whether the pointer is
 * inside that rectangle. Mask places the panels and also stores the rect that IsInRange tests, so
 * presses are accepted only where the panels leave a hole. All coordinates are in base-screen
 * units, measured from the panels' anchor.
 */
using UnityEngine;

namespace Metal.Event.Tutorial
{
    public class InputMask : MonoBehaviour
    {
        [SerializeField] private RectTransform finger;

        [SerializeField] private RectTransform[] panels = new RectTransform[4];

        private Rect rect;

        public void Mask(Rect rect, bool finger = true)
        {
            this.rect = rect;

            if (finger)
            {
                // The finger points at the horizontal centre of the rect's y edge. With finger
                // false it is parked at the origin instead.
                this.finger.anchoredPosition = new Vector2((rect.x + rect.xMax) / 2.0f, rect.y);
            }
            else
            {
                this.finger.anchoredPosition = new Vector2(0.0f, 0.0f);
            }

            // The panels tile the screen around the hole. Panel 0 covers 0..x up to yMax, panel 1
            // covers x..width below y, panel 2 covers 0..xMax above yMax, and panel 3 covers
            // everything from (xMax, y) onward. For example, rect (124, 774, 500, 150) puts panel
            // 3 at (624, 774).
            panels[0].anchoredPosition = new Vector2(0.0f, 0.0f);
            panels[0].sizeDelta = new Vector2(rect.x, rect.yMax);

            panels[1].anchoredPosition = new Vector2(rect.x, 0.0f);
            panels[1].sizeDelta = new Vector2(Const.BASE_SCREEN_SIZE_WIDTH - rect.x, rect.y);

            panels[2].anchoredPosition = new Vector2(0.0f, rect.yMax);
            panels[2].sizeDelta = new Vector2(rect.xMax, Const.BASE_SCREEN_SIZE_HEIGHT - rect.yMax);

            panels[3].anchoredPosition = new Vector2(rect.xMax, rect.y);
            panels[3].sizeDelta = new Vector2(Const.BASE_SCREEN_SIZE_WIDTH - rect.xMax, Const.BASE_SCREEN_SIZE_HEIGHT - rect.y);
        }

        private void Awake()
        {
            // With a zero rect, panel 3 covers the whole base screen. IsInRange is then always
            // false, because no x satisfies 0 < x < 0.
            Mask(new Rect());
        }

        public bool IsInRange()
        {
            Vector2 position = Input.mousePosition;
            // Converts pixel coordinates into the base-screen units that rect uses.
            position.x *= Const.BASE_SCREEN_SIZE_WIDTH / Screen.width;
            position.y *= Const.BASE_SCREEN_SIZE_HEIGHT / Screen.height;

            // Edges are exclusive, so a release exactly on xMin or xMax counts as outside.
            if (rect.xMin >= position.x || position.x >= rect.xMax)
            {
                return false;
            }

            if (rect.yMin >= position.y || position.y >= rect.yMax)
            {
                return false;
            }

            return true;
        }
    }
}
