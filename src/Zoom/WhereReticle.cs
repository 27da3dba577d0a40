/*
 * Classifies where the reticle sits on screen for lock-on. The edge zones lie past a threshold, a
 * ScreenParcent fraction of half the screen width out from the centre, and count only while
 * zoomed. An edge is reported only after the reticle has moved more than minDistance in world x
 * since it entered the zone.
 */
using UnityEngine;

namespace Metal.Zoom
{
    public class WhereReticle : MonoBehaviour
    {
        [SerializeField]
        private Transform reticle;
        public float ScreenParcent { get; set; }

        private bool onceCalled = false;
        public bool OnceCalled
        {
            get { return onceCalled; }
            set { onceCalled = value; }
        }
        private float startPosition = 0.0f;
        private float diffPosition = 0.0f;
        private readonly float minDistance = 0.5f;
        public enum WhereReticlePosition
        {
            RightEnd,
            LeftEnd,
            Between,
        }

        //レティクルがどこにあるか取得する
        public WhereReticlePosition CheckReticlePosition(Camera camera)
        {
            // E.g. width 1000 and ScreenParcent 0.5 put the right edge beyond x 750 and the left
            // edge below x 250.
            if (camera.WorldToScreenPoint(reticle.position).x > (Screen.width / 2f + Screen.width / 2f * ScreenParcent) && SingletonBehaviour<LockOnManager>.Instance.IsZoom)
            {
                if (IsSwipe())
                {
                    return WhereReticlePosition.RightEnd;
                }
            }
            else if (camera.WorldToScreenPoint(reticle.position).x < (Screen.width / 2f - Screen.width / 2f * ScreenParcent) && SingletonBehaviour<LockOnManager>.Instance.IsZoom)
            {
                if (IsSwipe())
                {
                    return WhereReticlePosition.LeftEnd;
                }
            }
            else
            {
                // Leaving the edge zones resets the swipe origin, so the next edge entry measures
                // from a new start point.
                onceCalled = false;
            }
            // An edge position without enough movement also reports Between.
            return WhereReticlePosition.Between;
        }

        bool IsSwipe()
        {
            if (!onceCalled)
            {
                // The origin is taken on the first check after onceCalled was reset, in world
                // units rather than pixels.
                startPosition = reticle.position.x;
                onceCalled = true;
            }
            diffPosition = reticle.position.x - startPosition;
            // Movement in either direction counts, as long as it exceeds 0.5.
            if (Mathf.Abs(diffPosition) > minDistance)
            {
                return true;
            }
            return false;
        }
    }
}
