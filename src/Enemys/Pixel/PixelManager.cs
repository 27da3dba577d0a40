/*
 * Holds one enemy's pixel-grid health model and drives the cube mesh that draws it. Repaint reads
 * the texture into up to 48x48 cells, marks which cells are living pixels, sets their look through
 * PixelMeshModifier and spreads total health over them with SetLife. Damage and healing enter
 * through PaintRegister into a queue of at most five requests, which Update drains one per frame:
 * negative power paints a disc and spreads the rest outward, other values heal from the center.
 * Per-cell lives sit in lifes, MetalCount counts cells at zero, and mesh edits are uploaded at
 * most once every five frames.
 */
using System.Collections.Generic;
using Metal.Audio;
using Metal.Zoom;
using UnityEngine;

namespace Metal.Enemys.Pixel
{
    /// <summary>
    /// ピクセルマネージャー
    /// </summary>
    public class PixelManager : MonoBehaviour
    {
        /**********************************************************************************************/

        #region ピクセル
        
        /// <summary> ピクセルに近似したオブジェクトのスケール </summary>
        public static readonly float PIXEL_SCALE = 0.85f;

        /// <summary> 最大ピクセルの幅 </summary>
        public static readonly int LIMIT_PIXEL_WIDTH = 48;

        /// <summary> 最大ピクセルの高さ </summary>
        public static readonly int LIMIT_PIXEL_HEIGHT = 48;

        /// <summary>
        /// 元になるテクスチャ
        /// </summary>
        public Texture2D texture { get; private set; }

        /// <summary>
        /// 総ピクセル数
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// 現在のメタルになっているピクセルの数
        /// </summary>
        public int MetalCount { get; private set; }

        #endregion

        /**********************************************************************************************/

        #region メッシュ

        /// <summary> メッシュモディファイア </summary>
        [SerializeField]
        private PixelMeshModifier meshModifier;

        /// <summary> エネミーの光沢に関するもの </summary>
        [SerializeField]
        private EnemyGloss gloss;

        /// <summary> 更新フレームの残りカウンタ </summary>
        private int applyFrameCount;

        /// <summary> 更新フレームフラグ </summary>
        private bool isApplyFrame;

        #endregion

        /**********************************************************************************************/

        #region 情報

        /// <summary>
        /// ピクセルペイントの情報
        /// </summary>
        private class PaintInfo
        {
            /// <summary> 汚れたピクセルの中心X座標 </summary>
            public int x;

            /// <summary> 汚れたピクセルの中心Y座標 </summary>
            public int y;

            /// <summary> 与えたダメージ </summary>
            public float power;

            /// <summary> 汚れたピクセルの直径 </summary>
            public int diameter;

            /// <summary> 実際に与えるダメージ量から除く量 </summary>
            public float loss;

            /// <summary> 汚れたピクセルの拡散時にダメージを減衰させるかどうか </summary>
            public bool attenuation;
        }

        /// <summary>
        /// 座標の情報
        /// </summary>
        public struct PixelPosition
        {
            /// <summary> X座標 </summary>
            public int x;

            /// <summary> Y座標 </summary>
            public int y;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="x"> X座標 </param>
            /// <param name="y"> Y座標 </param>
            public PixelPosition(int x = 0, int y = 0)
            {
                // Defaults give (0, 0). Because this is a struct of two int fields, equal
                // coordinates compare equal, which PaintCircle's HashSet relies on to drop
                // duplicates.
                this.x = x;
                this.y = y;
            }

            /// <summary>
            /// ピクセル座標間の距離を取得する
            /// </summary>
            /// <param name="a"> 座標A </param>
            /// <param name="b"> 座標B </param>
            /// <returns> 距離 </returns>
            public static float Distance(PixelPosition a, PixelPosition b)
            {
                // Euclidean distance in cells; for example, (0, 0) to (3, 4) gives 5.
                int x = (a.x - b.x);
                int y = (a.y - b.y);
                return Mathf.Sqrt(x * x + y * y);
            }

            /// <summary>
            /// ワールド座標をピクセル座標に変換する
            /// </summary>
            /// <param name="targetPosition"> ワールド座標 </param>
            /// <param name="enemy"> エネミー </param>
            /// <returns> ピクセル座標 </returns>
            public static PixelPosition WorldToPixelPosition(Vector3 targetPosition, Enemy enemy)
            {
                // Shortcut that takes the transform and PixelManager from the enemy.
                return WorldToPixelPosition(targetPosition, enemy.Transform, enemy.PixelManager);
            }

            /// <summary>
            /// ワールド座標をピクセル座標に変換する
            /// </summary>
            /// <param name="targetPosition"> ワールド座標 </param>
            /// <param name="transform"> オブジェクトのトランスフォーム </param>
            /// <param name="pixelManager"> ピクセルマネージャーのインスタンス </param>
            /// <returns> ピクセル座標 </returns>
            public static PixelPosition WorldToPixelPosition(Vector3 targetPosition, Transform transform, PixelManager pixelManager)
            {
                // Cell x is the world offset from the object shifted by half the texture width
                // minus 0.5, so the object sits at the grid's horizontal center; y is the plain
                // offset, so row 0 sits at the object's origin. With Width 32, a hit at world x
                // 10.2 on an object at x 10 gives 0.2 + 15.5 = 15.7, cell 16. Results are not
                // clamped, and IsExists rejects cells outside 0–47.
                return new PixelPosition(
                    Mathf.RoundToInt(targetPosition.x - transform.position.x + (pixelManager.Width / 2.0f - 0.5f)),
                    Mathf.RoundToInt(targetPosition.y - transform.position.y));
            }

            /// <summary>
            /// ピクセル座標をワールド座標に変換する
            /// </summary>
            /// <param name="targetPosition"> ピクセル座標 </param>
            /// <param name="enemy"> エネミー </param>
            /// <returns> ワールド座標 </returns>
            public static Vector3 PixelToWorldPosition(PixelPosition targetPosition, Enemy enemy)
            {
                // Same conversion, driven by the enemy's Transform and PixelManager.
                return PixelToWorldPosition(targetPosition, enemy.Transform, enemy.PixelManager);
            }

            /// <summary>
            /// ピクセル座標をワールド座標に変換する
            /// </summary>
            /// <param name="targetPosition"> ピクセル座標 </param>
            /// <param name="transform"> オブジェクトのトランスフォーム </param>
            /// <param name="pixelManager"> ピクセルマネージャーのインスタンス </param>
            /// <returns> ワールド座標 </returns>
            public static Vector3 PixelToWorldPosition(PixelPosition targetPosition, Transform transform, PixelManager pixelManager)
            {
                // Inverse of the conversion above, without rounding. Cell 16 with Width 32 and the
                // object at x 10 maps back to x 10.5, the cell's center; z copies the object's z.
                return new Vector3(
                    targetPosition.x + (transform.position.x - (pixelManager.Width / 2.0f - 0.5f)),
                    targetPosition.y + transform.position.y,
                    transform.position.z);
            }
        }

        #endregion

        /**********************************************************************************************/

        #region プロパティ

        /// <summary>
        /// テクスチャの横幅
        /// </summary>
        public int Width
        {
            // Both sizes read texture directly, so they are only meaningful after Repaint has
            // assigned it.
            get { return texture.width; }
        }

        /// <summary>
        /// テクスチャの高さ
        /// </summary>
        public int Height
        {
            get { return texture.height; }
        }

        #endregion

        /**********************************************************************************************/

        #region プライベート変数

        /// <summary> キューの情報 </summary>
        private Queue<PaintInfo> paintQueue = new Queue<PaintInfo>(5);

        /// <summary> テクスチャが存在するかどうか </summary>
        private bool[,] exists;

        /// <summary> 一つ一つのピクセルの体力 </summary>
        private float[,] lifes;

        /// <summary> 平均体力 </summary>
        private float health;

        #endregion

        /**********************************************************************************************/

        #region 起動&更新

        /// <summary>
        /// 起動
        /// </summary>
        private void Awake()
        {
            // The mesh must exist before any Repaint writes into it. The grids are sized to the
            // fixed 48x48 limit rather than the texture, so texture pixels past 47 are never read.
            meshModifier.GenerateMesh();
            exists = new bool[LIMIT_PIXEL_WIDTH, LIMIT_PIXEL_HEIGHT];
            lifes = new float[LIMIT_PIXEL_WIDTH, LIMIT_PIXEL_HEIGHT];
        }

        /// <summary>
        /// 更新
        /// </summary>
        void Update()
        {
            // Only one queued request is handled per frame, so a burst of hits is spread over
            // several frames.
            if (paintQueue.Count > 0)
            {
                PaintInfo info = paintQueue.Dequeue();
                // The sign picks the operation: negative power is damage applied with its absolute
                // value, and zero or positive power heals. For example, -12 paints with 12, and 12
                // heals 12.
                if (info.power < 0)
                {
                    this.Paint(info.x, info.y, Mathf.Abs(info.power), info.diameter, info.loss, info.attenuation);
                }
                else
                {
                    Heal(info.power);
                }
            }


            // Mesh uploads are throttled. The counter is set to 5 and decremented in the same
            // frame, so the next upload can happen five frames later at the earliest. While
            // nothing is dirty it keeps falling below zero, so the first change after a quiet
            // period uploads at once.
            if (isApplyFrame && applyFrameCount <= 0)
            {
                meshModifier.Apply();
                isApplyFrame = false;
                applyFrameCount = 5;
            }

            applyFrameCount--;
        }
        #endregion

        /**********************************************************************************************/

        #region 外部操作

        /// <summary>
        /// 指定した座標にピクセルが存在するかどうかを取得する
        /// </summary>
        /// <param name="x"> 中心X座標 </param>
        /// <param name="y"> 中心Y座標 </param>
        public bool IsExists(int x, int y)
        {
            // Bounds check against the fixed grid, not the texture size; Repaint leaves cells
            // beyond the texture false.
            if (0 > x || x >= LIMIT_PIXEL_WIDTH)
            {
                return false;
            }
            if (0 > y || y >= LIMIT_PIXEL_HEIGHT)
            {
                return false;
            }

            return exists[x, y];
        }

        /// <summary>
        /// 指定した座標にピクセルが汚れたか、存在しないかどうかを取得する
        /// </summary>
        /// <param name="x"> 中心X座標 </param>
        /// <param name="y"> 中心Y座標 </param>
        public bool IsMetal(int x, int y)
        {
            // A cell counts as metal at zero or below. GetLife does no bounds check, so
            // coordinates outside 0–47 throw IndexOutOfRangeException here, unlike IsExists.
            return GetLife(x, y) <= 0;
        }

        /// <summary>
        /// 指定した座標のピクセルの体力を取得する
        /// </summary>
        /// <param name="x"> 中心X座標 </param>
        /// <param name="y"> 中心Y座標 </param>
        public float GetLife(int x, int y)
        {
            // SetLife writes only existing cells, so cells outside the shape keep their last
            // value, which is zero on a fresh component.
            return lifes[x, y];
        }

        /// <summary>
        /// テクスチャを塗り替える
        /// </summary>
        /// <param name="normalTexture"> 通常テクスチャ </param>
        /// <param name="metalTexture"> 汚れた時のテクスチャ </param>
        /// <param name="health"> 総HP </param>
        public void Repaint(Texture2D normalTexture, Texture2D metalTexture, float health)
        {
            // Rebuilds the whole grid for a new texture pair. Count is rebuilt in the loop below,
            // and MetalCount restarts at zero because every counted cell gets full life at the
            // end.
            Count = 0;
            MetalCount = 0;
            texture = normalTexture;
            if (gloss != null)
            {
                gloss.SetTexture(metalTexture);
            }
            // The texture size and the metal texture are passed to the material before the
            // per-cell pass.
            meshModifier.SetSize(Width, Height);
            meshModifier.SetAlpha(1.0f);
            meshModifier.SetMetalTexture(metalTexture);

            for (int x = 0; x < LIMIT_PIXEL_WIDTH; x++)
            {
                for (int y = 0; y < LIMIT_PIXEL_HEIGHT; y++)
                {
                    // Each cell is reset first: full gauge, cube collapsed to a point (scale 0)
                    // and marked as not existing, so cells left over from a previous, larger
                    // texture disappear.
                    meshModifier.ModifyGauge(x, y, 1);
                    meshModifier.ModifyScale(x, y, 0, Width, 0);
                    exists[x, y] = false;

                    // Cells outside the texture stay collapsed and non-existing.
                    if (x >= Width || y >= Height)
                    {
                        continue;
                    }

                    // Any alpha below 1 counts as empty, so partly transparent pixels are not
                    // drawn.
                    if (texture.GetPixel(x, y).a < 1)
                    {
                        continue;
                    }


                    // Opaque pixels become a cube at 0.85 size, at depth 0, tinted with the
                    // pixel's color.
                    meshModifier.ModifyScale(x, y, 0, Width, PIXEL_SCALE);
                    meshModifier.ModifyColor(x, y, texture.GetPixel(x, y));
                    // Exact color matches decide the role. Pure black moves the same cube to depth
                    // 1, because ModifyScale writes the same eight vertices whatever z is. The
                    // other listed color stays at depth 0. Neither gets a life or adds to Count;
                    // every other opaque pixel becomes a living cell.
                    if (texture.GetPixel(x, y) == Color.black)
                    {
                        meshModifier.ModifyScale(x, y, 1, Width, PIXEL_SCALE);
                    }
                    else if (texture.GetPixel(x, y) == new Color(1f / 255, 0, 0))
                    {
                        meshModifier.ModifyScale(x, y, 0, Width, PIXEL_SCALE);
                    }
                    else
                    {
                        exists[x, y] = true;
                        Count++;
                    }
                }
            }

            // Gives full life to every counted cell, then uploads at once instead of waiting for
            // the throttled Update.
            this.SetLife(health, 1.0f);
            meshModifier.Apply();
        }

        /// <summary>
        /// 体力を変更
        /// </summary>
        /// <param name="health"> 体力 </param>
        /// <param name="ratio"> 割合 </param>
        public void SetLife(float health, float ratio)
        {
            // Marks the mesh dirty so Update uploads the new gauges.
            isApplyFrame = true;

            // health becomes the per-cell maximum, the total divided by Count; for example, 400
            // over 80 cells gives 5. With Count zero the float division gives infinity or NaN, but
            // then no cell exists, so nothing is written below.
            this.health = health / Count;

            for (int x = 0; x < LIMIT_PIXEL_WIDTH; x++)
            {
                for (int y = 0; y < LIMIT_PIXEL_HEIGHT; y++)
                {
                    if (IsExists(x, y))
                    {
                        // Each living cell gets ratio times the maximum (ratio 0.5 gives 2.5 of
                        // 5), and its gauge shows that ratio. MetalCount is not recomputed here.
                        lifes[x, y] = this.health * ratio;
                        meshModifier.ModifyGauge(x, y, (lifes[x, y] / this.health));
                    }
                }
            }
        }

        /// <summary>
        /// アルファを変更
        /// </summary>
        /// <param name="alpha"></param>
        public void SetAlpha(float alpha)
        {
            meshModifier.SetAlpha(alpha);
        }

        /// <summary>
        /// 指定した座標を中心に指定した直径で汚す
        /// </summary>
        /// <param name="cx"> 中心X座標 </param>
        /// <param name="cy"> 中心Y座標 </param>
        /// <param name="power"> 与えたダメージ </param>
        /// <param name="diameter"> 直径 </param>
        /// <param name="loss"> 実際に与えるダメージ量から除く量 </param>
        /// <param name="attenuation"> ダメージを減衰させるかどうか </param>
        public void PaintRegister(int cx, int cy, float power, int diameter, float loss, bool attenuation)
        {
            // Only records the hit; the damage or healing is applied later in Update, one request
            // per frame.
            PaintInfo info = new PaintInfo();
            info.x = cx;
            info.y = cy;
            info.power = power;
            info.diameter = diameter;
            info.loss = loss;
            info.attenuation = attenuation;

            // キューが上限に達していたら古いものを捨てる
            if (paintQueue.Count >= 5)
            {
                paintQueue.Dequeue();
            }
            // The newest request goes to the back, so requests run in arrival order.
            paintQueue.Enqueue(info);
        }

        /// <summary>
        /// 指定した座標を中心に指定した直径で汚す
        /// </summary>
        /// <param name="cx"> 中心X座標 </param>
        /// <param name="cy"> 中心Y座標 </param>
        /// <param name="power"> 与えたダメージ </param>
        /// <param name="diameter"> 直径 </param>
        /// <param name="loss"> 実際に与えるダメージ量から除く量 </param>
        /// <param name="attenuation"> ダメージを減衰させるかどうか </param>
        public void Paint(int cx, int cy, float power, int diameter, float loss, bool attenuation)
        {
            // Marks the mesh dirty so the changed gauges reach the GPU on a later Update.
            isApplyFrame = true;

            // ズーム中でなければダメージを減らす
            if (!LockOnManager.Instance.IsZoom)
            {
                // Outside zoom, the damage is multiplied by loss; for example, 20 with loss 0.5
                // becomes 10.
                power *= loss;
            }

            // PaintCircle spends part of power on the disc and passes back, through ref, what the
            // disc could not absorb; only that remainder spreads outward.
            this.PaintCircle(cx, cy, ref power, diameter);
            this.PaintSpread(cx, cy, power, attenuation);
        }

        /// <summary>
        /// 円を描く
        /// </summary>
        /// <param name="cx"> 中心X座標 </param>
        /// <param name="cy"> 中心Y座標 </param>
        /// <param name="power"> 与えたダメージ </param>
        /// <param name="diameter"> 直径 </param>
        void PaintCircle(int cx, int cy, ref float power, int diameter)
        {
            // Midpoint circle walk with radius diameter/2, so diameter 5 gives 2. Each step adds a
            // horizontal span of half-width r at rows cy ± rr, and a span of half-width rr at rows
            // cy ± r, so together they fill the disc. The HashSet removes cells that were added
            // twice.
            int cr = diameter / 2;
            int r = cr;
            int rr = 0;
            int dp = 1 - (cr << 1);
            int a = 0;
            int p = 0;
            HashSet<PixelPosition> set = new HashSet<PixelPosition>();

            /*描くための座標リストを作る*/
            while (r >= rr)
            {
                //横座標
                for (int x = cx - r; x <= cx + r; x++)
                {
                    set.Add(new PixelPosition(x, cy + rr));
                    set.Add(new PixelPosition(x, cy - rr));
                }
                // 縦座標
                for (int y = cx - rr; y <= cx + rr; y++)
                {
                    set.Add(new PixelPosition(y, cy + r));
                    set.Add(new PixelPosition(y, cy - r));
                }

                // Advances the row offset and shrinks r once the midpoint error turns positive, so
                // r and rr meet near the 45-degree point and the loop ends.
                rr++;
                p += a;
                a += 2;
                if ((p << 1) + dp > 0)
                {
                    r--;
                    p += dp;
                    dp += 2;
                }
            }

            // Damage is shared equally among all collected cells, including empty or off-grid
            // ones, and capped at the per-cell maximum. Example: power 90 over 9 cells with a
            // maximum of 5 gives 10, which is capped to 5. The full 45 is subtracted now, and any
            // cell that cannot take its share returns it.
            float damage = power / set.Count;
            if (damage > health)
            {
                damage = health;
            }
            power -= damage * set.Count;

            foreach (PixelPosition pixel in set)
            {
                // DamageLife returns the unabsorbed part, so cells that are missing, already metal
                // or have less life than the share give power back.
                power += DamageLife(pixel.x, pixel.y, damage);
            }
        }

        /// <summary>
        /// 拡散
        /// </summary>
        /// <param name="cx"> 中心X座標 </param>
        /// <param name="cy"> 中心Y座標 </param>
        /// <param name="power"> 与えたダメージ </param>
        /// <param name="attenuation"> ダメージを減衰させるかどうか </param>
        void PaintSpread(int cx, int cy, float power, bool attenuation)
        {
            // Spreads leftover power over rings of radius 1 to 63 around the center, one octant
            // step at a time, with 16 mirrored cells per step. Power is carried from cell to cell.
            // The ±1 variants also hit the ring points' horizontal neighbors.
            for (int x = 1; x < 64; x++)
            {
                int r = x;
                int d = 0 - x;
                int countY = Mathf.CeilToInt(x / Mathf.Sqrt(2.0f));

                for (int y = 0; y <= countY; y++)
                {
                    // With attenuation, each call divides the carried power by 1 + radius × 0.001,
                    // which is 1.01 at radius 10; over the 16 calls of one step that comes to
                    // about 1.01^16 ≈ 1.17.
                    float weaken = 1.0f + x * 0.001f;
                    if (!attenuation)
                    {
                        // 減衰を行わなかったら威力を変更しない。
                        weaken = 1.0f;
                    }

                    power = DamageLife(cx + y - 1, cy + r, power / weaken);
                    power = DamageLife(cx + y - 1, cy - r, power / weaken);
                    power = DamageLife(cx - y + 1, cy + r, power / weaken);
                    power = DamageLife(cx - y + 1, cy - r, power / weaken);
                    power = DamageLife(cx + r - 1, cy + y, power / weaken);
                    power = DamageLife(cx + r - 1, cy - y, power / weaken);
                    power = DamageLife(cx - r + 1, cy + y, power / weaken);
                    power = DamageLife(cx - r + 1, cy - y, power / weaken);
                    power = DamageLife(cx + y, cy + r, power / weaken);
                    power = DamageLife(cx + y, cy - r, power / weaken);
                    power = DamageLife(cx - y, cy + r, power / weaken);
                    power = DamageLife(cx - y, cy - r, power / weaken);
                    power = DamageLife(cx + r, cy + y, power / weaken);
                    power = DamageLife(cx + r, cy - y, power / weaken);
                    power = DamageLife(cx - r, cy + y, power / weaken);
                    power = DamageLife(cx - r, cy - y, power / weaken);

                    // 円の境界に沿って半径を更新する
                    d += 2 * y + 1;
                    // Midpoint update: the ring's other coordinate r steps inward once the error
                    // passes zero, using r before the decrement.
                    if (d > 0)
                    {
                        d += 2 - 2 * r--;
                    }

                    // エネミーが既に汚れていたら、関数を抜ける
                    if (MetalCount >= Count || power <= 0)
                    {
                        // Without this exit, the walk goes on up to radius 63, even past the grid,
                        // where DamageLife just hands power back.
                        return;
                    }

                }
            }
        }

        /// <summary>
        /// ダメージを与える
        /// </summary>
        /// <param name="x"> X座標 </param>
        /// <param name="y"> Y座標 </param>
        /// <param name="power"> 与えたダメージ </param>
        float DamageLife(int x, int y, float power)
        {
            // Missing cells and cells already at zero absorb nothing, which also keeps MetalCount
            // from counting a cell twice.
            if (this.IsExists(x, y) == false)
            {
                return power;
            }
            if (this.GetLife(x, y) <= 0)
            {
                return power;
            }

            // A cell takes at most its remaining life. With 3 left and 5 offered it takes 3 and
            // returns 2; with 8 left and 5 offered it takes all 5 and returns 0.
            float takeDamage = 0.0f;

            // 1度に与えられる最大ダメージを超えた場合
            if (lifes[x, y] < power)
            {
                takeDamage = lifes[x, y];
            }
            else
            {
                takeDamage = power;
            }

            lifes[x, y] -= takeDamage;
            power -= takeDamage;

            /*体力が尽きたらメタルになったピクセルの数を1つ増やす*/
            if (lifes[x, y] <= 0)
            {
                // Each cell raises MetalCount once, when it reaches zero; HealLife lowers the
                // count again when such a cell is healed.
                MetalCount++;
            }

            // The gauge is the remaining fraction of the per-cell maximum, so 0 for a metal cell.
            meshModifier.ModifyGauge(x, y, (lifes[x, y] / health));

            return power;
        }

        /// <summary>
        /// 中心から外側に向かって回復する
        /// </summary>
        /// <param name="power"> 回復量 </param>
        public void Heal(float power)
        {

            // The sound plays on every call through AudioManager, even if nothing ends up being
            // healed.
            SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_ene_heel_01");
            isApplyFrame = true;

            // Heals around the texture center. The loop variable diameter is used as the radius
            // cr, from 4 up to Width − 1. Each pass runs the same midpoint walk as PaintCircle and
            // fills a whole disc of that radius, so the first pass covers the center and later
            // passes reach further out, skipping cells that are already full.
            int cx = Width / 2;
            int cy = Height / 2;
            for (int diameter = 4; diameter < Width; diameter++)
            {
                int cr = diameter;
                int r = 0;
                int dp = 1 - (cr << 1);
                int a = 0;
                int p = 0;
                while (cr >= r)
                {
                    for (int x = cx - cr; x <= cx + cr; x++)
                    {
                        power = HealLife(x, cy + r, power);
                        power = HealLife(x, cy - r, power);
                    }
                    for (int y = cx - r; y <= cx + r; y++)
                    {
                        power = HealLife(y, cy + cr, power);
                        power = HealLife(y, cy - cr, power);
                    }

                    // 回復量が尽きたら、関数を抜ける
                    if (power <= 0f)
                    {
                        // Leftover power after the last disc is dropped, since Heal returns
                        // nothing.
                        return;
                    }

                    r++;
                    p += a;
                    a += 2;
                    if ((p << 1) + dp > 0)
                    {
                        cr--;
                        p += dp;
                        dp += 2;
                    }
                }
            }
        }

        /// <summary>
        /// 回復する
        /// </summary>
        /// <param name="x"> X座標 </param>
        /// <param name="y"> Y座標 </param>
        /// <param name="power"> 回復量 </param>
        float HealLife(int x, int y, float power)
        {
            // Skips cells outside the shape and cells already at the per-cell maximum.
            if (!this.IsExists(x, y))
            {
                return power;
            }
            if (this.GetLife(x, y) >= health)
            {
                return power;
            }

            /*メタルになっているピクセルを回復したらメタルのカウントを1つ減らす*/
            if (lifes[x, y] <= 0 && power > 0)
                MetalCount--;

            // A metal cell leaves MetalCount as soon as any healing reaches it. The amount healed
            // is at most the missing life: with 1 of 5 left and 10 offered, it heals 4 and returns
            // 6.
            float heal = 0;

            // 1度に与えられる最大Healを超えた場合
            if (health - lifes[x, y] < power)
            {
                heal = health - lifes[x, y];
            }
            else
            {
                heal = power;
            }

            lifes[x, y] += heal;
            power -= heal;

            // The gauge goes back up with the life; a fully healed cell shows 1.
            meshModifier.ModifyGauge(x, y, (lifes[x, y] / health));

            return power;
        }

        #endregion
    }
}
