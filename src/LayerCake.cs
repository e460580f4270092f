/*
 * Turns a Unity Terrain into a grid of mesh chunks, each with a coarser LOD child, and colors them
 * from height and steepness. It also scatters grass, trees, rocks and clouds over every chunk.
 * FullBuild runs once per instance. It calls CopyTerrain, which builds each mesh through
 * TerrainToMesh and then, unless testing, runs ColorizeMesh and ColorChunks, and then
 * PlantAllGrass. Update then keeps only grass near the camera active. Mesh normals take account of
 * other colliders on layer mask 1, found by raycasting while the terrain collider is off. A fixed
 * Random seed makes scenery placement repeat between builds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;
using System.IO;

public class LayerCake : MonoBehaviour
{
    public Transform chunkContainer;
    public Transform treeContainer;
    public Transform cliffContainer;
    public List<GameObject> Cliffs;
    public GameObject[] trees;
    public Texture2D colorTex;
    public GameObject pointer;
    public Terrain terr;
    private Mesh newt;
    public bool go;
    public Color occlusionColor;
    public int chunkCt;
    public int step;
    public float scale;
    public GameObject dummyChunk;
    public bool monoLayer;
    public Gradient grassG1;
    public Gradient rockG1;
    public Color grass;
    public Color rock;
    public CakeChunk[] chunks;
    public float grassCutoff;
    public int brushRad;
    public bool testing;
    public Gradient overallGrad;
    public float rockDensity = 0.25f;
    public float steepSlopeCutoff;
    bool built = false;
    [SerializeField]
    int px, pz;
    public Material terrainMaterial;
    public GameObject[] rocks;
    public GameObject[] grassArray;
    public GameObject grassContainer;
    public AnimationCurve grassDensityCurve;
    public AnimationCurve treeDensityCurve;
    public float grassNoiseScale;
    [SerializeField]
    GameObject cloud;
    [SerializeField]
    float cloudDensity;
    [SerializeField]
    float cloudHeight;
    [SerializeField]
    float cloudNoiseScale;
    [Range(0f, 1f)]
    [SerializeField]
    float cloudCoverage;
    public AnimationCurve blendCurve;
    public float steepBlend;
    public Texture2D terrainTex;
    [SerializeField]
    float grassNoiseStartHeight;
    [SerializeField]
    float grassColorNoiseScale;
    [SerializeField]
    float grassColorNoiseMagnitude;
    [SerializeField]
    float terrainColorNoiseScale;
    [SerializeField]
    float terrainColorNoiseMagnitude;
    [SerializeField]
    float steepnessNoiseFreq;
    [SerializeField]
    float steepnessNoise;
    [SerializeField]
    float erosion;
    [SerializeField]
    AnimationCurve erosionCurve;
    public AnimationCurve lodFix;
    public bool wasFalse;
    public string hmName;

    // Start is called before the first frame update
    void Start()
    {
        // The single | and & do not short-circuit, and & binds tighter, so this reads: no client,
        // or scene index 0, or (server and scene index 3). Disabling stops Update only, and the
        // build code below still runs.
        if (!NetworkClient.active | SceneManager.GetActiveScene().buildIndex == 0 | NetworkServer.active & SceneManager.GetActiveScene().buildIndex == 3)
        {
            this.enabled = false;
        }
        // A client builds once, and outside a client session only the scene named build triggers a
        // build.
        if (NetworkClient.active && !built)
        {
            FullBuild();
        }
        else if (SceneManager.GetActiveScene().name == "build")
        {
            FullBuild();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Shifts the camera by 512 and maps it to a 64-unit cell, e.g. x = 100 gives (100 + 512) /
        // 64 = 9. The loop needs 256 chunks laid out 16 by 16.
        px = ((int)Camera.main.transform.position.x + 512) / 64;
        pz = ((int)Camera.main.transform.position.z + 512) / 64;
        for (int i = 0; i < 256; i++)
        {
            // i / 16 is the chunk's x cell because CopyTerrain passes its row as xChunk. Grass
            // stays on within two cells on both axes, a 5 by 5 block around the camera.
            if(System.Math.Abs(px-i/16)<3 && System.Math.Abs(pz - i % 16) < 3 )
            {
                if(!chunks[i].grass.activeSelf)
                {
                    chunks[i].grass.SetActive(true);
                }
            }
            else
            {
                if (chunks[i].grass.activeSelf)
                {
                    chunks[i].grass.SetActive(false);
                }
            }
        }
    }
    public void Clear()
    {
        foreach (CakeChunk g in chunks)
        {
            if(g != null)
            {
                DestroyImmediate(g.gameObject);
            }
        }
        chunks = new CakeChunk[0];
    }
    public void CopyTerrain()
    {
        built = true;
        foreach (CakeChunk g in chunks)
        {
            if (g != null)
            {
                DestroyImmediate(g.gameObject);
            }
        }
        // Each cell gets a full mesh sampled at scale and a child LOD mesh sampled at scale * 4,
        // four times coarser.
        chunks = new CakeChunk[chunkCt * chunkCt];
        for (int y = 0; y < chunkCt; y++)
        {
            for (int x = 0; x < chunkCt; x++)
            {
                GameObject newc = Instantiate(dummyChunk, chunkContainer);
                newc.transform.localPosition = Vector3.zero;
                newc.name = "Chunk " + y + ", " + x;
                // Arguments go in as (y, x), so the row y becomes TerrainToMesh's xChunk and moves
                // the chunk along terrain x.
                newc.GetComponent<MeshFilter>().mesh = TerrainToMesh(terr, chunkCt,scale, y, x);
                newc.GetComponent<CakeChunk>().worldPos = newc.GetComponent<MeshFilter>().sharedMesh.bounds.center + transform.position;
                newc.transform.GetChild(0).GetComponent<MeshFilter>().mesh = TerrainToMesh(terr, chunkCt,scale * 4,y,x,true);
                newc.GetComponent<LODGroup>().RecalculateBounds();
                // Chunks are stored row-major at x + y * chunkCt, the layout Update reads back.
                chunks[x + y * chunkCt] = newc.GetComponent<CakeChunk>();
            }
        }
        // With testing set and at least one chunk, the method returns here and skips both coloring
        // passes.
        for (int z = 0; z < chunks.Length; z++)
        {
            if (testing)
            {
                return;
            }
        }
        ColorizeMesh();
        ColorChunks();
    }
    public void PlantGrass(MeshFilter m)
    {
        // Noise coordinates are divided by the terrain size rounded up to a power of two, e.g.
        // 1000 becomes 1024.
        int[] sz = new int[2] { Mathf.NextPowerOfTwo((int)terr.terrainData.size.x), Mathf.NextPowerOfTwo((int)terr.terrainData.size.z) };
        Vector2 nonos = Vector2.zero;
        Vector3 g = Vector3.zero;
        Vector3 init = m.sharedMesh.vertices[0];
        // Samples a 65 by 65 grid of points one unit apart, starting at the chunk mesh's first
        // vertex plus the chunk position. Each point gets random jitter within a radius of 0.5.
        for (int i = 0; i < 4225; i++)
        {
            nonos = Random.insideUnitCircle / 2;
            Vector3 v = new Vector3(i / 65, 0, i % 65) + init + m.transform.position;
            RaycastHit rh;
            // Casts down from 200 above the point against layer mask 1, ignoring triggers. Objects
            // are placed at the hit point.
            Physics.Raycast(new Ray(v + Vector3.up * 200, Vector3.down), out rh, 300, 1, QueryTriggerInteraction.Ignore);
            g = rh.point; Vector3 n = rh.normal;
            // Slope in degrees from the hit normal: a flat normal (0,1,0) gives atan of infinity,
            // 90, so Angle is 0. If the ray misses, the normal is zero, Angle is NaN and every
            // Angle test below fails.
            float Angle = 90 - Mathf.Atan(n.y / new Vector2(n.x, n.z).magnitude) * Mathf.Rad2Deg;
            // Grass needs a slope under grassCutoff and Perlin noise above 0.5, then a percent
            // roll against grassDensityCurve at the hit height.
            if(Angle < grassCutoff && Mathf.PerlinNoise(grassNoiseScale*(v.x+1024) / sz[0], grassNoiseScale*(v.z+1024) / sz[1]) > 0.5f)
            {
                if (Random.Range(0f, 100f) < grassDensityCurve.Evaluate(rh.point.y))
                {
                    GameObject loc = Instantiate(grassArray[Random.Range(0, grassArray.Length)]);
                    loc.transform.parent = m.GetComponent<CakeChunk>().grass.transform;
                    loc.transform.position = rh.point + new Vector3(nonos.x, 0, nonos.y);
                    loc.transform.up = rh.normal;
                    loc.transform.Rotate(0, Random.Range(0, 360), 0, Space.Self);
                }
            }
            // Trees and rocks accept only slopes under half the cutoff and use a quarter of the
            // jitter.
            if (Angle < grassCutoff/2)
            {
                if (Random.Range(0f, 100f) < treeDensityCurve.Evaluate(rh.point.y))
                {
                    GameObject loc = Instantiate(trees[Random.Range(0,trees.Length)]);
                    loc.transform.parent = m.GetComponent<CakeChunk>().trees.transform;
                    loc.transform.position = rh.point + new Vector3(nonos.x, 0, nonos.y) * 0.25f;
                    loc.transform.Rotate(0, Random.Range(0, 360), 0);
                }
            }
            if (Angle < grassCutoff / 2 && Random.Range(0f, 100f) < rockDensity)
            {
                GameObject loc = Instantiate(rocks[Random.Range(0, rocks.Length)]);
                loc.transform.parent = m.GetComponent<CakeChunk>().rocks.transform;
                loc.transform.position = rh.point + new Vector3(nonos.x, 0, nonos.y) * 0.25f;
                loc.transform.localScale = Vector3.one * Random.Range(0.9f, 2f);
                loc.transform.up = rh.normal;
                loc.transform.Rotate(0, Random.Range(0, 360), 0);
            }
            //clouds
            if (Mathf.PerlinNoise(cloudNoiseScale * (v.x + 1024) / sz[0], cloudNoiseScale * (v.z + 1024) / sz[1]) > cloudCoverage && Random.Range(0f, 100f) < cloudDensity & rh.point.y<cloudHeight-15)
            {
                // Clouds need their own noise above cloudCoverage, a cloudDensity percent roll and
                // ground more than 15 below cloudHeight. The integer Range puts them 0 to 14 units
                // above cloudHeight, shifted 512 on x and z.
                GameObject loc = Instantiate(cloud);
                loc.transform.parent = m.GetComponent<CakeChunk>().clouds.transform;
                loc.transform.position = new Vector3(rh.point.x + 512, cloudHeight + Random.Range(0, 15), rh.point.z + 512) + m.transform.position;
                loc.transform.rotation = Quaternion.Euler(new Vector3(0, Random.Range(0f, 360f), 0));
            }
        }
        // Adds the rock and tree renderers to the first LOD, with transition 0.25, so they cull
        // with the full-detail mesh. Grass is left to Update. The LODGroup needs at least one LOD.
        LOD[] l = m.GetComponent<LODGroup>().GetLODs();
        List<Renderer> newlist = new List < Renderer >(l[0].renderers);
        newlist.AddRange(m.GetComponent<CakeChunk>().rocks.GetComponentsInChildren<Renderer>());
        newlist.AddRange(m.GetComponent<CakeChunk>().trees.GetComponentsInChildren<Renderer>());
        l[0] = new LOD(0.25f, newlist.ToArray());
        m.GetComponent<LODGroup>().SetLODs(l);
    }
    public void FullBuild()
    {
        if (!built)
        {
            // The terrain is switched on for the build because PlantGrass's raycasts can only hit
            // an active terrain collider. Its earlier state is restored afterwards.
            bool setT = terr.gameObject.activeSelf;
            terr.gameObject.SetActive(true);
            // Setting built before building keeps FullBuild to one run per instance.
            built = true;
            CopyTerrain();
            PlantAllGrass();
            terr.gameObject.SetActive(setT);
        }
    }
    public void PlantAllGrass()
    {
        // A fixed seed makes every call place identical scenery, given the same chunks and prefab
        // arrays.
        Random.InitState(0);
        DestroyImmediate(grassContainer);
        grassContainer = new GameObject();
        grassContainer.name = "Grass Container";
        grassContainer.transform.parent = transform;
        // Each chunk needs a MeshFilter and a CakeChunk with grass, trees, rocks and clouds
        // children.
        foreach (CakeChunk v in chunks)
        {
            PlantGrass(v.GetComponent<MeshFilter>());
        }
    }
    public void ColorChunks()
    {
        for (int z = 0; z < chunks.Length; z++)
        {
            // Chunks share terrainMaterial, and each LOD child takes the same shared material.
            // With testing set, only the first chunk is colored.
            chunks[z].GetComponent<Renderer>().material = terrainMaterial;
            chunks[z].transform.GetChild(0).GetComponent<Renderer>().material = chunks[z].GetComponent<Renderer>().sharedMaterial;
            if (testing)
            {
                break;
            }
        }
    }
    void ColorizeMesh()
    {
        // Pixel i is column i % 2048 and row i / 2048, so terrainTex must be 2048 wide. Dividing
        // by sz[0] and halving gives normalized coordinates: with size 1024, column 2047 maps to
        // about 0.9995. sz[0] serves both axes.
        Color[] arr = terrainTex.GetPixels();
        int[] sz = new int[2] { Mathf.NextPowerOfTwo((int)terr.terrainData.size.x), Mathf.NextPowerOfTwo((int)terr.terrainData.size.z) };
        float angle,height;
        for(int i=0;i<arr.Length;i++)
        {
            angle = terr.terrainData.GetSteepness(((float)(i % 2048) / sz[0])/2f, ((float)(i /2048) / sz[0])/2f);
            height = terr.terrainData.GetInterpolatedHeight(((float)(i % 2048) / sz[0])/2f, ((float)(i / 2048) / sz[0])/2f);
            // Height / 150 picks the gradient position. Steepness over steepBlend, clamped and
            // shaped by blendCurve, blends from overallGrad toward rockG1: steepBlend 40 and a 20
            // degree slope feed 0.5.
            arr[i] = Color.Lerp(overallGrad.Evaluate(height / 150f), rockG1.Evaluate(height / 150f), blendCurve.Evaluate(Mathf.Clamp01(angle/steepBlend))) ;
        }
        terrainTex.wrapMode = TextureWrapMode.Clamp;
        terrainTex.SetPixels(arr);
        terrainTex.filterMode = FilterMode.Bilinear;
        terrainTex.Apply();
        // The PNG is written only when a file already exists at that path, which it overwrites.
        // Otherwise the change stays in memory.
        if (File.Exists(Application.dataPath + "/images/Scenery/" + SceneManager.GetActiveScene().name + "Terrain.png"))
        {
            byte[] bytes = terrainTex.EncodeToPNG();
            File.WriteAllBytes(Application.dataPath + "/images/Scenery/" + SceneManager.GetActiveScene().name + "Terrain.png", bytes);
        }
    }
    Mesh TerrainToMesh(Terrain t, int divisions,float sc,int xChunk,int yChunk, bool LODMode = false)
    {
        // The terrain collider is off during sampling, so the downward rays only hit other
        // scenery. It is switched back on before returning.
        terr.GetComponent<TerrainCollider>().enabled = false;
        Mesh newm = new Mesh();
        int[] sz = new int[2] { Mathf.NextPowerOfTwo((int)terr.terrainData.size.x), Mathf.NextPowerOfTwo((int)terr.terrainData.size.z) };
        int step = t.terrainData.heightmapHeight / divisions; //The amount by which we will iterate in order to form our grid
        // The grid side is step / sc + 1, rounded. Heightmap height 1025 and 16 divisions give
        // step 64, so sc 1 yields 65 by 65 points and sc 4 yields 17 by 17.
        float[,] h = new float[Mathf.RoundToInt(step / sc+1), Mathf.RoundToInt(step / sc+1)];
        int[,] trisMid = new int[h.GetLength(0), h.GetLength(1)];
        int[,] trisSide = new int[h.GetLength(0), h.GetLength(1)];
        // capped collects per-vertex weights from the triangle pass, and edges between two
        // vertices below 6 get skirts.
        List<int> capped = new List<int>();
        List<Vector3> vertsTemp = new List<Vector3>();
        List<Vector3> normsTemp = new List<Vector3>();
        float nx = 0, nz = 0;
        int fake=0;
        int sX = h.GetLength(0), sY = h.GetLength(0);
        for (int dx = 0; dx < sX; dx++)
        {
            for (int dy = 0; dy < sY; dy++)
            {
                // -1 marks a grid point without a vertex, and the next loop gives every point one.
                trisMid[dx, dy] = -1;
                trisSide[dx, dy] = -1;
            }
        }
        for (int dx = 0; dx < sX; dx++)
        {
            for (int dy = 0; dy < sY; dy++)
            {
                nx = (dx * sc + xChunk * step) * Mathf.RoundToInt(t.terrainData.heightmapScale.x); //Typecasting to int to avoid floating point errors
                nz = (dy * sc + yChunk * step) * Mathf.RoundToInt(t.terrainData.heightmapScale.x);
                Vector3 normReg = terr.terrainData.GetInterpolatedNormal(nx / sz[0], nz / sz[1]);
                h[dx, dy] = t.terrainData.GetInterpolatedHeight(nx / sz[0], nz / sz[1]);
                trisMid[dx, dy] = fake;
                RaycastHit test;
                // Rays start at (nx - 512, 300, nz - 512) in world space and reach down 350 units
                // on layer mask 1.
                Physics.Raycast(new Ray(new Vector3(nx-512, 300, nz-512), Vector3.down), out test, 350, 1, QueryTriggerInteraction.Ignore);
                Vector3 normAdjusted = t.terrainData.GetInterpolatedNormal(nx / sz[0], nz / sz[1]);
                Vector3 norm;
                // On fairly flat terrain (normal y above 0.757), when another collider's surface
                // lies between 0.5 below and 7 above the height, the normal is pulled toward
                // straight up.
                if (test.point.y < (h[dx, dy] + 7f) & test.point.y > (h[dx, dy] - 0.5f) & (test.collider != null && test.collider.GetComponent<TerrainCollider>()==null) & normReg.y>0.757)
                {
                    // Lerp clamps its factor, so a gap of 0.025 or less gives pure up and 0.525 or
                    // more keeps the terrain normal. A 0.275 gap gives an even mix.
                    norm = Vector3.Lerp(Vector3.up, normAdjusted, (Mathf.Abs(h[dx, dy]-test.point.y) - 0.025f)/0.5f);
                }

                else
                {
                    norm = normAdjusted;
                }
                normsTemp.Add(norm);
                capped.Add(0);
                // Vertices are in terrain-local units, which fits the chunk's zero local position.
                vertsTemp.Add(new Vector3(nx, h[dx, dy], nz));
                fake++;
                test = new RaycastHit();
            }
        }
        List<int> tris = new List<int>(); //Let's sweep along the mesh, creating two triangles for each "unit" of the grid.
        for (int dx = 0; dx < sX; dx++)
        {
            for (int dy = 0; dy < sY; dy++)
            {
                if (trisMid[dx, dy] > -1)
                {
                    nx = (dx * sc + xChunk * step) * Mathf.RoundToInt(t.terrainData.heightmapScale.x)+0.5f; //Typecasting to int to avoid floating point errors
                    nz = (dy * sc + yChunk * step) * Mathf.RoundToInt(t.terrainData.heightmapScale.x)+0.5f;
                    // The normal sampled half a unit into the cell picks the diagonal. When x * z
                    // > 0 the quad splits along (dx, dy+1)-(dx+1, dy), otherwise along (dx,
                    // dy)-(dx+1, dy+1).
                    Vector3 normCheck = t.terrainData.GetInterpolatedNormal(nx / sz[0], nz / sz[1]);
                    if (normCheck.x * normCheck.z > 0)
                    {
                        if (dx + 1 < sX & dy + 1 < sY && trisMid[dx + 1, dy] > -1 && trisMid[dx, dy + 1] > -1)
                        {
                            // Weights are set so that every interior vertex totals at least 6 over
                            // its four quad roles, whatever diagonals those quads use. The
                            // smallest case is 2 + 1 + 1 + 2.
                            tris.Add(trisMid[dx, dy + 1]); capped[trisMid[dx, dy + 1]]++;
                            tris.Add(trisMid[dx + 1, dy]); capped[trisMid[dx + 1, dy]]++;
                            tris.Add(trisMid[dx, dy]); capped[trisMid[dx, dy]] += 2;
                            tris.Add(trisMid[dx, dy + 1]); capped[trisMid[dx, dy + 1]]++;
                            tris.Add(trisMid[dx + 1, dy + 1]); capped[trisMid[dx + 1, dy + 1]] += 2;
                            tris.Add(trisMid[dx + 1, dy]); capped[trisMid[dx + 1, dy]]++;
                        }
                    }
                    else
                    {
                        if (dx + 1 < sX & dy + 1 < sY && trisMid[dx + 1, dy] > -1 && trisMid[dx, dy + 1] > -1)
                        {
                            tris.Add(trisMid[dx, dy + 1]); capped[trisMid[dx, dy + 1]]++;
                            tris.Add(trisMid[dx + 1, dy + 1]); capped[trisMid[dx + 1, dy + 1]] += 2;
                            tris.Add(trisMid[dx, dy]); capped[trisMid[dx, dy]] += 2;
                            tris.Add(trisMid[dx + 1, dy + 1]); capped[trisMid[dx + 1, dy + 1]] += 2;
                            tris.Add(trisMid[dx + 1, dy]); capped[trisMid[dx + 1, dy]]++;
                            tris.Add(trisMid[dx, dy]); capped[trisMid[dx, dy]] += 2;
                        }
                    }
                }
            }
        }
        List<Vector3> botverts = new List<Vector3>();
        List<int> topWalls = new List<int>();
        int vertCount = vertsTemp.Count();
        int skirtCount = 0;
        fake = 0;
        int v1 = 0, v2 = 0;
        foreach (int loc in tris)
        {
            // foreach visits every index, but only triangle starts are processed and the other two
            // positions are just counted past.
            if (fake % 3 > 0)
            {
                fake++;
                continue;
            }
            v1 = tris[fake + 1]; v2 = tris[fake + 2];
            // An edge whose two ends are both below 6 gets a skirt: copies of both ends plus
            // copies 1 unit lower, joined into a vertical strip of two triangles.
            if (capped[loc] < 6 & capped[v1] < 6)
            {
                botverts.Add(vertsTemp[loc]); botverts.Add(vertsTemp[v1]); botverts.Add(vertsTemp[loc] - Vector3.up); botverts.Add(vertsTemp[v1] - Vector3.up);
                // Skirt vertices come after the vertCount grid vertices, four per skirt. With
                // vertCount 4225, skirt 2 starts at 4233.
                topWalls.Add(vertCount + skirtCount*4);
                topWalls.Add(vertCount + skirtCount*4+2);
                topWalls.Add(vertCount + skirtCount*4+1);
                topWalls.Add(vertCount + skirtCount*4+1);
                topWalls.Add(vertCount + skirtCount*4+2);
                topWalls.Add(vertCount + skirtCount*4+3);
                skirtCount++;
            }
            if (capped[v1] < 6 & capped[v2] < 6)
            {
                botverts.Add(vertsTemp[v2]); botverts.Add(vertsTemp[v1]); botverts.Add(vertsTemp[v2] - Vector3.up); botverts.Add(vertsTemp[v1] - Vector3.up);
                topWalls.Add(vertCount + skirtCount*4);
                topWalls.Add(vertCount + skirtCount*4+1);
                topWalls.Add(vertCount + skirtCount*4+2);
                topWalls.Add(vertCount + skirtCount*4+2);
                topWalls.Add(vertCount + skirtCount*4+1);
                topWalls.Add(vertCount + skirtCount*4+3);
                skirtCount++;
            }
            if (capped[v2] < 6 & capped[loc] < 6)
            {
                botverts.Add(vertsTemp[loc]); botverts.Add(vertsTemp[v2]); botverts.Add(vertsTemp[loc] - Vector3.up); botverts.Add(vertsTemp[v2] - Vector3.up);
                topWalls.Add(vertCount + skirtCount*4);
                topWalls.Add(vertCount + skirtCount*4+1);
                topWalls.Add(vertCount + skirtCount*4+2);
                topWalls.Add(vertCount + skirtCount*4+1);
                topWalls.Add(vertCount + skirtCount*4+3);
                topWalls.Add(vertCount + skirtCount*4+2);
                skirtCount++;
            }
            fake++;
        }
        vertsTemp.AddRange(botverts);
        tris.AddRange(topWalls);
        newm.vertices = vertsTemp.ToArray();
        newm.triangles = tris.ToArray();
        newm.normals = new Vector3[newm.vertices.Length];
        newm.RecalculateNormals();
        // RecalculateNormals supplies the skirt normals. The grid vertices fill the first
        // normsTemp.Count slots, and their computed normals then replace the recalculated ones.
        Vector3[] nTemp = newm.normals;
        fake = 0;
        foreach (Vector3 norm in normsTemp)
        {
            nTemp[fake] = norm;
            fake++;
        }
        newm.normals = nTemp;
        terr.GetComponent<TerrainCollider>().enabled = true;
        return newm;
    }
    public bool InBox(Vector3 p1,Vector3 p2,float r)
    {
        // Checks p2 against an axis-aligned cube centered on p1 with half-width r.
        Bounds b = new Bounds();
        b.center = p1;
        b.size = Vector3.one * r * 2;
        if(b.Contains(p2))
        {
            return true;
        }
        return false;
    }
    public int[] ConnectedVerts(Mesh m,int sV)
    {
        List<int> connected = new List<int>();
        return connected.ToArray();
    }
    public int[] VertsInBox(MeshFilter m,Vector3 p,float r)
    {
        List<int> connected = new List<int>();
        int i = 0;
        foreach (Vector3 vert in m.sharedMesh.vertices)
        {
            // Vertices are offset by position only, with rotation and scale ignored.
            if (InBox(vert + m.transform.position, p, r))
            {
                connected.Add(i);
            }
            i++;
        }
        return connected.ToArray();
    }
    public GameObject NearestChunk(Vector3 p)
    {
        float mag = float.MaxValue;
        int ind = 0;
        for(int i=0;i<chunks.Length;i++)
        {
            Vector3 pos = chunks[i].GetComponent<MeshFilter>().sharedMesh.bounds.center + transform.position;
            // Only the chunk center's height is zeroed, so the distance is horizontal only when
            // p.y is 0.
            pos.y = 0;
            float temp = (pos - p).magnitude;
            if(temp<mag)
            {
                mag = temp;
                ind = i;
            }
        }
        return chunks[ind].gameObject;
    }
    public void ExportToHM()
    {
        // Width comes from heightmapHeight and height from heightmapWidth. Each pixel stores
        // GetHeight / 200 as gray, so a height of 100 gives 0.5.
        Texture2D temp = new Texture2D(terr.terrainData.heightmapHeight, terr.terrainData.heightmapWidth);
        Color col;
        for (int x = 0; x < temp.width; x++)
        {
            for (int y = 0; y < temp.height; y++)
            {
                col = Color.white * terr.terrainData.GetHeight(x, y)/200f;
                col.a = 1;
                temp.SetPixel(x, y,col);
            }
        }
        byte[] bytes = temp.EncodeToPNG();
        // Writes hmName's PNG under the data folder, replacing any existing file.
        System.IO.File.WriteAllBytes(Application.dataPath + "/prefabs/battle/scenery/Terrains/" + hmName + ".png", bytes);
    }
}
