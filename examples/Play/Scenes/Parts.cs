// The part catalogue (buildPrefabs.prefabs, indexed by part id) and the ship node (NetworkManager.spawnPrefabs[0]).
// Each part is a hangar prefab (cubeProps, hitpoints, a unit box) whose battlePF is its battle prefab: a networked
// shipPart (buildGO pointing back) with the part script and the inspector values it reads. Ids: 0 hull, 1 balloon
// (two cells tall), 2 propellor, 3 engine, 4 rudder, 5 ballast, 6 helm, 7 fixed cannon. The built-in AI ships
// (GMData.aiShips) are text saves shipped with the game in Ships/.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public static partial class Scenes
{
    static GameObject[] parts;
    static GameObject shipNode;

    public static GameObject[] PartPrefabs()
    {
        if (parts != null)
            return parts;
        GameObject shot = Host.Prefab("Cannon Shot", g =>
        {
            g.AddComponent<NetworkIdentity>();
            projectile p = g.AddComponent<projectile>();
            p.lifeTime = 3;
            p.speed = 150;
            p.damage = 20;
        });
        parts = new[]
        {
            Part(0, "Hull", 10, 100, 0, 0, 0, 0, 1, null),
            Part(1, "Balloon", 4, 60, 400, 0, 0, 0, 0.5f, g =>
            {
                Set(g.AddComponent<balloon>(), "dragCoefficient", 1f);
                g.GetComponent<shipPart>().props.thrustOff = new Vector3(0, 0.5f, 0);
            }),
            Part(2, "Propellor", 5, 40, 30, 0, 10, 1, 1, g =>
            {
                propellor p = g.AddComponent<propellor>();
                p.a = g.AddComponent<Animator>();
                p.thrustDirection = Vector3.forward;
                p.speedMod = 3;
                Set(p, "pressureDraw", 10);
            }),
            Part(3, "Engine", 20, 80, 0, 100, 0, 2, 1, g =>
            {
                engine e = g.AddComponent<engine>();
                e.partData = g.GetComponent<shipPart>();
                e.ps = Add<ParticleSystem>("Exhaust", g.transform);
                ParticleSystem smoke = Add<ParticleSystem>("Smoke", g.transform);
                smoke.gameObject.SetActive(false);
                Set(e, "smps", smoke);
            }),
            Part(4, "Rudder", 3, 40, 0, 0, 5, 1, 1, g =>
            {
                rudder r = g.AddComponent<rudder>();
                r.a = g.AddComponent<Animator>();
                r.rudd = Obj("Fin", g.transform);
                r.ruddUp = Vector3.up;
                r.ruddFor = Vector3.forward;
                r.force = 10;
                r.draw = 5;
                g.GetComponent<shipPart>().props.thrustOff = new Vector3(0, 0, -0.5f);
            }),
            Part(5, "Ballast", 8, 50, 0, 0, 10, 1, 1, g =>
            {
                ballast b = g.AddComponent<ballast>();
                b.lift = 50;
                Set(b, "pressureDraw", 10);
            }),
            // The wheel is the helm's child 0.
            Part(6, "Helm", 6, 60, 0, 0, 0, 0, 1, g =>
            {
                Obj("Wheel", g.transform);
                g.AddComponent<controlStation>().a = g.AddComponent<Animator>();
            }),
            Part(7, "Fixed Cannon", 12, 60, 0, 0, 15, 3, 1, g =>
            {
                fixedCannon c = g.AddComponent<fixedCannon>();
                c.a = g.AddComponent<Animator>();
                c.barrel = Obj("Barrel", g.transform, typeof(MeshRenderer));
                c.barrel.GetComponent<Renderer>().sharedMaterial = new Material("Barrel");
                c.p = shot.GetComponent<projectile>();
                c.damage = 20;
                c.baseAccuracy = 1;
                c.pressureDraw = 15;
            })
        };
        parts[1].GetComponent<cubeProps>().brothers = new[] { Vector3.up };
        parts[1].GetComponent<cubeProps>().COMOffset = new Vector3(0, 0.5f, 0);
        parts[7].GetComponent<cubeProps>().groupable = true;
        return parts;
    }

    // A part's hangar prefab with its cubeProps, and its battle prefab built by battle.
    static GameObject Part(int id, string name, float mass, float hp, int thrust, int pressure, int draw, int ttType, float handScale, Action<GameObject> battle)
    {
        GameObject build = Host.Prefab(name, g =>
        {
            cubeProps cp = g.AddComponent<cubeProps>();
            cp.type = id;
            cp.mass = mass;
            cp.maxHp = hp;
            cp.thrust = thrust;
            cp.pressure = pressure;
            cp.pressureDraw = draw;
            cp.ttType = ttType;
            cp.handScale = handScale;
            g.AddComponent<hitpoints>().ObjID = id;
            Block(g, id);
        });
        build.GetComponent<cubeProps>().battlePF = Host.Prefab(name, g =>
        {
            g.AddComponent<NetworkIdentity>();
            g.AddComponent<shipPart>().buildGO = build;
            Block(g, id);
            battle?.Invoke(g);
        });
        return build;
    }

    // The part's placeholder box (the balloon's spans its two cells).
    static void Block(GameObject g, int id)
    {
        g.AddComponent<MeshRenderer>().sharedMaterial = new Material(g.name);
        if (id == 1)
        {
            BoxCollider box = g.AddComponent<BoxCollider>();
            box.center = new Vector3(0, 0.5f, 0);
            box.size = new Vector3(1, 2, 1);
        }
        else
            g.AddComponent<BoxCollider>();
    }

    // The ship root: its rigidbody, part registry, systems, position and rotation sync, the sounds the weapon groups
    // share (five per group) and the engine huff.
    public static GameObject ShipNode()
    {
        if (shipNode != null)
            return shipNode;
        shipNode = Host.Prefab("Airship", g =>
        {
            g.AddComponent<NetworkIdentity>().localPlayerAuthority = true;
            g.AddComponent<Rigidbody>();
            g.AddComponent<shipProps>();
            shipManager sm = g.AddComponent<shipManager>();
            sm.engineHuff = g.AddComponent<AudioSource>();
            sm.WeaponAudios = new shipManager.WeaponAudioGroup[4];
            for (int i = 0; i < 4; i++)
            {
                sm.WeaponAudios[i] = new shipManager.WeaponAudioGroup { audios = new AudioSource[5] };
                for (int j = 0; j < 5; j++)
                    sm.WeaponAudios[i].audios[j] = g.AddComponent<AudioSource>();
            }
            syncPos sync = g.AddComponent<syncPos>();
            Set(sync, "idealRot", Obj("Ideal Rotation", g.transform).transform);
            Set(sync, "maxAngle", 30f);
            Set(sync, "velocitySeekGain", 1f);
            Set(sync, "angVelocitySeekGain", 1f);
            g.AddComponent<syncRot>();
        });
        return shipNode;
    }

    // Dune, Undertow, Exam and Short, in the order AILobbyPlayer names them.
    public static TextAsset[] AiShips()
    {
        return new[] { "Dune", "Undertow", "Exam", "Short" }.Select(n =>
        {
            TextAsset t = new TextAsset(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Ships", n + ".txt")));
            t.name = n;
            return t;
        }).ToArray();
    }
}
