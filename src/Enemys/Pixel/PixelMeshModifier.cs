/*
 * Builds and updates one Mesh holding a 48x48 grid of cubes, with eight vertices and 36 triangle
 * indices per cell, for PixelManager to draw. GenerateMesh allocates the per-vertex arrays, fixes
 * triangles, UVs and each vertex's cell coordinates once, and installs the mesh. The Modify
 * methods then edit the cached arrays for one cell, and nothing reaches the GPU until Apply copies
 * vertices, gauge and colors into the mesh. GenerateMesh must run before any other call, because
 * the arrays are null until then.
 */
using UnityEngine;

namespace Metal.Enemys.Pixel
{
    /// <summary>
    /// ピクセルのメッシュを修正するクラス
    /// </summary>
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class PixelMeshModifier : MonoBehaviour
    {
        /// <summary>
        /// 48 × 48 × 8 = 18,432 vertices, which stays under the 65,535 limit of Unity's default
        /// 16-bit index format, so the whole grid fits in one mesh.
        /// </summary>
        private static readonly int VERTEX_COUNT = PixelManager.LIMIT_PIXEL_WIDTH * PixelManager.LIMIT_PIXEL_HEIGHT * 8;

        /// <summary>
        /// 36 indices per cell make 12 triangles, two for each of the six cube faces, for 82,944 in
        /// total.
        /// </summary>
        private static readonly int TRIANGLES_COUNT = PixelManager.LIMIT_PIXEL_WIDTH * PixelManager.LIMIT_PIXEL_HEIGHT * 36;

        #region 変数

        /// <summary> メッシュフィルター </summary>
        private MeshFilter meshFilter;

        /// <summary> メッシュレンダラー </summary>
        private MeshRenderer meshRenderer;

        /// <summary> メッシュ </summary>
        private Mesh mesh;

        /// <summary> 頂点位置リスト </summary>
        private Vector3[] vertices;

        /// <summary> UVリスト </summary>
        private Vector2[] uv;

        /// <summary> インデックスリスト </summary>
        private Vector2[] index;

        /// <summary> ゲージリスト </summary>
        private Vector2[] gauge;

        /// <summary> 三角形リスト </summary>
        private int[] triangles;

        /// <summary> 色リスト </summary>
        private Color[] colors;

        #endregion

        #region プロパティ

        /// <summary> メッシュフィルター </summary>
        private MeshFilter MeshFilter
        {
            // Cached after the first lookup; RequireComponent ensures a MeshFilter and a
            // MeshRenderer exist on this object.
            get
            {
                if (meshFilter == null)
                {
                    meshFilter = GetComponent<MeshFilter>();
                }
                return meshFilter;
            }
        }

        /// <summary> メッシュレンダラー </summary>
        private MeshRenderer MeshRenderer
        {
            get
            {
                if (meshRenderer == null)
                {
                    meshRenderer = GetComponent<MeshRenderer>();
                }
                return meshRenderer;
            }
        }

        #endregion


        /// <summary>
        /// メッシュを生成する
        /// </summary>
        public void GenerateMesh()
        {
            // The new Mesh is assigned through MeshFilter.mesh, and MarkDynamic hints that its
            // buffers change often, as Apply re-uploads them.
            mesh = new Mesh();
            MeshFilter.mesh = mesh;
            mesh.MarkDynamic();

            // 初期化する
            vertices = new Vector3[VERTEX_COUNT];
            uv = new Vector2[VERTEX_COUNT];
            index = new Vector2[VERTEX_COUNT];
            gauge = new Vector2[VERTEX_COUNT];
            triangles = new int[TRIANGLES_COUNT];
            colors = new Color[VERTEX_COUNT];


            // Only topology, UVs and cell coordinates are fixed per cell here. Vertices stay at
            // zero, which collapses every cube until ModifyScale runs; colors and gauge start at
            // their defaults.
            for (int x = 0; x < PixelManager.LIMIT_PIXEL_WIDTH; x++)
            {
                for (int y = 0; y < PixelManager.LIMIT_PIXEL_HEIGHT; y++)
                {
                    ModifyTriangle(x, y);
                    ModifyUV(x, y);
                    ModifyIndex(x, y);
                }
            }

            // Order matters: Unity rejects triangle indices beyond the current vertex count, so
            // vertices must be set through Apply before triangles are assigned.
            Apply();
            mesh.uv = uv;
            // uv2 carries each vertex's (x, y) cell coordinates and uv3, set in Apply, carries the
            // gauge, both for the material's shader to read.
            mesh.uv2 = index;
            mesh.triangles = triangles;
            // Fixed bounds cover the whole 48x48 grid, rows upward from the origin and both cube
            // layers, so culling never needs recomputing as cubes change size.
            mesh.bounds = new Bounds(new Vector3(0.0f, (PixelManager.LIMIT_PIXEL_HEIGHT - 1) / 2.0f, 0.5f), new Vector3(PixelManager.LIMIT_PIXEL_WIDTH, PixelManager.LIMIT_PIXEL_HEIGHT, 2.0f));
            MeshRenderer.sortingLayerName = "Enemy";
        }

        /// <summary>
        /// メッシュを更新する
        /// </summary>
        public void Apply()
        {
            // The full arrays are copied on every call, which is why PixelManager batches edits
            // and calls this from Update at most once every five frames.
            mesh.vertices = vertices;
            mesh.uv3 = gauge;
            mesh.colors = colors;
        }

        /// <summary>
        /// サイズを更新する
        /// </summary>
        /// <param name="width"> 横幅 </param>
        /// <param name="height"> 高さ </param>
        public void SetSize(int width, int height)
        {
            // Reading Renderer.material gives this renderer its own material instance, so these
            // values only affect this object.
            MeshRenderer.material.SetVector("_Size", new Vector4(width, height, 0.0f, 0.0f));
        }

        /// <summary>
        /// 錆TEXを更新する
        /// </summary>
        /// <param name="texture"> テクスチャ </param>
        public void SetMetalTexture(Texture texture)
        {
            MeshRenderer.material.SetTexture("_MetalTex", texture);
        }

        /// <summary>
        /// アルファを変更する
        /// </summary>
        /// <param name="alpha"> 透過度 </param>
        public void SetAlpha(float alpha)
        {
            MeshRenderer.material.SetFloat("_Alpha", alpha);
        }

        /// <summary>
        /// スケールを変更する
        /// </summary>
        /// <param name="x"> X座標 </param>
        /// <param name="y"> Y座標 </param>
        /// <param name="z"> Z座標 </param>
        /// <param name="width"> テクスチャの幅 </param>
        /// <param name="scale"> スケール </param>
        public void ModifyScale(int x, int y, int z, int width, float scale)
        {

            // Each cell owns eight consecutive vertices starting at (x + y × 48) × 8; for example,
            // cell (2, 1) starts at 400. The z argument only moves the cube's depth and does not
            // select a different vertex block.
            int indexOfVertices = (x + y * PixelManager.LIMIT_PIXEL_WIDTH) * 8;
            // Centers the texture width on the origin, matching WorldToPixelPosition: width 32
            // puts cell 0 at x −15.5 and cell 31 at 15.5. Scale 0 collapses all eight corners onto
            // this point, which hides the cube.
            Vector3 offset = new Vector3(x - (width / 2.0f - 0.5f), y, z);
            // Corner order is what ModifyTriangle indexes: 0 is (+,+,+), 1 (+,+,−), 2 (+,−,+), 3
            // (−,+,+), 4 (+,−,−), 5 (−,+,−), 6 (−,−,+) and 7 (−,−,−).
            vertices[indexOfVertices] = GetVector3(0.5f, 0.5f, 0.5f) * scale + offset;
            vertices[indexOfVertices + 1] = GetVector3(0.5f, 0.5f, -0.5f) * scale + offset;
            vertices[indexOfVertices + 2] = GetVector3(0.5f, -0.5f, 0.5f) * scale + offset;
            vertices[indexOfVertices + 3] = GetVector3(-0.5f, 0.5f, 0.5f) * scale + offset;
            vertices[indexOfVertices + 4] = GetVector3(0.5f, -0.5f, -0.5f) * scale + offset;
            vertices[indexOfVertices + 5] = GetVector3(-0.5f, 0.5f, -0.5f) * scale + offset;
            vertices[indexOfVertices + 6] = GetVector3(-0.5f, -0.5f, 0.5f) * scale + offset;
            vertices[indexOfVertices + 7] = GetVector3(-0.5f, -0.5f, -0.5f) * scale + offset;
        }

        /// <summary>
        /// Vector3の取得
        /// </summary>
        /// <param name="x"> X座標 </param>
        /// <param name="y"> Y座標 </param>
        /// <param name="z"> Z座標 </param>
        /// <returns> ベクター </returns>
        public Vector3 GetVector3(float x, float y, float z)
        {
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// ゲージを更新する
        /// </summary>
        /// <param name="x"> X座標 </param>
        /// <param name="y"> Y座標 </param>
        /// <param name="ratio"> 割合 </param>
        public void ModifyGauge(int x, int y, float ratio)
        {
            // Writes the same ratio into both components of all eight vertices so the whole cube
            // reads one value; PixelManager passes remaining life over the per-cell maximum, from
            // 0 to 1.
            int indexOfVertices = (x + y * PixelManager.LIMIT_PIXEL_WIDTH) * 8;
            gauge[indexOfVertices] = new Vector2(ratio, ratio);
            gauge[indexOfVertices + 1] = new Vector2(ratio, ratio);
            gauge[indexOfVertices + 2] = new Vector2(ratio, ratio);
            gauge[indexOfVertices + 3] = new Vector2(ratio, ratio);
            gauge[indexOfVertices + 4] = new Vector2(ratio, ratio);
            gauge[indexOfVertices + 5] = new Vector2(ratio, ratio);
            gauge[indexOfVertices + 6] = new Vector2(ratio, ratio);
            gauge[indexOfVertices + 7] = new Vector2(ratio, ratio);
        }

        /// <summary>
        /// インデックスを更新する
        /// </summary>
        /// <param name="x"> X座標 </param>
        /// <param name="y"> Y座標 </param>
        private void ModifyIndex(int x, int y)
        {
            // Set only from GenerateMesh, so every vertex of a cube carries that cell's grid
            // coordinates.
            int indexOfVertices = (x + y * PixelManager.LIMIT_PIXEL_WIDTH) * 8;
            index[indexOfVertices] = new Vector2(x, y);
            index[indexOfVertices + 1] = new Vector2(x, y);
            index[indexOfVertices + 2] = new Vector2(x, y);
            index[indexOfVertices + 3] = new Vector2(x, y);
            index[indexOfVertices + 4] = new Vector2(x, y);
            index[indexOfVertices + 5] = new Vector2(x, y);
            index[indexOfVertices + 6] = new Vector2(x, y);
            index[indexOfVertices + 7] = new Vector2(x, y);
        }

        /// <summary>
        /// カラーを更新する
        /// </summary>
        /// <param name="x"> X座標 </param>
        /// <param name="y"> Y座標 </param>
        /// <param name="color"> 色 </param>
        public void ModifyColor(int x, int y, Color color)
        {
            // The whole cube gets one color, which is uploaded on the next Apply.
            int indexOfVertices = (x + y * PixelManager.LIMIT_PIXEL_WIDTH) * 8;
            colors[indexOfVertices] = color;
            colors[indexOfVertices + 1] = color;
            colors[indexOfVertices + 2] = color;
            colors[indexOfVertices + 3] = color;
            colors[indexOfVertices + 4] = color;
            colors[indexOfVertices + 5] = color;
            colors[indexOfVertices + 6] = color;
            colors[indexOfVertices + 7] = color;
        }

        /// <summary>
        /// UVを変更
        /// </summary>
        /// <param name="x"> X座標 </param>
        /// <param name="y"> Y座標 </param>
        private void ModifyUV(int x, int y)
        {
            // The eight corners are shared by three faces each, so every face sees whichever of
            // these fixed UVs its corners carry.
            int indexOfVertices = (x + y * PixelManager.LIMIT_PIXEL_WIDTH) * 8;
            uv[indexOfVertices] = new Vector2(0, 1);
            uv[indexOfVertices + 1] = new Vector2(1, 1);
            uv[indexOfVertices + 2] = new Vector2(0, 0);
            uv[indexOfVertices + 3] = new Vector2(1, 1);
            uv[indexOfVertices + 4] = new Vector2(1, 0);
            uv[indexOfVertices + 5] = new Vector2(0, 1);
            uv[indexOfVertices + 6] = new Vector2(1, 0);
            uv[indexOfVertices + 7] = new Vector2(0, 0);
        }

        /// <summary>
        /// 三角形を編集する
        /// </summary>
        /// <param name="x"> X座標 </param>
        /// <param name="y"> Y座標 </param>
        private void ModifyTriangle(int x, int y)
        {
            // Indices are offset by the cell's first vertex. Each run of six forms one face from
            // two triangles, in the order z −0.5, x +0.5, x −0.5, y +0.5, y −0.5, z +0.5. Their
            // winding decides which side faces outward, so reordering any triple can flip a face.
            int indexOfVertices = (x + y * PixelManager.LIMIT_PIXEL_WIDTH) * 8;
            int indexOfTriangle = (x + y * PixelManager.LIMIT_PIXEL_WIDTH) * 36;
            triangles[indexOfTriangle] = 4 + indexOfVertices;
            triangles[indexOfTriangle + 1] = 5 + indexOfVertices;
            triangles[indexOfTriangle + 2] = 1 + indexOfVertices;
            triangles[indexOfTriangle + 3] = 5 + indexOfVertices;
            triangles[indexOfTriangle + 4] = 4 + indexOfVertices;
            triangles[indexOfTriangle + 5] = 7 + indexOfVertices;
            triangles[indexOfTriangle + 6] = 2 + indexOfVertices;
            triangles[indexOfTriangle + 7] = 1 + indexOfVertices;
            triangles[indexOfTriangle + 8] = 0 + indexOfVertices;
            triangles[indexOfTriangle + 9] = 1 + indexOfVertices;
            triangles[indexOfTriangle + 10] = 2 + indexOfVertices;
            triangles[indexOfTriangle + 11] = 4 + indexOfVertices;
            triangles[indexOfTriangle + 12] = 7 + indexOfVertices;
            triangles[indexOfTriangle + 13] = 3 + indexOfVertices;
            triangles[indexOfTriangle + 14] = 5 + indexOfVertices;
            triangles[indexOfTriangle + 15] = 3 + indexOfVertices;
            triangles[indexOfTriangle + 16] = 7 + indexOfVertices;
            triangles[indexOfTriangle + 17] = 6 + indexOfVertices;
            triangles[indexOfTriangle + 18] = 3 + indexOfVertices;
            triangles[indexOfTriangle + 19] = 1 + indexOfVertices;
            triangles[indexOfTriangle + 20] = 5 + indexOfVertices;
            triangles[indexOfTriangle + 21] = 1 + indexOfVertices;
            triangles[indexOfTriangle + 22] = 3 + indexOfVertices;
            triangles[indexOfTriangle + 23] = 0 + indexOfVertices;
            triangles[indexOfTriangle + 24] = 7 + indexOfVertices;
            triangles[indexOfTriangle + 25] = 2 + indexOfVertices;
            triangles[indexOfTriangle + 26] = 6 + indexOfVertices;
            triangles[indexOfTriangle + 27] = 2 + indexOfVertices;
            triangles[indexOfTriangle + 28] = 7 + indexOfVertices;
            triangles[indexOfTriangle + 29] = 4 + indexOfVertices;
            triangles[indexOfTriangle + 30] = 6 + indexOfVertices;
            triangles[indexOfTriangle + 31] = 0 + indexOfVertices;
            triangles[indexOfTriangle + 32] = 3 + indexOfVertices;
            triangles[indexOfTriangle + 33] = 0 + indexOfVertices;
            triangles[indexOfTriangle + 34] = 6 + indexOfVertices;
            triangles[indexOfTriangle + 35] = 2 + indexOfVertices;
        }
    }
}
