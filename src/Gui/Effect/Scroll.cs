/*
 * Slides the RectTransform from its starting local position to the local origin. The motion is
 * counted in frames, not seconds.
 */
namespace Metal.Gui.Effect
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// スクロールさせる。
    /// </summary>
    [RequireComponent(typeof(Graphic))]
    public class Scroll : MonoBehaviour
    {
        /// <summary>
        /// フレーム数(デフォルト６０)
        /// </summary>
        [SerializeField]
        private int frame = 60;

        private int course = 0;
        private Vector3 origin;
        private RectTransform rectTransform;

        void Start()
        {
            rectTransform = GetComponent<RectTransform>();

            origin = rectTransform.localPosition;
        }

        void Update()
        {

            // The fraction course/frame sets progress, so with frame 60 the object is halfway at
            // update 30. Lerp clamps past 1, so it then stays at the origin while course keeps
            // growing.
            rectTransform.localPosition = Vector3.Lerp(origin, new Vector3(0, 0, 0), (float)course / frame);

            course++;
        }
    }
}
