/*
 * Builds a 16-frame particle sprite sheet from Perlin noise and saves it as a PNG under the
 * project data folder. FillWithNoise must run first, because it fills StartTex and sets the shared
 * size field that FilterTexture and CopyToSheet index by. Generate thresholds a fresh copy of
 * StartTex for each frame at a cutoff read from decayCurve and places it in a 4 by 4 grid on
 * TargetSheet, then rotates and saves the sheet. Every method reuses the pixel buffer field c.
 */
using System.IO;
using UnityEngine;

public class ParticleGenerator : MonoBehaviour
{
    public Texture2D TargetSheet;
    public Texture2D StartTex;
    public MeshRenderer r;
    Color[] c;
    int size;
    public float noiseScale;
    public float off;

    [Range(0, 1)] public float cutToBlack;

    public AnimationCurve vignetteCurve;
    public AnimationCurve decayCurve;

    public string SheetName;

    public void FillWithNoise()
    {
        size = StartTex.width;
        StartTex.filterMode = FilterMode.Trilinear;
        StartTex.wrapMode = TextureWrapMode.Clamp;

        c = new Color[size * size];

        int i=0;
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                i = y * size + x;
                // The sample coordinates run from 0 to noiseScale, with y and x swapped in the
                // call. Alpha is reset to 1 because multiplying a Color by a float also scales its
                // alpha.
                c[i] = Color.white * Mathf.PerlinNoise(y / (float)size * noiseScale, x / (float)size * noiseScale);
                c[i].a = 1;
            }
        }

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                i = y * size + x;
                // This second layer samples the same field shifted by off and multiplies into the
                // first, so a pixel stays bright only where both layers are bright.
                c[i] *= Mathf.PerlinNoise((y / (float)size) * noiseScale + off, (x / (float)size) * noiseScale + off);
                c[i].a = 1;
            }
        }

        StartTex.SetPixels(c);
        StartTex.wrapMode = TextureWrapMode.Clamp;
        StartTex.Apply();
        r.sharedMaterial.SetTexture("_MainTex", StartTex);
    }


    public void FilterTexture(Texture2D tex)
    {
        c = tex.GetPixels();
        for (int i = 0; i < c.Length; i++)
        {
            //apply vignette and cut-to-black
            float dist = new Vector2((i % size) - size / 2, (i / size) - size / 2).magnitude;
            // The farthest corner lies about 0.707 * size from the centre, so dist runs from 0 to
            // about 0.5. For example, with size 64 the corner gives 45.25 / 90.24 = 0.50, and
            // vignetteCurve is read over that range.
            dist = dist / (size * 1.41f);
            c[i] = Color.Lerp(c[i], Color.black, vignetteCurve.Evaluate(dist));
            // Sign returns 1 when r >= cutToBlack and -1 otherwise, and Lerp clamps t, so each
            // pixel becomes pure white or pure black. For example, cutToBlack 0.4 and r 0.5 give
            // Sign(0.1) = 1, which is white.
            c[i] = Color.Lerp(Color.black, Color.white, Mathf.Sign((cutToBlack - c[i].r) * -1));

            //convert to Transparency
            c[i].a = c[i].r;
            c[i].r = c[i].g = c[i].b = 1;
        }
        tex.SetPixels(c);
        tex.Apply();
    }

    public void WhiteToTrans(Texture2D tex)
    {
        c = tex.GetPixels();
        for (int i=0;i<c.Length; i++)
        {
            //convert to Transparency
            c[i].a = 1-c[i].r;
            c[i].r = c[i].g = c[i].b = 1;
        }
        tex.SetPixels(c);
        tex.Apply();
        byte[] bytes = tex.EncodeToPNG();
        File.WriteAllBytes(Application.dataPath + "/images/Particles/"+SheetName+".png", bytes);
    }

    public void CopyToSheet(int x, int y, Texture2D tex)
    {
        c = tex.GetPixels();
        for (int i=0; i<c.Length; i++)
        {
            // Each tile is written transposed. Index i / size becomes the column and i % size the
            // row, each offset by the tile position times size.
            TargetSheet.SetPixel((i / (size)) + (x * size), (i % (size)) + (y * size), c[i]);
        }
        TargetSheet.Apply();
    }


    public void Generate()
    {
        Texture2D temp = new Texture2D(StartTex.width, StartTex.height);

        //build the sheet one particle at a time by changing variables and copying to the TargetSheet
        for (int t = 0; t < 16; t++)
        {
            // This overwrites the public cutToBlack. Frame t reads the curve at t / 16, which
            // spans 0 to 0.9375.
            cutToBlack = decayCurve.Evaluate(t / 16.0f);
            // The copy is refreshed from StartTex every frame because FilterTexture overwrites its
            // input.
            temp.SetPixels(StartTex.GetPixels());
            temp.Apply();
            FilterTexture(temp);
            // Frame 6, for example, lands at tile column 1 and row 2, so TargetSheet must be at
            // least 4 * size pixels on each side.
            CopyToSheet(t / 4, t % 4, temp);
        }

        //then export it to a file
        c = TargetSheet.GetPixels();
        Color[] c2 = new Color[c.Length];
        for (int i=0; i<c.Length; i++)
        {
            // The sheet is rotated a quarter turn: source column x = i % width and row y = i /
            // width move to row width - 1 - x and column y. This indexing assumes the sheet is
            // square.
            c2[((TargetSheet.width-1) - (i % TargetSheet.width)) * TargetSheet.width + (i / TargetSheet.width)] = c[i];
        }

        TargetSheet.SetPixels(c2);

        TargetSheet.Apply();
        byte[] bytes = TargetSheet.EncodeToPNG();
        File.WriteAllBytes(Application.dataPath + "/images/Particles/" + SheetName + ".png", bytes);
    }

}
