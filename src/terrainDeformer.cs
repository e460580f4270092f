/*
 * Turns impact points into terrain damage. addToQueue accepts an impact only when it sits at most
 * a quarter meter above the heightmap height. A coroutine pops one queued impact per physics step
 * and passes it to DestroyTerrain, which plays a sound and paints a circle of the splat map with
 * one texture while emitting dirt particles. Height and alpha snapshots taken in Start act as a
 * floor for height carving and, in debug builds, restore the textures on quit or destroy. Texels
 * where the protected layer weighs 0.1 or more are left unchanged, and a small xorshift generator
 * adds noise to crater depth.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class terrainDeformer : MonoBehaviour
{
    public GameObject dirtSplash;
    /// <summary>
    /// Alpha layer that protects ground: a texel where this layer weighs 0.1 or more is skipped.
    /// </summary>
    public int doNotDeform;
    public GameObject deformAudio;
    private Terrain terr;

    private int hmWidth, hmHeight;
    private int alphaMapWidth, alphaMapHeight;
    private int numOfAlphaLayers;
    private const float DEPTH_METER_CONVERT = 0.05f;
    private const float TEXTURE_SIZE_MULTIPLIER = 1.25f;
    /// <summary>
    /// Heights as they were at Start; DeformTerrain never carves more than 0.002 below them.
    /// </summary>
    private float[,] heightMapBackup;
    /// <summary>
    /// Alpha maps as they were at Start, written back in debug builds by OnApplicationQuit and
    /// OnDestroy.
    /// </summary>
    private float[,,] alphaMapBackup;

    /// <summary>
    /// First-in, first-out list of pending impacts, filled by addToQueue and drained one entry per
    /// physics step by deformer.
    /// </summary>
    private List<deformation> defoQueue = new List<deformation>();

    // Use this for initialization
    void Start()
    {
        terr = GetComponent<Terrain>();
        hmWidth = terr.terrainData.heightmapWidth;
        hmHeight = terr.terrainData.heightmapHeight;
        alphaMapWidth = terr.terrainData.alphamapWidth;
        alphaMapHeight = terr.terrainData.alphamapHeight;
        numOfAlphaLayers = terr.terrainData.alphamapLayers;
        heightMapBackup = terr.terrainData.GetHeights(0, 0, hmWidth, hmHeight);
        alphaMapBackup = terr.terrainData.GetAlphamaps(0, 0, alphaMapWidth, alphaMapHeight);
        StartCoroutine(deformer());
    }

    void OnEnable()
    {
        // On the first enable Start has not run yet and starts it there.
        if (terr != null)
            StartCoroutine(deformer());
    }

    /// <summary>
    /// Alpha layer set to full weight inside a crater; every other layer there is set to zero.
    /// </summary>
    public int terrainDeformationTextureNum = 1;

    private void OnApplicationQuit()
    {
        if (Debug.isDebugBuild) { terr.terrainData.SetAlphamaps(0, 0, alphaMapBackup); }
    }

    void OnDestroy()
    {
        // These checks cover destruction before Start has run or on an object without a Terrain.
        if (Debug.isDebugBuild && GetComponent<Terrain>() != null && alphaMapBackup != null)
        { GetComponent<Terrain>().terrainData.SetAlphamaps(0, 0, alphaMapBackup); }
    }

    public void DestroyTerrain(deformation defo)
    {
        // The sound object is removed after 5 seconds; the painted circle is 1.5 times the impact
        // size.
        Destroy(Instantiate(deformAudio, defo.pos, Quaternion.identity), 5f);
        TextureDeformation(defo.pos, defo.size * 1.5f);
    }

    private void DeformTerrain(Vector3 pos, float craterSizeInMeters)
    {
        Vector3 terrainRelPos = GetRelativeTerrainPositionFromPos(pos, terr, hmWidth, hmHeight);
        //the heightmap size of a terrain does not equal its in-game size, so we need to adjust on calculation
        int craterSize = (int)(craterSizeInMeters * (hmWidth / terr.terrainData.size.x));
        int craterSizeZ = (int)(craterSizeInMeters * (hmHeight / terr.terrainData.size.z));

        // Corner of a sample window centred on the hit; it is not clamped to the heightmap here.
        int xCoordOrigin = (int)(terrainRelPos.x - craterSize / 2);
        int zCoordOrigin = (int)(terrainRelPos.z - craterSizeZ / 2);

        float[,] heights = terr.terrainData.GetHeights(xCoordOrigin, zCoordOrigin, craterSize, craterSizeZ);

        float xDist;
        float zDist;
        float distFromMid;
        float depthMultiplier;

        // Full depth is a third of the crater width, as a fraction of terrain height; for example,
        // a 6 m crater on 600 m tall terrain gives 2/600.
        float depth = (craterSizeInMeters / 3) / terr.terrainData.size.y;

        Vector3 alphaRelPos = GetRelativeTerrainPositionFromPos(pos, terr, alphaMapWidth, alphaMapHeight);
        int craterSizeAlpha = (int)(craterSizeInMeters * (alphaMapWidth / terr.terrainData.size.x));
        int craterSizeAlphaZ = (int)(craterSizeInMeters * (alphaMapHeight / terr.terrainData.size.z));
        int xAlphaOrigin = (int)(alphaRelPos.x - craterSizeAlpha / 2);
        int zAlphaOrigin = (int)(alphaRelPos.z - craterSizeAlphaZ / 2);
        float[,,] alphaMap = terr.terrainData.GetAlphamaps(xAlphaOrigin, zAlphaOrigin, craterSizeAlpha, craterSizeAlphaZ);

        // Seeded from the window corner, so the same spot always gets the same noise pattern.
        XORRand randy = XORRand.seed(xCoordOrigin, zCoordOrigin);
        for (int z = 0; z < craterSizeZ; z++)
        {
            for (int x = 0; x < craterSize; x++)
            {
                // Scales the sample index in proportion to find the matching alpha texel for the
                // protection test.
                if (alphaMap[(z * craterSizeAlphaZ) / craterSizeZ, (x * craterSizeAlpha) / craterSize, doNotDeform] < 0.1f)
                {
                    // Offsets are turned back into meters so they can be compared with half the
                    // crater size.
                    xDist = (x - (craterSize / 2)) / (hmWidth / terr.terrainData.size.x); ;
                    zDist = (z - (craterSizeZ / 2)) / (hmHeight / terr.terrainData.size.z);
                    distFromMid = Mathf.Abs(Mathf.Sqrt(xDist * xDist + zDist * zDist));

                    if (distFromMid < craterSizeInMeters / 2)
                    {
                        // Floor taken from the Start snapshot, just under the original height, so
                        // repeated hits cannot dig further.
                        float lastHeight = heightMapBackup[zCoordOrigin - craterSizeZ / 2 + z, xCoordOrigin - craterSize / 2 + x] - 0.002f;
                        // Depth falls linearly from 1 at the centre to 0 at the rim. Then 0.1 is
                        // added, plus noise from -0.1 to 0.1 (rNum can be negative, so % 11 gives
                        // -10..10), and the result is clamped to 0..1. For example, halfway out
                        // with remainder 5 gives 0.5 + 0.1 + 0.05 = 0.65.
                        depthMultiplier = (craterSizeInMeters / 2 - distFromMid) / (craterSizeInMeters / 2);
                        depthMultiplier += 0.1f;
                        depthMultiplier += (randy.rNum() % 11) / 10f * 0.1f;
                        depthMultiplier = Mathf.Clamp(depthMultiplier, 0, 1);
                        heights[z, x] = Mathf.Clamp(heights[z, x] - depth * depthMultiplier, lastHeight, 1);
                    }
                }
            }
        }
        // Writes the carved window back at the same corner it was read from.
        terr.terrainData.SetHeights(xCoordOrigin, zCoordOrigin, heights);
    }

    private void TextureDeformation(Vector3 pos, float craterSizeInMeters)
    {
        Vector3 alphaRelPos = GetRelativeTerrainPositionFromPos(pos, terr, alphaMapWidth, alphaMapHeight);
        // Crater size in alpha texels, worked out the same way as the heightmap size.
        int craterSizeAlpha = (int)(craterSizeInMeters * (alphaMapWidth / terr.terrainData.size.x));
        int craterSizeAlphaZ = (int)(craterSizeInMeters * (alphaMapHeight / terr.terrainData.size.z));
        // Kept inside the alpha map: a crater at the edge is painted whole, just inside it.
        int xAlphaOrigin = Mathf.Clamp((int)(alphaRelPos.x - craterSizeAlpha / 2), 0, alphaMapWidth - craterSizeAlpha);
        int zAlphaOrigin = Mathf.Clamp((int)(alphaRelPos.z - craterSizeAlphaZ / 2), 0, alphaMapHeight - craterSizeAlphaZ);
        float[,,] alphaMap = terr.terrainData.GetAlphamaps(xAlphaOrigin, zAlphaOrigin, craterSizeAlpha, craterSizeAlphaZ);
        float xDist;
        float zDist;
        float distFromMid;
        // One particle system per crater, removed after 5 seconds; it emits one particle for each
        // painted texel.
        GameObject dirtInstance = Instantiate(dirtSplash);
        Destroy(dirtInstance, 5f);
        ParticleSystem splashPS = dirtInstance.GetComponent<ParticleSystem>();

        for (var z = 0; z < craterSizeAlphaZ; z++)
        {
            for (var x = 0; x < craterSizeAlpha; x++)
            {
                // Protected texels get neither paint nor a particle.
                if (alphaMap[z, x, doNotDeform] < 0.1f)
                {

                    xDist = (x - (craterSizeAlpha / 2)) / (alphaMapWidth / terr.terrainData.size.x); ;
                    zDist = (z - (craterSizeAlphaZ / 2)) / (alphaMapHeight / terr.terrainData.size.z);
                    distFromMid = Mathf.Abs(Mathf.Sqrt(xDist * xDist + zDist * zDist));
                    if (distFromMid < craterSizeInMeters / 2)
                    {
                        // Position in meters from the terrain's corner. Texel 384 of 512 across
                        // 1000 m gives 384 / 512 * 1000 = 750; the height is read at the heightmap cell there.
                        Vector3 position = terr.transform.position + new Vector3((float)(xAlphaOrigin + x) / alphaMapWidth * terr.terrainData.size.x, terr.terrainData.GetHeight((xAlphaOrigin + x) * hmWidth / alphaMapWidth, (zAlphaOrigin + z) * hmHeight / alphaMapHeight),
                            (float)(zAlphaOrigin + z) / alphaMapHeight * terr.terrainData.size.z);
                        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
                        emitParams.position = position;
                        splashPS.Emit(emitParams, 1);
                        // Weights become one-hot, so the texel shows only the deformation texture
                        // and the weights sum to 1.
                        for (int t = 0; t < numOfAlphaLayers; t++)
                        {
                            if (t == terrainDeformationTextureNum)
                                alphaMap[z, x, t] = 1.0f;
                            else
                                alphaMap[z, x, t] = 0.0f;
                        }
                    }
                }
            }
        }
        // Writes back the window at the clamped origin it was read from.
        terr.terrainData.SetAlphamaps(xAlphaOrigin, zAlphaOrigin, alphaMap);
    }

    /// <summary>
    /// Gives pos relative to the terrain origin as fractions of the terrain size, so points on the
    /// terrain fall between 0 and 1.
    /// </summary>
    public Vector3 GetNormalizedPositionRelativeToTerrain(Vector3 pos, Terrain terrain)
    {
        Vector3 tempCoord = (pos - terrain.gameObject.transform.position);
        Vector3 coord;
        coord.x = tempCoord.x / terr.terrainData.size.x;
        coord.y = tempCoord.y / terr.terrainData.size.y;
        coord.z = tempCoord.z / terr.terrainData.size.z;
        return coord;
    }

    /// <summary>
    /// Scales those fractions to map indices and drops y; for example, x = 0.5 on a 513-wide map
    /// gives 256.5.
    /// </summary>
    public Vector3 GetRelativeTerrainPositionFromPos(Vector3 pos, Terrain terrain, int mapWidth, int mapHeight)
    {
        Vector3 coord = GetNormalizedPositionRelativeToTerrain(pos, terrain);
        return new Vector3(coord.x * mapWidth, 0.0f, coord.z * mapHeight);
    }

    /// <summary>
    /// Compares the impact height with the heightmap height at its sample. Returns whether the
    /// impact was queued; a point more than 0.25 above is rejected.
    /// </summary>
    public bool addToQueue(deformation defo)
    {
        Vector3 terrainRelPos = GetRelativeTerrainPositionFromPos(defo.pos, terr, hmWidth, hmHeight);
        if (defo.pos.y - terr.terrainData.GetHeight((int)terrainRelPos.x, (int)terrainRelPos.z) < 0.25f)
        {
            defoQueue.Add(defo);
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Loops forever; Unity stops it when the component is disabled or destroyed, and OnEnable
    /// starts it again. Handling one entry per step spreads bursts of impacts over several frames.
    /// </summary>
    IEnumerator deformer()
    {
        for(;;)
        {
            if (defoQueue.Any())
            {
                DestroyTerrain(defoQueue[0]);
                defoQueue.RemoveAt(0);
            }
            yield return new WaitForFixedUpdate();
        }
    }
}

#region Pseudo Random Number Generator

/// <summary>
/// Xorshift generator over four int words. Signed right shifts are arithmetic and left shifts wrap,
/// so rNum can return negative values.
/// </summary>
class XORRand
{
    public int x = 0x673;
    public int y = 0x181B5;
    public int z = 0x6fb;
    public int w = 0x21548D;

    public int rNum()
    {
        int t = x;
        t ^= t << 11;
        t ^= t >> 8;
        x = y; y = z; z = w;
        w ^= w >> 19;
        w ^= t;
        return w;
    }

    /// <summary>
    /// The two seeds replace x and y, while z and w are reset to their defaults.
    /// </summary>
    public static XORRand seed(int xSeed, int ySeed)
    {
        XORRand xrand = new XORRand();
        xrand.x = xSeed;
        xrand.y = ySeed;
        xrand.z = 0x6fb;
        xrand.w = 0x21548D;
        return xrand;
    }
}

#endregion
