// Scene "tools": the content tools and small effects, each on its own object: the particle sheet baker, grass,
// a vortex, gun smoke, the blur plane, a jogging platform and a speedometer on a rigidbody, a team-coloured
// part, a server-only camera and an object that keeps itself only in scenes 2 and 3. "network" can start a server.
using UnityEngine;
using UnityEngine.Networking;

public static partial class Scenes
{
    static void Tools()
    {
        Obj("network", null, typeof(NetworkManager)).tag = "network";
        Camera cam = Add<Camera>("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 2, -10);

        ParticleGenerator pg = Add<ParticleGenerator>("Particle Generator");
        pg.StartTex = new Texture2D(64, 64);
        pg.TargetSheet = new Texture2D(256, 256);
        pg.r = pg.gameObject.AddComponent<MeshRenderer>();
        pg.r.sharedMaterial = new Material("Particle");
        pg.noiseScale = 6;
        pg.off = 0.37f;
        pg.vignetteCurve = Ramp(0, 1);
        pg.decayCurve = Ramp(0.05f, 0.3f);
        pg.SheetName = "smokeSheet";

        GrassBlade grass = Add<GrassBlade>("Grass Blade");
        grass.sr = grass.gameObject.AddComponent<SpriteRenderer>();
        grass.transform.position = new Vector3(3, 0, 0);

        Set(Add<PSVortex>("Vortex"), "speed", 90f);

        GameObject smoke = Obj("Gun Smoke", null, typeof(LineRenderer));
        gunSmokeHandler gs = smoke.AddComponent<gunSmokeHandler>();
        Set(gs, "colors", Fade(Color.white, Color.white));
        Set(gs, "c", Ramp(1, 1));
        Set(gs, "flareWidth", 2f);

        Obj("Blur Plane", null, typeof(MeshRenderer), typeof(BlurControl)).GetComponent<Renderer>().sharedMaterial = new Material("Blur");

        GameObject platform = Obj("Platform", null, typeof(NetworkIdentity), typeof(Rigidbody), typeof(BoxCollider), typeof(jog));
        platform.GetComponent<Rigidbody>().useGravity = false;
        GameObject dial = Obj("Dial", platform.transform);
        platform.AddComponent<speedometer>().dial = dial;

        TeamColoredPart part = Add<TeamColoredPart>("Team Part");
        part.r = part.gameObject.AddComponent<MeshRenderer>();
        part.r.sharedMaterial = new Material("Team");

        Obj("Server Camera", null, typeof(Camera), typeof(DisableOnServer));
        Obj("Battle Only", null, typeof(fuckingKillYourself));
    }
}
