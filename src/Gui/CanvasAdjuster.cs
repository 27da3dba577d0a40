/*
 * Sets a canvas to the game's base screen size and scales it so it matches the world-space area
 * the given camera sees. Awake runs this once for the inspector-assigned canvas and camera.
 */
namespace Metal.Gui
{
    using UnityEngine;

    public class CanvasAdjuster : MonoBehaviour
    {
        [SerializeField]
        public Canvas canvas;

        [SerializeField]
        public Camera guiCamera;

        private void Awake()
        {
            AdjustCanvas(canvas, guiCamera, new Vector2(Const.BASE_SCREEN_SIZE_WIDTH, Const.BASE_SCREEN_SIZE_HEIGHT));
        }

        /// <summary>
        /// Canvasを画面にあった大きさに調整する
        /// </summary>
        /// <param name="canvas">調整の対象にするCanvasコンポーネント</param>
        /// <param name="camera">Canvasを表示しているカメラ</param>
        /// <param name="screenSize">ゲームで使用するスクリーンサイズ</param>
        public static void AdjustCanvas(Canvas canvas, Camera camera, Vector2 screenSize)
        {
            // Sets the canvas to the base size first, because the scale below divides by this
            // size.
            canvas.GetComponent<RectTransform>().sizeDelta = screenSize;

            // Measures the camera's visible world extent as the difference between its viewport
            // corners (0,0) and (1,1), both taken at the camera's own z.
            Vector2 size = (Vector2)camera.ViewportToWorldPoint(new Vector3(0, 0, camera.transform.position.z))
                - (Vector2)camera.ViewportToWorldPoint(new Vector3(1, 1, camera.transform.position.z));

            // Each axis scale is the measured extent divided by the canvas size set above, so the
            // canvas spans the measured view independent of the device resolution.
            canvas.transform.localScale = new Vector3(
                size.x / canvas.GetComponent<RectTransform>().sizeDelta.x,
                size.y / canvas.GetComponent<RectTransform>().sizeDelta.y, 1f);
        }
    }
}
