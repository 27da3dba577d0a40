/*
 * Fades a Graphic's alpha linearly between 0 and 1 and back, keeping the colour it had at Start.
 */
namespace Metal.Gui.Effect
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// UIコンポーネントを点滅させる。
    /// </summary>
    [RequireComponent(typeof(Graphic))]
    public class Blink : MonoBehaviour
    {
        /// <summary>
        /// 点滅の長さ(デフォルト１)
        /// </summary>
        [SerializeField]
        private float length = 1f;

        private float t;
        private Color color;
        private Graphic graphic;

        void Start()
        {
            graphic = GetComponent<Graphic>();
            color = graphic.color;
        }

        void Update()
        {
            // t advances by 1 every length seconds, and PingPong folds it into 0..1. With length
            // 1, alpha goes from 0 to 1 over one second and back over the next.
            t += Time.deltaTime / length;
            color.a = Mathf.PingPong(t, 1f);
            graphic.color = color;
        }
    }
}
