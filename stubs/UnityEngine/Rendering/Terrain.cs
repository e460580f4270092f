// Stand-in for Unity's Terrain and TerrainData: a height field (normalised 0..1, scaled by size.y) with bilinear
// height, gradient normals and steepness, plus the splat alpha maps. Nothing is drawn.
using System;

namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
    }

    public class TerrainData : Object
    {
        float[,] heights;
        float[,,] alphas;

        // Set up as the editor would: a square height map of the given resolution spanning size (width, height,
        // length), and square alpha maps whose first layer starts fully painted.
        public TerrainData(int heightmapResolution, Vector3 size, int alphamapResolution, int alphamapLayers)
        {
            heights = new float[heightmapResolution, heightmapResolution];
            alphas = new float[alphamapResolution, alphamapResolution, alphamapLayers];
            if (alphamapLayers > 0)
                for (int y = 0; y < alphamapResolution; y++)
                    for (int x = 0; x < alphamapResolution; x++)
                        alphas[y, x, 0] = 1f;
            this.size = size;
        }

        public Vector3 size { get; set; }
        public int heightmapWidth => heights.GetLength(1);
        public int heightmapHeight => heights.GetLength(0);
        public Vector3 heightmapScale => new Vector3(size.x / (heightmapWidth - 1), size.y, size.z / (heightmapHeight - 1));
        public int alphamapWidth => alphas.GetLength(1);
        public int alphamapHeight => alphas.GetLength(0);
        public int alphamapLayers => alphas.GetLength(2);

        // A block of normalised heights indexed [y, x].
        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            float[,] r = new float[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    r[y, x] = heights[yBase + y, xBase + x];
            return r;
        }

        public void SetHeights(int xBase, int yBase, float[,] values)
        {
            for (int y = 0; y < values.GetLength(0); y++)
                for (int x = 0; x < values.GetLength(1); x++)
                    heights[yBase + y, xBase + x] = Mathf.Clamp01(values[y, x]);
        }

        // The height in world units of a sample, clamped to the map.
        public float GetHeight(int x, int y) =>
            heights[Math.Clamp(y, 0, heightmapHeight - 1), Math.Clamp(x, 0, heightmapWidth - 1)] * size.y;

        // Bilinear height in world units at normalised (u along x, v along z).
        public float GetInterpolatedHeight(float x, float y)
        {
            float fx = Mathf.Clamp01(x) * (heightmapWidth - 1), fy = Mathf.Clamp01(y) * (heightmapHeight - 1);
            int x0 = Math.Min((int)fx, heightmapWidth - 2), y0 = Math.Min((int)fy, heightmapHeight - 2);
            float tx = fx - x0, ty = fy - y0;
            float a = heights[y0, x0] + (heights[y0, x0 + 1] - heights[y0, x0]) * tx;
            float b = heights[y0 + 1, x0] + (heights[y0 + 1, x0 + 1] - heights[y0 + 1, x0]) * tx;
            return (a + (b - a) * ty) * size.y;
        }

        // The surface normal from the height gradient across one sample either side (one-sided at the edges).
        public Vector3 GetInterpolatedNormal(float x, float y)
        {
            float du = 1f / (heightmapWidth - 1), dv = 1f / (heightmapHeight - 1);
            float x0 = Mathf.Max(x - du, 0f), x1 = Mathf.Min(x + du, 1f), y0 = Mathf.Max(y - dv, 0f), y1 = Mathf.Min(y + dv, 1f);
            float dx = (GetInterpolatedHeight(x1, y) - GetInterpolatedHeight(x0, y)) / ((x1 - x0) * size.x);
            float dz = (GetInterpolatedHeight(x, y1) - GetInterpolatedHeight(x, y0)) / ((y1 - y0) * size.z);
            return new Vector3(-dx, 1f, -dz).normalized;
        }

        // The slope in degrees from horizontal.
        public float GetSteepness(float x, float y) => Vector3.Angle(GetInterpolatedNormal(x, y), Vector3.up);

        // A block of layer weights indexed [y, x, layer].
        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            float[,,] r = new float[height, width, alphamapLayers];
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    for (int l = 0; l < alphamapLayers; l++)
                        r[j, i, l] = alphas[y + j, x + i, l];
            return r;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            for (int j = 0; j < map.GetLength(0); j++)
                for (int i = 0; i < map.GetLength(1); i++)
                    for (int l = 0; l < alphamapLayers; l++)
                        alphas[y + j, x + i, l] = map[j, i, l];
        }
    }
}
