/*
 * Drives the "tools" scene through a fresh World per test and checks its small effects by reading
 * scene objects and material values after console lines such as waits, button holds and method
 * calls. The tests cover baking a particle sheet to a PNG, the blur size under the Up and Down
 * buttons, a platform that moves only once a server starts, the server camera and battle-only
 * objects, spinning and camera-facing scenery, gun smoke and a team colour fade.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// J1, J4, J5, I3, I4 and the small effects of the "tools" scene.
public class ToolsTests
{
    /// <summary>
    /// Reads the blur size straight from the Blur Plane's material, so the test sees the value the
    /// shader gets.
    /// </summary>
    static float Blur()
    {
        return World.Find<Renderer>("Blur Plane").material.GetFloat("_blurSizeXY");
    }

    [Fact]
    public void ParticleSheetIsBakedToAPng()
    {
        World w = new World("tools");
        // Do returns only what these two calls printed, so the check finds the file line logged by
        // Generate.
        string output = w.Do("call Particle_Generator ParticleGenerator FillWithNoise", "call Particle_Generator ParticleGenerator Generate");
        Assert.Contains("file Data/images/Particles/smokeSheet.png", output);
        ParticleGenerator pg = World.Find<ParticleGenerator>("Particle Generator");
        // Each of the 16 frames is filtered into its own 64 x 64 tile: every tile has opaque texels.
        for (int t = 0; t < 16; t++)
        {
            bool opaque = false;
            // Tile t starts at x = t / 4 * 64 and y = t % 4 * 64; for t = 5 that is (64, 64). The
            // loop stops at the first opaque texel.
            for (int i = 0; i < 64 * 64 && !opaque; i++)
                opaque = pg.TargetSheet.GetPixel(t / 4 * 64 + i % 64, t % 4 * 64 + i / 64).a > 0;
            Assert.True(opaque);
        }
        Texture2D white = new Texture2D(2, 2);
        // SetPixels fills rows from the bottom, so (0, 0) is white and (0, 1) is black: white
        // turns transparent and black keeps alpha 1.
        white.SetPixels(new[] { Color.white, Color.white, Color.black, Color.white });
        pg.WhiteToTrans(white);
        Assert.Equal(0f, white.GetPixel(0, 0).a);
        Assert.Equal(1f, white.GetPixel(0, 1).a);
    }

    [Fact]
    public void BlurFollowsUpAndDownWithinItsRange()
    {
        World w = new World("tools");
        // The size rises about one per second: 1 after 1 s, held at 0 after 2 s down, and held at
        // 20 after 21 s up.
        w.Do("button Up down", "wait 1", "button Up up");
        Assert.InRange(Blur(), 0.9f, 1.1f);
        w.Do("button Down down", "wait 2", "button Down up");
        Assert.Equal(0f, Blur());
        w.Do("button Up down", "wait 21", "button Up up");
        Assert.Equal(20f, Blur());
    }

    [Fact]
    public void PlatformJogsOnTheServerAndTheDialShowsItsSpeed()
    {
        World w = new World("tools");
        // Without a server the platform stays at z 0.
        w.Do("wait 1");
        Assert.Equal(0f, Player.Find("Platform").transform.position.z);
        w.Do("call network NetworkManager StartServer", "wait 4");
        Rigidbody rb = World.Find<Rigidbody>("Platform");
        Assert.Equal(-3f, rb.velocity.z);
        Assert.InRange(rb.position.z, 7f, 10.5f);
        Assert.Equal(90f, Player.Find("Dial").transform.localEulerAngles.z, 2);
    }

    [Fact]
    public void ServerCameraTurnsOffAndBattleObjectsOnlyStayInBattleScenes()
    {
        World w = new World("tools");
        Assert.Contains("ran", w.log.ToString());
        Assert.Throws<System.ArgumentException>(() => Player.Find("Battle Only"));
        Assert.True(World.Find<Camera>("Server Camera").enabled);
        w.Do("call network NetworkManager StartServer", "load tools");
        Assert.True(NetworkServer.active);
        Assert.False(World.Find<Camera>("Server Camera").enabled);
    }

    [Fact]
    public void SceneryTurnsSpinsAndSmokes()
    {
        World w = new World("tools");
        float spin = Player.Find("Vortex").transform.localEulerAngles.y;
        w.Do("wait 1");
        Transform grass = Player.Find("Grass Blade").transform;
        Vector3 toCamera = Player.Find("Main Camera").transform.position - grass.position;
        toCamera.y = 0;
        Assert.Equal(0f, grass.forward.y, 4);
        Assert.True(Vector3.Angle(grass.forward, toCamera) < 0.1f);
        Assert.Equal(90f, Player.Find("Vortex").transform.localEulerAngles.y - spin, 1);

        gunSmokeHandler smoke = World.Find<gunSmokeHandler>("Gun Smoke");
        LineRenderer line = smoke.GetComponent<LineRenderer>();
        Assert.Equal(0.5f, line.widthCurve.keys[0].value);
        // burst is private, so reflection sets it to start a puff; one frame later the line's
        // start width has grown from 0.5 to over 1.9.
        typeof(gunSmokeHandler).GetField("burst", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(smoke, true);
        w.Do("frames 1");
        Assert.True(line.widthCurve.keys[0].value > 1.9f);
        Assert.Equal(smoke.transform.position, line.GetPosition(0));
    }

    [Fact]
    public void TeamColourFadesToTheNewTeam()
    {
        World w = new World("tools");
        // Halfway through the fade, 0.5 s after SwapTeam 1, _Team is near 0.5; 1 s later it has
        // reached 1.
        w.Do("call Team_Part TeamColoredPart SwapTeam 1", "wait 0.5");
        Renderer r = World.Find<Renderer>("Team Part");
        Assert.InRange(r.material.GetFloat("_Team"), 0.4f, 0.6f);
        w.Do("wait 1");
        Assert.Equal(1f, r.material.GetFloat("_Team"));
    }
}
