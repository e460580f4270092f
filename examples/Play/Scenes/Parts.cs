// The part catalogue (buildPrefabs.prefabs, indexed by part id) and the ship node (NetworkManager.spawnPrefabs[0]).
// Each part is a hangar prefab (cubeProps, hitpoints, a unit box) whose battlePF is its battle prefab: a networked
// shipPart (buildGO pointing back) with the part script and the inspector values it reads. Ids: 0 hull, 1 balloon
// (two cells tall), 2 propellor, 3 engine, 4 rudder, 5 ballast, 6 helm (with the speed and pressure gauges), 7 fixed
// cannon, 8 ram, 9 door, 10 ladder (climbable once down), 11 recon pod, 12 smoke screen, 13-18 weapons (Weapons.cs),
// 19-25 tool cabinets, scrap box and water (PlayerPrefab.cs); battle parts are on
// layer 8. Forces are in newtons and masses in kilograms: a balloon carries 1200 N, about 120 kg. Parts E activates
// are tagged ActivatableTag. The built-in AI ships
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
        projectile shot = Shot<projectile>("Cannon Shot", 3, 150, 20).GetComponent<projectile>();
        shot.blastRadius = 1;
        shot.armorPenetration = 5;
        parts = new[]
        {
            Part(0, "Hull", 10, 100, 0, 0, 0, 0, 1, null),
            Part(1, "Balloon", 4, 60, 1200, 0, 0, 0, 0.5f, g =>
            {
                Set(g.AddComponent<balloon>(), "dragCoefficient", 20f);
                // The envelope shows the ship's team.
                g.AddComponent<TeamColoredPart>().r = g.GetComponent<Renderer>();
                g.GetComponent<shipPart>().props.thrustOff = new Vector3(0, 0.5f, 0);
            }),
            Part(2, "Propellor", 5, 40, 200, 0, 10, 1, 1, g =>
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
                Set(e, "smps", Add<ParticleSystem>("Smoke", g.transform));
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
                b.lift = 150;
                Set(b, "pressureDraw", 10);
            }),
            // The wheel is the helm's child 0.
            Part(6, "Helm", 6, 60, 0, 0, 0, 0, 1, g =>
            {
                g.tag = ActivatableTag;
                Obj("Wheel", g.transform);
                g.AddComponent<controlStation>().a = g.AddComponent<Animator>();
                speedometer speed = Add<speedometer>("Speedometer", g.transform);
                speed.dial = Obj("Dial", speed.transform);
                manometer gauge = Add<manometer>("Manometer", g.transform);
                gauge.controller = gauge.gameObject.AddComponent<Animator>();
                gauge.dampTime = 0.5f;
            }),
            Part(7, "Fixed Cannon", 12, 60, 0, 0, 15, 3, 1, g => Cannon(g, shot)),
            // Its up axis is the spike: placed pointing forward, it hurts what it meets faster than 2 m/s.
            Part(8, "Ram", 30, 200, 0, 0, 0, 0, 1, g =>
            {
                g.GetComponent<Collider>().isTrigger = true;
                Ram r = g.AddComponent<Ram>();
                r.speedThreshold = 2;
                r.damageMultiplier = 0.05f;
                r.reflectionMultiplier = 0.5f;
                r.ps = g.AddComponent<ParticleSystem>();
                r.aud = g.AddComponent<AudioSource>();
            }),
            Part(9, "Door", 8, 80, 0, 0, 0, 0, 1, g =>
            {
                g.tag = ActivatableTag;
                g.AddComponent<Door>().a = g.AddComponent<Animator>();
            }),
            // Four rungs hanging below it; the ground check looks down from the lowest.
            Part(10, "Ladder", 4, 40, 0, 0, 0, 0, 1, g =>
            {
                g.tag = ActivatableTag;
                deployableLadder l = g.AddComponent<deployableLadder>();
                l.rungs = new GameObject[4];
                for (int i = 0; i < 4; i++)
                {
                    l.rungs[i] = Obj("Rung " + i, g.transform);
                    l.rungs[i].transform.localPosition = new Vector3(0, -0.05f, 0);
                }
                Set(l, "raycastPoint", Obj("Foot", l.rungs[3].transform).transform);
                // Climbed on its outer side, from its top to 2 m below it once lowered.
                BoxCollider climb = l.rungs[3].AddComponent<BoxCollider>();
                climb.isTrigger = true;
                climb.center = new Vector3(0.8f, 0.55f, 0);
                climb.size = new Vector3(0.6f, 2.5f, 0.8f);
                l.rungs[3].AddComponent<ladder>();
            }),
            Part(11, "Recon Pod", 15, 100, 0, 0, 10, 1, 1, g =>
            {
                g.tag = ActivatableTag;
                reconPod pod = g.AddComponent<reconPod>();
                pod.podDoor = Obj("Pod Door", g.transform);
                pod.particleEmit = Add<ParticleSystem>("Pod Smoke", g.transform).gameObject;
                // Players come out on the deck at its -x side, facing away from it.
                pod.respawnPosition = new Vector3(-1, 0.13f, 0);
            }),
            Part(12, "Smoke Screen", 10, 60, 0, 0, 0, 3, 1, g =>
            {
                SmokeScreen smoke = g.AddComponent<SmokeScreen>();
                Set(smoke, "sp", g.GetComponent<shipPart>());
                Set(smoke, "fluid", Obj("Fluid", g.transform).transform);
            })
        };
        // Hulls are armour: a hit loses 2 of its damage, less the shot's penetration.
        parts[0].GetComponent<cubeProps>().damageReduction = 2;
        parts[1].GetComponent<cubeProps>().brothers = new[] { Vector3.up };
        parts[1].GetComponent<cubeProps>().COMOffset = new Vector3(0, 0.5f, 0);
        parts[7].GetComponent<cubeProps>().groupable = true;
        parts[12].GetComponent<cubeProps>().groupable = true;
        // The helm is the ship's root part: parts no longer joined to it through their neighbours are cut off.
        parts[6].GetComponent<cubeProps>().battlePF.GetComponent<shipPart>().root = true;
        parts = parts.Concat(WeaponParts()).Concat(PlayerParts()).ToArray();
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
            g.layer = 8;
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
            // Steadies the ship: a turn dies down within seconds of letting go of the helm.
            g.AddComponent<Rigidbody>().angularDrag = 1f;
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

    // The network's spawnPrefabs: the ship node (0), the armed charge (1), then what else the server spawns for
    // client starts to make their copies of: the parts' battle prefabs and the shots of their guns.
    static void SpawnPrefabs(NetworkManager net)
    {
        net.spawnPrefabs.Add(ShipNode());
        net.spawnPrefabs.Add(ArmedCharge());
        foreach (GameObject part in PartPrefabs())
        {
            GameObject battle = part.GetComponent<cubeProps>().battlePF;
            net.spawnPrefabs.Add(battle);
            foreach (fixedCannon gun in battle.GetComponentsInChildren<fixedCannon>(true))
                if (gun.p != null && !net.spawnPrefabs.Contains(gun.p.gameObject))
                    net.spawnPrefabs.Add(gun.p.gameObject);
        }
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
