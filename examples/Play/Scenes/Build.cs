// Scene "build": the terrain (LayerCake builds its chunks at Start in this scene), CraterManager and a cliff for
// AutoCliff. The terrain, which the play scenes carry too, has LayerCake and the crater painter terrainDeformer; its
// corner sits at (-512, 0, -512) as the scripts assume; 16 x 16 chunks over a 257-sample height map. The terrain
// texture is 2048 wide, as ColorizeMesh assumes, and 128 rows tall to keep the build quick.
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Builds the scene in a fixed order: a camera tagged MainCamera 120 units above the origin,
    /// then the terrain with its LayerCake, a CraterManager given that same LayerCake, and finally
    /// a cliff that AutoCliff starts from a box mesh.
    /// </summary>
    static void Build()
    {
        Camera cam = Add<Camera>("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 120, 0);

        LayerCake lc = LayerCakeTerrain();
        // The terrain must exist before this line, because CraterManager is handed the LayerCake
        // that LayerCakeTerrain just returned.
        Add<CraterManager>("CraterManager").lc = lc;

        GameObject cliff = Obj("Cliff", null, typeof(MeshFilter), typeof(MeshRenderer));
        cliff.transform.position = new Vector3(100, 40, 100);
        cliff.transform.localScale = new Vector3(20, 30, 20);
        AutoCliff ac = cliff.AddComponent<AutoCliff>();
        ac.mf = cliff.GetComponent<MeshFilter>();
        ac.startMesh = Box();
        // startMesh and the mesh the filter shows are the same Box instance, and mf is the cliff's
        // own MeshFilter.
        ac.mf.sharedMesh = ac.startMesh;
    }

    static LayerCake LayerCakeTerrain()
    {
        // The 257 matches the 257 x 257 height array below, and the 1024 extent placed at x and z
        // of -512 spans -512 to 512.
        TerrainData data = new TerrainData(257, new Vector3(1024, 100, 1024), 256, 3);
        float[,] h = new float[257, 257];
        for (int y = 0; y < 257; y++)
            for (int x = 0; x < 257; x++)
                h[y, x] = 0.1f + 0.3f * Mathf.PerlinNoise(x / 40f, y / 40f) + 0.2f * Mathf.Clamp01((x - 150) / 60f);
        // An offset of 0, 0 writes the whole array into the data.
        data.SetHeights(0, 0, h);
        GameObject terrain = Obj("Terrain", null, typeof(Terrain), typeof(TerrainCollider));
        terrain.tag = "terrain";
        terrain.transform.position = new Vector3(-512, 0, -512);
        terrain.GetComponent<Terrain>().terrainData = data;

        LayerCake lc = terrain.AddComponent<LayerCake>();
        lc.terr = terrain.GetComponent<Terrain>();
        // Chunks, trees and cliffs each get a new root object as their container.
        lc.chunkContainer = Obj("Chunks").transform;
        lc.treeContainer = Obj("Trees").transform;
        lc.cliffContainer = Obj("Cliffs").transform;
        lc.Cliffs = new System.Collections.Generic.List<GameObject>();
        lc.chunkCt = 16;
        lc.scale = 1;
        lc.dummyChunk = ChunkPrefab();
        lc.terrainMaterial = new Material("Terrain");
        lc.terrainTex = new Texture2D(2048, 128);
        lc.overallGrad = Fade(new Color(0.3f, 0.5f, 0.2f), new Color(0.9f, 0.9f, 0.9f));
        lc.rockG1 = Fade(new Color(0.4f, 0.35f, 0.3f), new Color(0.6f, 0.6f, 0.6f));
        // Ramp keys make straight lines, so this curve runs from 0 to 1, and the density curves
        // below stay flat at 0.2 and 0.1.
        lc.blendCurve = Ramp(0, 1);
        lc.steepBlend = 40;
        lc.grassCutoff = 30;
        lc.grassNoiseScale = 8;
        lc.grassDensityCurve = Ramp(0.2f, 0.2f);
        lc.treeDensityCurve = Ramp(0.1f, 0.1f);
        lc.rockDensity = 0.05f;
        lc.grassArray = new[] { Scenery("Grass", typeof(SpriteRenderer), typeof(GrassBlade)) };
        // Scenery only adds components, so the blade's renderer reference is wired here on the
        // prefab itself.
        lc.grassArray[0].GetComponent<GrassBlade>().sr = lc.grassArray[0].GetComponent<SpriteRenderer>();
        lc.trees = new[] { Scenery("Tree", typeof(MeshRenderer)) };
        lc.rocks = new[] { Scenery("Rock", typeof(MeshRenderer)) };
        lc.hmName = "buildHeights";
        // These cloud fields are private, so they go through reflection.
        Set(lc, "cloud", Scenery("Cloud", typeof(MeshRenderer)));
        Set(lc, "cloudDensity", 0.05f);
        Set(lc, "cloudHeight", 180f);
        Set(lc, "cloudNoiseScale", 4f);
        Set(lc, "cloudCoverage", 0.5f);

        terrainDeformer td = terrain.AddComponent<terrainDeformer>();
        td.dirtSplash = Effect("Dirt Splash");
        td.deformAudio = Host.Prefab("Impact Sound", g => g.AddComponent<AudioSource>());
        td.doNotDeform = 2;
        return lc;
    }

    // A terrain chunk: CakeChunk with its mesh, LOD group, LOD child (child 0) and scatter containers.
    static GameObject ChunkPrefab()
    {
        return Host.Prefab("Chunk", g =>
        {
            g.AddComponent<MeshFilter>();
            Renderer full = g.AddComponent<MeshRenderer>();
            GameObject lod = Obj("LOD", g.transform, typeof(MeshFilter), typeof(MeshRenderer));
            // The full renderer draws until the chunk falls below 0.25 of screen height, the LOD
            // child's renderer draws down to 0.05, and below that the group draws nothing.
            g.AddComponent<LODGroup>().SetLODs(new[] { new LOD(0.25f, new[] { full }), new LOD(0.05f, new Renderer[] { lod.GetComponent<Renderer>() }) });
            CakeChunk c = g.AddComponent<CakeChunk>();
            // The chunk's r is the full-detail renderer, not the LOD child's.
            c.r = full;
            c.grass = Obj("Grass", g.transform);
            c.trees = Obj("Trees", g.transform);
            c.rocks = Obj("Rocks", g.transform);
            c.clouds = Obj("Clouds", g.transform);
        });
    }

    static GameObject Scenery(string name, params System.Type[] components)
    {
        return Host.Prefab(name, g =>
        {
            // Components are added in the order given, and none of them is configured.
            foreach (System.Type t in components)
                g.AddComponent(t);
        });
    }

    static Gradient Fade(Color from, Color to)
    {
        Gradient g = new Gradient();
        // Alpha is 1 at both ends, so only the colour fades.
        g.SetKeys(new[] { new GradientColorKey(from, 0), new GradientColorKey(to, 1) }, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
        return g;
    }

    static AnimationCurve Ramp(float from, float to)
    {
        // Both tangents equal to minus from, so the curve is linear: Ramp(0, 1) gives 0.5 at time
        // 0.5.
        return new AnimationCurve(new Keyframe(0, from, to - from, to - from), new Keyframe(1, to, to - from, to - from));
    }

    // Sets an inspector field the script keeps private ([SerializeField]).
    static void Set(object target, string field, object value)
    {
        // GetField returns null for an unknown name, so a misspelt field ends in a
        // NullReferenceException.
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
            .SetValue(target, value);
    }

    // A unit cube placeholder with its sides in submesh 0 and its top and bottom in submesh 1.
    static Mesh Box()
    {
        Mesh m = new Mesh();
        // Vertices 0 to 3 form the z = -0.5 face and vertices 4 to 7 the z = +0.5 face.
        m.vertices = new[]
        {
            new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, -0.5f), new Vector3(-0.5f, 0.5f, -0.5f),
            new Vector3(-0.5f, -0.5f, 0.5f), new Vector3(0.5f, -0.5f, 0.5f), new Vector3(0.5f, 0.5f, 0.5f), new Vector3(-0.5f, 0.5f, 0.5f)
        };
        m.subMeshCount = 2;
        // These eight triangles cover the -z, +x, +z and -x faces.
        m.SetTriangles(new[] { 0, 2, 1, 0, 3, 2, 1, 6, 5, 1, 2, 6, 5, 7, 4, 5, 6, 7, 4, 3, 0, 4, 7, 3 }, 0);
        // These are the top (vertices 2, 3, 6, 7) and the bottom (0, 1, 4, 5).
        m.SetTriangles(new[] { 3, 6, 2, 3, 7, 6, 0, 1, 5, 0, 5, 4 }, 1);
        // All faces share the eight corner vertices, so the recalculated normals are averaged
        // across the corners.
        m.RecalculateNormals();
        return m;
    }
}
