/*
 * Shows a smoothed frame rate, rounded to a whole number.
 */
namespace Metal.Gui
{

    using UnityEngine;
    using UnityEngine.UI;

    public class FpsViewer : MonoBehaviour
    {
        //インスペクター上で設定しなければならない変数
        [SerializeField]
        Text text;

        //内部で使用する変数
        float fps = 0;

        void Update()
        {
            // Averages the previous value with the current 1/deltaTime, halving older weight each
            // frame. For example, 60 followed by a 30fps frame gives 45.
            fps = (fps + (1f / Time.deltaTime)) / 2f;
            text.text = string.Format("{0}fps", fps.ToString("N0"));
        }
    }
}
