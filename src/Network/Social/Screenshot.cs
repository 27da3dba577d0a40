/*
 * Captures one screenshot when the component wakes. It first deletes and recreates the Capture
 * folder under persistentDataPath, which leaves only the newest image. Then it stores the absolute
 * path of the timestamped file in the static FilePath and waits frame by frame until that file
 * exists. TweetConnector reads FilePath to attach the image.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;

namespace Metal.Network.Social
{
    /// <summary>
    /// スクリーンショットを撮るクラス
    /// </summary>
    public class Screenshot : MonoBehaviour
    {
        /// <summary>
        /// Guards the delete-and-capture block so it runs only when no capture is pending. Capture
        /// resets it once the file exists.
        /// </summary>
        private bool isCapture = false;
        private string imageName = "screenshot.png";
        private string folderName = "Capture";

        /// <summary>
        /// Static so other classes can read the path without a reference to this component. Until a
        /// capture runs, it holds only the bare file name.
        /// </summary>
        private static string filePath = "screenshot.png";

        public static string FilePath
        {
            get { return filePath; }
            private set { filePath = value; }
        }

        private void Awake()
        {
            StartCoroutine(Capture());
        }

        private IEnumerator Capture()
        {
            if (!isCapture)
            {
                // 旧``Capture``フォルダが残っていたら削除
                if (Directory.Exists(Application.persistentDataPath + "/" + folderName))
                {
                    // The recursive delete removes every earlier screenshot, not just the folder.
                    Directory.Delete(Application.persistentDataPath + "/" + folderName, true);
                }

                // フォルダを生成
                Directory.CreateDirectory(Application.persistentDataPath + "/" + folderName);

                // ファイル名
                imageName = "screenshot" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";

                // ファイルパス
                FilePath = Application.persistentDataPath + "/" + folderName + "/" + imageName;

                // キャプチャ
                Application.CaptureScreenshot(folderName + "/" + imageName);
                isCapture = true;
            }

            // キャプチャの撮影とファイルへの書き込みを待つ
            while (!File.Exists(FilePath))
            {
                yield return new WaitForEndOfFrame();
            }

            isCapture = false;
            yield break;
        }
    }
}
