// The weapon parts of the catalogue (see Parts.cs): 13 gatling, 14 railgun, 15 lens (tagged "focuser"; in line
// ahead of a railgun it raises the beam's damage), 16 turret (manned), 17 AI turret, 18 harpoon cannon; and the shots
// they fire. Guns shoot along their -z axis, the railgun along +z.
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

public static partial class Scenes
{
    // A shot, with the hit puff and sound it leaves where it detonates.
    static GameObject Shot<T>(string name, float lifeTime, float speed, float damage) where T : projectile
    {
        return Host.Prefab(name, g =>
        {
            g.AddComponent<NetworkIdentity>();
            T p = g.AddComponent<T>();
            p.lifeTime = lifeTime;
            p.speed = speed;
            p.damage = damage;
            p.hitPuff = Add<ParticleSystem>("Hit Puff", g.transform);
            typeof(projectile).GetField("audSrc", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(p, Add<AudioSource>("Hit Sound", g.transform));
        });
    }

    static fixedCannon Cannon(GameObject g, projectile shot)
    {
        fixedCannon c = g.AddComponent<fixedCannon>();
        // A part's gun knows its shipPart before the part initialises (which seeds its spread); a turret's has none.
        c.sp = g.GetComponent<shipPart>();
        c.a = g.AddComponent<Animator>();
        c.barrel = Obj("Barrel", g.transform, typeof(MeshRenderer));
        c.barrel.GetComponent<Renderer>().sharedMaterial = new Material("Barrel");
        c.p = shot;
        c.damage = shot.damage;
        c.baseAccuracy = 1;
        c.pressureDraw = 15;
        return c;
    }

    // Spools up and fires 60-unit rays; the group's sound slot 4 is the gatlings' loop.
    static fixedGatling Gatling(GameObject g)
    {
        fixedGatling f = g.AddComponent<fixedGatling>();
        f.sp = g.GetComponent<shipPart>();
        f.shells = Add<ParticleSystem>("Shells", g.transform);
        ParticleSystem tracer = Add<ParticleSystem>("Tracer", g.transform);
        Set(f, "ps", tracer);
        Set(f, "psT", tracer.transform);
        Set(f, "hitPs", Add<ParticleSystem>("Hit Puff", tracer.transform));
        GameObject barrels = Obj("Barrels", g.transform, typeof(MeshRenderer));
        barrels.GetComponent<Renderer>().sharedMaterial = new Material("Barrels");
        Set(f, "barrelRend", barrels.GetComponent<Renderer>());
        LineRenderer[] trails = new LineRenderer[6];
        for (int i = 0; i < 6; i++)
        {
            trails[i] = Add<LineRenderer>("Trail " + i, g.transform);
            trails[i].positionCount = 2;
        }
        Set(f, "vaporTrails", trails);
        Set(f, "firingPoint", new Vector3(0, 0, -0.6f));
        Set(f, "FullColor", Color.white);
        f.damage = 4;
        f.armorPenetration = 1;
        f.fireAudioType = 4;
        f.pressureDraw = 10;
        return f;
    }

    static void RailGun(GameObject g)
    {
        railGun r = g.AddComponent<railGun>();
        r.a = g.AddComponent<Animator>();
        r.lExhaustEmitter = Add<ParticleSystem>("Left Exhaust", g.transform);
        r.rExhaustEmitter = Add<ParticleSystem>("Right Exhaust", g.transform);
        Set(r, "firePS", Add<ParticleSystem>("Beam", g.transform));
        r.damagePerLens = new[] { 20f, 40f, 80f };
        r.armorPenetration = 5;
        r.blastRadius = 1;
        r.range = 150;
        r.projSpawnPoint = new Vector3(0, 0, 0.6f);
        r.pressureDraw = 25;
        r.fireAudioType = 1;
    }

    // A ring turning on the part's top with a left and a right cannon 1 above the part's centre (where turretAI
    // measures from): slaves of the turret with their own network identity and sounds; an AI turret has turretAI on a
    // child. Turret shots fly at 240, as turretAI reckons.
    static void Turret(GameObject g, bool ai, projectile shot)
    {
        turret t = g.AddComponent<turret>();
        t.ring = Obj("Ring", g.transform);
        t.ring.transform.localPosition = new Vector3(0, 0.5f, 0);
        fixedCannon[] guns = new fixedCannon[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject gun = Obj(i == 0 ? "Left Gun" : "Right Gun", t.ring.transform, typeof(NetworkIdentity));
            gun.transform.localPosition = new Vector3(i == 0 ? -0.3f : 0.3f, 0.5f, 0);
            guns[i] = Cannon(gun, shot);
            guns[i].audSrc = gun.AddComponent<AudioSource>();
            guns[i].slaveMode = true;
            guns[i].master = t;
            guns[i].reloadAudioGO = Obj("Reload Sound", gun.transform, typeof(AudioSource));
        }
        t.g1 = guns[0];
        t.g2 = guns[1];
        if (ai)
            Obj("AI", g.transform, typeof(turretAI));
        else
            g.tag = ActivatableTag;
    }

    static GameObject[] WeaponParts()
    {
        projectile harpoon = Shot<Harpoon>("Harpoon", 2, 100, 0).GetComponent<projectile>();
        harpoon.pID = 50;
        projectile turretShot = Shot<projectile>("Turret Shot", 1, 240, 20).GetComponent<projectile>();
        turretShot.blastRadius = 1;
        turretShot.armorPenetration = 5;
        GameObject[] weapons =
        {
            Part(13, "Gatling", 10, 60, 0, 0, 10, 3, 1, g => Gatling(g)),
            Part(14, "Railgun", 20, 80, 0, 0, 25, 3, 1, RailGun),
            Part(15, "Lens", 4, 30, 0, 0, 0, 0, 1, g => g.tag = "focuser"),
            Part(16, "Turret", 25, 120, 0, 0, 0, 0, 1, g => Turret(g, false, turretShot)),
            Part(17, "AI Turret", 25, 120, 0, 0, 0, 0, 1, g => Turret(g, true, turretShot)),
            Part(18, "Harpoon Cannon", 12, 60, 0, 0, 15, 3, 1, g => Cannon(g, harpoon))
        };
        foreach (GameObject w in weapons)
            w.GetComponent<cubeProps>().groupable = w.GetComponent<cubeProps>().ttType == 3;
        return weapons;
    }
}
