/*
 * Draws a quest's layered backdrop and full-screen color effects. Start stacks one
 * backgroundPrefab instance per entry in materials, each with its own material and sorting order,
 * and places this object's renderer, the boss layer, above them. Each frame Update counts down the
 * flash and damage timers and sets every layer's alpha from T through that layer's ratio range. It
 * then picks an overlay color: flash wins over damage, and with neither running the boss layer
 * eases toward visible or hidden according to IsBoss. OnGUI paints that color over the screen, and
 * MaterialModifier reads and writes alpha on the _MainColor shader property.
 */
using Metal.Time;
using UnityEngine;

namespace Metal.Quest
{
    public class Background : MonoBehaviour
    {
        /// <summary>
        /// 重複できないprefab
        /// </summary>
        [SerializeField]
        private FadeMaterial[] materials;

        /// <summary>
        /// 重複して使っていいprefab
        /// </summary>
        [SerializeField]
        private GameObject backgroundPrefab = null;

        /// <summary>
        /// フラッシュの時のカラー
        /// </summary>
        [SerializeField]
        private Color flashColor = new Color();

        /// <summary>
        /// ダメージのカラー
        /// </summary>
        [SerializeField]
        private Color damageColor = new Color();

        /// <summary>
        /// 背景のマテリアル
        /// </summary>
        private MeshRenderer[] backgroundMaterials;

        /// <summary>
        /// ボス戦の背景
        /// </summary>
        private MeshRenderer bossBackgroundMeshRenderer;

        /// <summary>
        /// フラッシュする
        /// </summary>
        private Timer flushTimer;

        /// <summary>
        /// ダメージをする
        /// </summary>
        private Timer damageTimer;

        /// <summary>
        /// Created on first use by the Texture property.
        /// </summary>
        private Texture2D texture;

        /// <summary>
        /// Starts zero-sized; the Rect property fills it from the screen size when its width or
        /// height is not positive, and after that keeps that first size.
        /// </summary>
        private Rect rect;

        /// <summary>
        /// 白色
        /// </summary>
        private readonly Color white = new Color(1, 1, 1, 1);

        /// <summary>
        /// 透明
        /// </summary>
        private readonly Color clear = new Color(0, 0, 0, 0);

        /// <summary>
        /// ボス戦の背景
        /// </summary>
        private MeshRenderer BossBackgroundMeshRenderer
        {
            get
            {
                // Caches the renderer on this object; Unity's == also reports a destroyed
                // component as null, which triggers a fresh lookup.
                if (this.bossBackgroundMeshRenderer == null)
                {
                    this.bossBackgroundMeshRenderer = GetComponent<MeshRenderer>();
                }

                return this.bossBackgroundMeshRenderer;
            }
        }

        /// <summary>
        /// ボス背景が出現できるようにする
        /// </summary>
        public bool IsBoss
        {
            get;
            set;
        }

        /// <summary>
        /// 経過時間を取得する
        /// </summary>
        public float T
        {
            // Drives GetAlpha; Start sets it to 1, and EndingQuestManager writes the boss's Life /
            // Health ratio into it every frame.
            get;
            set;
        }

        /// <summary>
        /// マテリアルのカラー
        /// </summary>
        private Color MaterialColor
        {
            get
            {
                // Reads only the first layer's color.
                return backgroundMaterials[0].material.GetColor("_MainColor");
            }

            set
            {
                // Each layer gets the same color, then GetAlpha(i) replaces its alpha, so the
                // alpha of the assigned value is never kept.
                for (int i = 0; i < backgroundMaterials.Length; i++)
                {
                    Color color = value;
                    backgroundMaterials[i].material.SetColor("_MainColor", color);
                    backgroundMaterials[i].SetAlpha(GetAlpha(i));
                }
            }
        }

        /// <summary>
        /// スクリーンのカラー
        /// </summary>
        private Color ScreenColor
        {
            // Overlay color drawn by OnGUI; Update sets it every frame to flashColor, damageColor
            // or clear.
            get;
            set;
        }

        /// <summary>
        /// 塗りつぶし用のテクスチャ
        /// </summary>
        private Texture2D Texture
        {
            get
            {
                if (this.texture == null)
                {
                    // A single-pixel texture that OnGUI stretches over the screen and tints
                    // through GUI.color.
                    this.texture = new Texture2D(1, 1);
                }

                return this.texture;
            }
        }

        /// <summary>
        /// 画面全体の範囲
        /// </summary>
        private Rect Rect
        {
            get
            {
                if (rect.width <= 0 || rect.height <= 0)
                {
                    this.rect = new Rect(0, 0, Screen.width, Screen.height);
                }

                return this.rect;
            }
        }

        /// <summary>
        /// マテリアルプロパティ
        /// </summary>
        [System.Serializable]
        private struct FadeMaterial
        {
            /// <summary>
            /// フェード用プレファブ
            /// </summary>
            [SerializeField]
            public Material material;

            /// <summary>
            /// 判定の割合
            /// </summary>
            [SerializeField]
            public Range ratio;

            /// <summary>
            /// 0 ～ 1の範囲
            /// </summary>
            [System.Serializable]
            public struct Range
            {
                /// <summary>
                /// 最小値
                /// </summary>
                [SerializeField]
                public float min;

                /// <summary>
                /// 最大値
                /// </summary>
                [SerializeField]
                public float max;
            }
        }

        private void Start()
        {
            // T of 1 puts each layer's alpha at the value for the top of the range until a manager
            // sets T; both timers are created with 0.
            this.T = 1;
            CreateSpriteRenderer();

            flushTimer = new Timer(0);
            damageTimer = new Timer(0);
        }

        private void Update()
        {
            flushTimer.CountDown();
            damageTimer.CountDown();

            // Runs before the early returns, so layer alphas follow T even during a flash or
            // damage effect.
            MaterialColor = white;

            // Flash is checked first, so flashColor wins when both timers run, and the boss fade
            // below is skipped on those frames.
            if (!flushTimer.IsStop)
            {
                ScreenColor = flashColor;
                return;
            }

            if (!damageTimer.IsStop)
            {
                ScreenColor = damageColor;
                return;
            }

            float current = BossBackgroundMeshRenderer.GetAlpha();
            if (IsBoss)
            {
                // Lerp by 0.1 closes 10% of the remaining gap each frame: alpha 0 becomes 0.1,
                // then 0.19, then 0.271, so the fade's length depends on frame rate.
                BossBackgroundMeshRenderer.SetAlpha(Mathf.Lerp(current, 1.0f, 0.1f));
                ScreenColor = clear;
            }
            else
            {
                BossBackgroundMeshRenderer.SetAlpha(Mathf.Lerp(current, 0.0f, 0.1f));
                ScreenColor = clear;
            }
        }

        private void OnGUI()
        {
            GUI.color = ScreenColor;
            // Drawn on every GUI event; with a clear color the overlay is invisible.
            GUI.DrawTexture(this.Rect, this.Texture);
        }

        /// <summary>
        /// アルファ値を取得する
        /// </summary>
        /// <param name="i">インデックス</param>
        /// <returns>アルファ値</returns>
        private float GetAlpha(int i)
        {
            float min = this.materials[i].ratio.min;
            float max = this.materials[i].ratio.max;

            // InverseLerp clamps to 0..1. With min 0.4 and max 0.6, T of 0.5 gives 0.5, T of 0.3
            // gives 0 and T of 1 gives 1.
            float result = Mathf.InverseLerp(min, max, this.T);
            return result;
        }

        /// <summary>
        /// フラッシュをする
        /// </summary>
        /// <param name="delay">再生する時間</param>
        public void Flush(float delay)
        {
            // A new timer restarts the effect, discarding any time left on a running one.
            this.flushTimer = new Timer(delay);
        }

        /// <summary>
        /// ダメージ演出
        /// </summary>
        public void Damage(float delay)
        {
            this.damageTimer = new Timer(delay);
        }

        /// <summary>
        /// 背景画像を生成して重ねる
        /// </summary>
        private void CreateSpriteRenderer()
        {
            // The boss layer sorts one above the highest index given to the generated layers (0 to
            // Length-1).
            BossBackgroundMeshRenderer.sortingOrder = materials.Length;

            this.backgroundMaterials = new MeshRenderer[materials.Length];

            for (int i = 0; i < materials.Length; i++)
            {
                GameObject backgroundObject = Instantiate(backgroundPrefab);

                MeshRenderer meshRenderer = backgroundObject.GetComponent<MeshRenderer>();
                // Every copy sits at this object's local origin, so all layers overlap exactly.
                meshRenderer.transform.SetParent(this.transform);
                meshRenderer.transform.localPosition = new Vector3();

                // Later access through .material gives each renderer its own material instance, so
                // layer color changes leave the asset untouched.
                meshRenderer.material = materials[i].material;
                meshRenderer.sortingOrder = i;

                backgroundMaterials[i] = meshRenderer;
            }
        }
    }

    public static class MaterialModifier
    {
        /// <summary>
        /// アルファ値を取得する
        /// </summary>
        /// <param name="meshRenderer">マテリアルレンダラ</param>
        /// <returns>アルファ値</returns>
        public static float GetAlpha(this MeshRenderer meshRenderer)
        {
            return meshRenderer.material.GetColor("_MainColor").a;
        }

        /// <summary>
        /// アルファ値を設定する
        /// </summary>
        /// <param name="meshRenderer">マテリアルレンダラ</param>
        /// <param name="alpha">アルファ値</param>
        public static void SetAlpha(this MeshRenderer meshRenderer, float alpha)
        {
            // Reads the full color first so only the alpha changes.
            Color color = meshRenderer.material.GetColor("_MainColor");
            color.a = alpha;
            meshRenderer.material.SetColor("_MainColor", color);
        }
    }
}
