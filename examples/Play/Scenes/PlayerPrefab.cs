// The battle player (G16): the prefab a play scene's NetworkManager spawns for each connection, with the camera
// prefab it instantiates (playerBrain, cameraControl, the arms), the third-person body other players see (legs that
// plant their feet, the tools it holds, head and torso to hit, eyes and cosmetics) and the dead body; the tools
// (toolID 0 boarding axe, 1 revolver, 2 morning star, 3 boarding charge, 4 spyglass) and the charge a boarding charge
// plants (NetworkManager.spawnPrefabs[1]); the parts the player uses (19-23 a cabinet of each tool, 24 scrap box,
// 25 water); and the HUD parts of a play scene the player scripts read (hp and scrap bars, tool slots, blackout,
// water overlay, crosshair with its channel ring, sun) with the snow that follows the player.
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

public static partial class Scenes
{
    // The tag of the colliders E activates (playerBrain.activatableTag).
    public const string ActivatableTag = "Activatable";

    static readonly string[] toolNames = { "Boarding Axe", "Revolver", "Morning Star", "Boarding Charge", "Spyglass" };
    static GameObject[] tools;
    static GameObject armedCharge;

    // The tools by toolID, each swung or fired by its own trigger on the arms' animator (PrimaryAnim, SecondaryAnim)
    // with grip mode toolID; their hit effects.
    public static GameObject[] ToolPrefabs()
    {
        if (tools != null)
            return tools;
        GameObject hit = Effect("Hit Effect"), glance = Effect("Glance Effect"), miss = Effect("Miss Effect");
        GameObject repair = Effect("Repair Effect");
        tools = new GameObject[toolNames.Length];
        for (int i = 0; i < tools.Length; i++)
        {
            int id = i;
            tools[i] = Host.Prefab(toolNames[i], g =>
            {
                toolBase t = Tool(g, id);
                t.toolID = id;
                t.toolName = toolNames[id];
                t.gripMode = id;
                t.heldPosition = new Vector3(0, 0, 0.1f);
                t.a1HitSuccess = hit;
                t.a1HitFail = t.a2HitFail = glance;
                t.a1HitMiss = t.a2HitMiss = miss;
                t.a2HitSuccess = repair;
            });
        }
        return tools;
    }

    static toolBase Tool(GameObject g, int id)
    {
        switch (id)
        {
            case 0:
                return Melee(g.AddComponent<BoardingAxe>(), 20, 5, 0, "Axe Swing", "");
            case 1:
                Revolver r = g.AddComponent<Revolver>();
                r.selfA = g.AddComponent<Animator>();
                r.barrelTip = Obj("Barrel Tip", g.transform);
                r.barrelTip.transform.localPosition = new Vector3(0, 0.05f, 0.25f);
                r.ps = Add<ParticleSystem>("Muzzle Flash", r.barrelTip.transform);
                r.audSrc = g.AddComponent<AudioSource>();
                r.audSrc2 = g.AddComponent<AudioSource>();
                r.lr = Add<LineRenderer>("Tracer", g.transform);
                r.lr.sharedMaterial = new Material("Tracer");
                Set(r, "shells", Add<ParticleSystem>("Shells", g.transform));
                Set(r, "shellTransform", Obj("Ejection Port", g.transform).transform);
                Set(r, "playerAnimHash", "Fire");
                r.reloadTime = 0.6f;
                r.reach = 60;
                // Up to half a metre off at 30 m per unit of GetSpreadMult.
                r.ErrorAt30 = 0.5f;
                return Melee(r, 25, 0, 0, "Revolver Fire", "");
            case 2:
                return Melee(g.AddComponent<morningStar>(), 15, 10, 20, "Star Swing", "Star Repair");
            case 3:
                BoardingCharge c = g.AddComponent<BoardingCharge>();
                c.armedCharge = ArmedCharge();
                c.dropID = 1;
                return Melee(c, 0, 0, 0, "Place Charge", "");
            default:
                return Melee(g.AddComponent<SpyGlass>(), 0, 0, 0, "Spyglass", "");
        }
    }

    static toolBase Melee(toolBase t, int damage, int armorPen, int repairVal, string primary, string secondary)
    {
        t.damage = damage;
        t.armorPen = armorPen;
        t.repairVal = repairVal;
        t.PrimaryAnim = primary;
        t.SecondaryAnim = secondary;
        return t;
    }

    static GameObject Effect(string name)
    {
        return Host.Prefab(name, g => g.AddComponent<ParticleSystem>());
    }

    // A planted boarding charge: 60 damage with 10 penetration after 5 s.
    public static GameObject ArmedCharge()
    {
        if (armedCharge != null)
            return armedCharge;
        armedCharge = Host.Prefab("Armed Charge", g =>
        {
            g.AddComponent<NetworkIdentity>();
            ArmedCharge c = g.AddComponent<ArmedCharge>();
            c.detonationPS = Add<ParticleSystem>("Detonation", g.transform);
            c.placementSound = g.AddComponent<AudioSource>();
            c.detonationSound = g.AddComponent<AudioSource>();
            c.detonationSound.enabled = false;
            c.damage = 60;
            c.armorPen = 10;
            c.fuse = 5;
        });
        return armedCharge;
    }

    static GameObject[] PlayerParts()
    {
        GameObject[] cabinets = ToolPrefabs().Select((tool, i) => Part(19 + i, toolNames[i] + " Cabinet", 3, 40, 0, 0, 0, 0, 1, g =>
        {
            g.tag = ActivatableTag;
            toolCabinent c = g.AddComponent<toolCabinent>();
            c.toolCarried = tool;
            c.toolName = toolNames[i];
            c.toolCount = 2;
            c.hammers = new[] { Obj("Stored 1", g.transform), Obj("Stored 2", g.transform) };
        })).ToArray();
        return cabinets.Concat(new[]
        {
            // E held for a second takes its scrap (ten seconds on another team's ship).
            Part(24, "Scrap Box", 3, 40, 0, 0, 0, 0, 1, g =>
            {
                g.tag = ActivatableTag;
                scrapBox b = g.AddComponent<scrapBox>();
                b.scrapCount = 40;
                b.open = true;
                b.channelled = true;
                b.channelTime = 1;
            }),
            // A cell of water on the "Water" layer (4) to walk into; its surface is the cell's top, so a player's head
            // goes under when crouching.
            Part(25, "Water", 2, 40, 0, 0, 0, 0, 1, g =>
            {
                g.layer = 4;
                g.GetComponent<Collider>().isTrigger = true;
                GameObject surface = Obj("Surface", g.transform);
                surface.layer = 4;
                surface.transform.localPosition = new Vector3(0, 0.5f, 0);
                BoxCollider box = surface.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.center = new Vector3(0, -0.5f, 0);
                waterManager w = surface.AddComponent<waterManager>();
                w.splash = Effect("Splash");
                w.splashout = Effect("Splash Out");
                w.submerge = Effect("Submerge");
                w.emerge = Effect("Emerge");
            })
        }).ToArray();
    }

    static GameObject PlayerPrefab()
    {
        GameObject cam = Host.Prefab("Player Camera", g =>
        {
            g.tag = "MainCamera";
            Camera view = g.AddComponent<Camera>();
            Set(g.AddComponent<playerBrain>(), "activatableTag", ActivatableTag);
            g.AddComponent<UnityStandardAssets.ImageEffects.SunShafts>();
            // Child 0 is the arms (playercontrol.skeleton); their child 0 the arms' mesh, shown in sandbox mode.
            GameObject arms = Obj("Arms", g.transform, typeof(Animator));
            Obj("Arms Mesh", arms.transform, typeof(SkinnedMeshRenderer)).GetComponent<Renderer>().enabled = false;
            animationManager am = arms.AddComponent<animationManager>();
            am.a = arms.GetComponent<Animator>();
            am.rightHand = Obj("Right Hand", arms.transform);
            Set(am, "leftHand", Obj("Left Hand", arms.transform).transform);
            cameraControl cc = g.AddComponent<cameraControl>();
            cc.cam = view;
            cc.fpCam = Add<Camera>("Arms Camera", g.transform);
            cc.anim = am.a;
        });

        GameObject body = Host.Prefab("Third Person Body", g =>
        {
            g.AddComponent<Animator>();
            thirdPersonAnimationManager tp = g.AddComponent<thirdPersonAnimationManager>();
            Transform hand = Obj("Right Hand", g.transform).transform;
            hand.localPosition = new Vector3(0.25f, 0.9f, 0.2f);
            tp.tools = ToolPrefabs().Select(t =>
            {
                GameObject held = Object.Instantiate(t, hand);
                held.SetActive(false);
                return held;
            }).ToArray();
            // Each foot is cast for 1 m below its hip; the body follows the lower foot, 0.9 to 0.4 below the player's
            // centre, and stands tall with a foot 0.85 below its hip.
            tp.lFootIK = Obj("Left Foot IK", g.transform).transform;
            tp.rFootIK = Obj("Right Foot IK", g.transform).transform;
            tp.lFootIK.localPosition = new Vector3(-0.12f, 0, 0.05f);
            tp.rFootIK.localPosition = new Vector3(0.12f, 0, 0.05f);
            tp.lFootController = Leg(g, "Left", -0.12f, tp.lFootIK, out tp.lFoot);
            tp.rFootController = Leg(g, "Right", 0.12f, tp.rFootIK, out tp.rFoot);
            tp.heel = 0.05f;
            tp.tranSpeed = 4;
            Set(tp, "lowerBound", -0.9f);
            Set(tp, "upperBound", -0.4f);
            Set(tp, "crouchCurve", new AnimationCurve(new Keyframe(0.4f, 1), new Keyframe(0.85f, 0)));
            Set(tp, "leftFootDefault", new Vector3(-0.12f, 0, 0));
            Set(tp, "rightFootDefault", new Vector3(0.12f, 0, 0));
            // What shots and swings strike, on the players' layer; the head takes the revolver's head-shot bonus.
            BoxCollider torso = Add<BoxCollider>("Torso", g.transform);
            torso.center = new Vector3(0, 0.9f, 0);
            torso.size = new Vector3(0.5f, 0.7f, 0.3f);
            SphereCollider head = Add<SphereCollider>("Head", g.transform);
            head.center = new Vector3(0, 1.45f, 0);
            head.radius = 0.15f;
            head.tag = "head";
            torso.gameObject.layer = head.gameObject.layer = 17;
            // Body, helmet 0 and helmet 1, with the eye material at 1, 2 and 1.
            tp.ColorableRends = new Renderer[3];
            for (int i = 0; i < 3; i++)
            {
                tp.ColorableRends[i] = Add<SkinnedMeshRenderer>(i == 0 ? "Body" : "Helmet " + (i - 1), g.transform);
                tp.ColorableRends[i].sharedMaterials = new[] { new Material("Skin"), new Material("Eyes"), new Material("Eyes") };
            }
            tp.shoulderPad = Obj("Shoulder Pad", g.transform);
            tp.mustache = Obj("Mustache", g.transform);
        });

        GameObject dead = Host.Prefab("Dead Body", g =>
        {
            PlayerDummy dummy = g.AddComponent<PlayerDummy>();
            Obj("Torso", g.transform, typeof(Rigidbody), typeof(BoxCollider));
            dummy.helmets = new[] { Obj("Helmet 0", g.transform), Obj("Helmet 1", g.transform) };
            dummy.shoulderPad = Obj("Shoulder Pad", g.transform);
            dummy.mustache = Obj("Mustache", g.transform);
        });

        return Host.Prefab("Player", g =>
        {
            g.tag = "Player";
            g.layer = 17;
            g.AddComponent<NetworkIdentity>().localPlayerAuthority = true;
            CharacterController controller = g.AddComponent<CharacterController>();
            controller.height = 1.25f;
            controller.radius = 0.3f;
            CapsuleCollider capsule = g.AddComponent<CapsuleCollider>();
            capsule.height = 1.25f;
            capsule.radius = 0.3f;

            playercontrol pc = g.AddComponent<playercontrol>();
            pc.cam = cam;
            pc.TPSkele = body;
            pc.camHeight = 0.45f;
            pc.speedMax = 4f;
            pc.speedMod = 1f;
            pc.jumpSpeed = 5f;
            pc.gravity = 15f;
            pc.crouchSpeed = 0.05f;
            pc.jumpLimit = 0.5f;
            pc.reloadTime = 0.5f;
            Set(pc, "acceleration", 0.2f);
            Set(pc, "maxSlope", 45f);
            Set(pc, "ladderSpeed", 2f);
            Set(pc, "headBubbleLocation", 1.1f);
            Set(pc, "headBubbleRadius", 0.25f);
            Set(pc, "slideMag", 0.1f);
            Set(pc, "slideStart", 40f);
            Set(pc, "maxSlide", 20f);
            // Full speed on the flat, none on a wall (degrees).
            Set(pc, "slopeSlowCurve", new AnimationCurve(new Keyframe(0, 1), new Keyframe(90, 0)));

            g.AddComponent<commands>();
            playerHP hp = g.AddComponent<playerHP>();
            hp.hpMax = 100f;
            hp.TeamEyeColors = new[] { new Material("Blue Eyes"), new Material("Red Eyes") };
            GameObject anchor = Obj("Name Anchor", g.transform);
            Set(hp, "uiAnchor", anchor.transform);
            Set(hp, "nameplate", Add<TextMeshPro>("Nameplate", anchor.transform));
            Set(hp, "deadBody", dead);
            Set(hp, "pc", pc);
            Set(hp, "cc", controller);
            Set(hp, "slowMod", 0.01f);
            Set(hp, "npSize", 0.05f);
            Set(hp, "angleFade", 0.3f);
            Set(hp, "damageSlowRecoverySpeed", 0.05f);

            playerInventory inv = g.AddComponent<playerInventory>();
            inv.maxScrap = 100;
            inv.startScrap = 50f;
            inv.invSize = 3;
            g.AddComponent<syncPlayerPos>();
            g.AddComponent<syncPlayerRot>();
            g.AddComponent<playerCrewManager>();
        });
    }

    // A leg for playerIK: the hip 0.85 up holds the solver, then knee and foot 0.42 apart along the bones' -x (the
    // axis the solver aims), hanging down.
    static playerIK Leg(GameObject body, string side, float x, Transform target, out Transform foot)
    {
        Transform hip = Obj(side + " Hip", body.transform).transform;
        hip.localPosition = new Vector3(x, 0.85f, 0);
        hip.localRotation = Quaternion.Euler(0, 0, 90);
        Transform knee = Obj(side + " Knee", hip).transform;
        knee.localPosition = new Vector3(-0.42f, 0, 0);
        foot = Obj(side + " Foot", knee).transform;
        foot.localPosition = new Vector3(-0.42f, 0, 0);
        playerIK ik = hip.gameObject.AddComponent<playerIK>();
        ik.forearm = knee;
        ik.hand = foot;
        ik.target = target;
        ik.legFix = true;
        return ik;
    }

    // What the player scripts read from a play scene: the HUD's bars, tool slots (one icon per tool in each),
    // blackout and overlay, the crosshair, the sun; and the snow that follows the local player.
    static void PlayerHud(UI_HUDManager hud)
    {
        hud.hitpointsUI = Obj("HP Bar", hud.transform, typeof(Image));
        hud.hitpointsUI.AddComponent<UI_playerHP>().bar = hud.hitpointsUI.GetComponent<Image>();
        hud.scrapUI = Obj("Scrap Bar", hud.transform, typeof(Image));
        hud.scrapUI.AddComponent<UI_playerScrap>().bar = hud.scrapUI.GetComponent<Image>();
        hud.toolSlots = new Image[3];
        for (int s = 0; s < 3; s++)
        {
            hud.toolSlots[s] = Add<Image>("Tool Slot " + (s + 1), hud.transform);
            foreach (string tool in toolNames)
                Obj(tool + " Icon", hud.toolSlots[s].transform).SetActive(false);
        }
        hud.blackout = Obj("Blackout", hud.transform, typeof(Image));
        hud.blackout.SetActive(false);
        hud.waterOverlay = Obj("Water Overlay", hud.transform);
        hud.waterOverlay.SetActive(false);

        CrosshairManager ch = Add<CrosshairManager>("Crosshair", hud.transform);
        ch.note = Label("Crosshair Note", ch.transform);
        ch.dot = Obj("Crosshair Dot", ch.transform);
        ch.hitMarker = Obj("Hit Marker", ch.transform);
        ch.hitMarker.SetActive(false);
        ch.channelRing = Add<Image>("Channel Ring", ch.transform);
        Obj("Sun").tag = "sun";
        Add<SnowManager>("Snow", null).speedGain = 10;
    }
}
