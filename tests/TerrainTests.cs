/*
 * Checks the terrain through scene objects found after loading a fresh World per test: the chunk
 * grid and its scattered grass, trees, rocks and clouds, grass shown only near the camera on a
 * joining client, the heightmap written as a PNG, a cliff registered with the terrain and given
 * world-based UVs, and craters painted into the alphamap. Each test drives its World with Do
 * commands and asserts on the resulting objects, meshes and textures.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// I1, I2, J2, J3: the terrain of the "build" scene, and of the play scenes.
public class TerrainTests
{
    [Fact]
    public void BuildSceneMakesChunksWithScatter()
    {
        World w = new World("build");
        LayerCake lc = World.Find<LayerCake>("Terrain");
        Assert.Equal(256, lc.chunks.Length);
        // Chunk "Chunk a, b" sits at index a * 16 + b: 3 * 16 + 5 = 53.
        Assert.Equal("Chunk 3, 5", lc.chunks[5 + 3 * 16].name);
        // 17 x 17 samples a chunk, every 4th for the LOD child, plus the skirts.
        Assert.True(lc.chunks[0].GetComponent<MeshFilter>().sharedMesh.vertices.Length > 17 * 17);
        int lod = lc.chunks[0].transform.GetChild(0).GetComponent<MeshFilter>().sharedMesh.vertices.Length;
        // The LOD mesh must exceed a bare 5 x 5 grid yet stay within the full 17 x 17 sample
        // count, 26 to 289 vertices.
        Assert.InRange(lod, 5 * 5 + 1, 17 * 17);
        Assert.Contains(lc.terrainTex.GetPixels(), c => c.g > 0.2f && c.a == 1);
        Assert.NotNull(Player.Find("Grass Container"));
        // Sums the children of one scatter container over all 256 chunks.
        int Count(System.Func<CakeChunk, GameObject> part) => lc.chunks.Sum(c => part(c).transform.childCount);
        Assert.True(Count(c => c.grass) > 0 && Count(c => c.trees) > 0 && Count(c => c.rocks) > 0 && Count(c => c.clouds) > 0);
    }

    [Fact]
    public void ADeathmatchClientBuildsTheTerrainWithGrassAroundTheCamera()
    {
        World w = new World("multiplayerLobby");
        w.Do("type IP_Field 10.0.0.1", "click Join", "load deathmatch");
        LayerCake lc = GMData.GMDataScript.lc;
        Assert.Equal(256, lc.chunks.Length);
        // Update shows grass only in the 5 x 5 cells around the camera (cell 8, 8 for the origin).
        Assert.Equal(25, lc.chunks.Count(c => c.grass.activeSelf));
        // Index 8 * 16 + 8 = 136, the cell holding the origin.
        Assert.True(lc.chunks[8 * 16 + 8].grass.activeSelf);
        Assert.False(lc.chunks[0].grass.activeSelf);
    }

    [Fact]
    public void HeightmapExportWritesAPng()
    {
        World w = new World("build");
        w.Do("call Terrain LayerCake ExportToHM");
        byte[] png = File.ReadAllBytes(Path.Combine(Application.dataPath, "prefabs/battle/scenery/Terrains/buildHeights.png"));
        // In a PNG, bytes 16 to 19 hold the image width as a big-endian integer; 257 is expected
        // here.
        Assert.Equal(257, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
    }

    [Fact]
    public void CliffRegistersOnceAndMoldsToWorldUVs()
    {
        World w = new World("build");
        // Register runs twice so the Single below shows a repeat does not add the cliff again.
        w.Do("call Cliff AutoCliff Register", "call Cliff AutoCliff Register", "call Cliff AutoCliff Mold");
        LayerCake lc = World.Find<LayerCake>("Terrain");
        AutoCliff cliff = World.Find<AutoCliff>("Cliff");
        Assert.Single(lc.Cliffs);
        Assert.Same(lc.cliffContainer, cliff.transform.parent);
        Mesh m = cliff.mf.sharedMesh;
        Vector3 p = cliff.transform.TransformPoint(m.vertices[6]);
        // World x and z shifted by 512 and divided by 1024: a point at the world origin maps to
        // (0.5, 0.5).
        Assert.Equal(new Vector2((p.x + 512) / 1024, (p.z + 512) / 1024), m.uv[6]);
        Assert.Equal(2, m.subMeshCount);
        Assert.NotNull(cliff.GetComponent<MeshCollider>());
        Assert.True(cliff.gameObject.isStatic);
    }

    [Fact]
    public void CraterIsPaintedOnlyAtGroundLevel()
    {
        World w = new World("build");
        terrainDeformer td = World.Find<terrainDeformer>("Terrain");
        TerrainData data = World.Find<Terrain>("Terrain").terrainData;
        // The alpha texel under (0, 0): the terrain's corner is at -512 and 256 texels span 1024.
        float[,,] before = data.GetAlphamaps(128, 128, 1, 1);
        // Five units above the ground the impact is refused and alpha layer 1 stays unchanged.
        Assert.False(td.addToQueue(deformation.newDefo(new Vector3(0, data.GetHeight(128, 128) + 5, 0), 8)));
        w.Do("frames 2");
        Assert.Equal(before[0, 0, 1], data.GetAlphamaps(128, 128, 1, 1)[0, 0, 1]);

        Assert.True(td.addToQueue(deformation.newDefo(new Vector3(0, data.GetHeight(128, 128), 0), 8)));
        w.Do("frames 2");
        Assert.Equal(1f, data.GetAlphamaps(128, 128, 1, 1)[0, 0, 1]);
        Assert.True(Player.Find("Dirt Splash(Clone)").GetComponent<ParticleSystem>().particleCount > 0);
        // A crater at the terrain's corner is painted just inside it, and the next impact after it too.
        Assert.True(td.addToQueue(deformation.newDefo(new Vector3(511, data.GetHeight(256, 256), 511), 8)));
        Assert.True(td.addToQueue(deformation.newDefo(new Vector3(100, data.GetHeight(153, 153), 100), 8)));
        // Two impacts are queued, so the test waits longer than the two frames used above.
        w.Do("wait 0.1");
        // Texel 255 is the last one along each axis of the 256 x 256 alphamap.
        Assert.Equal(1f, data.GetAlphamaps(255, 255, 1, 1)[0, 0, 1]);
        Assert.Equal(1f, data.GetAlphamaps(153, 153, 1, 1)[0, 0, 1]);
    }
}
