// Scene "deathmatch" (3): the lobby's play scene. Battle's HUD, spawn manager (eight ship spawn points, four per
// team, and the player spawn) and part catalogue, with GMData in the start's mode (deathmatch unless set): the
// scoreboard (its container and row prefab, blue and red) and four capture beacons between the teams.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void Deathmatch()
    {
        GMData gm = Battle(Settings.mode);
        UI_HUDManager hud = gm.gameTimeText.transform.parent.GetComponent<UI_HUDManager>();
        gm.blueTeamColor = new Color(0, 0.2f, 1);
        gm.redTeamColor = Color.red;
        gm.ScoreboardContainer = Obj("Scoreboard", hud.transform).transform;
        gm.ScoreboardPlayerPrefab = Host.Prefab("Scoreboard Row", g =>
        {
            ScoreboardPlayer row = g.AddComponent<ScoreboardPlayer>();
            row.bg = g.AddComponent<Image>();
            row.name = Label("Row Name", g.transform);
            row.shipDamage = Label("Row Damage", g.transform, "0");
            row.shipRepair = Label("Row Repairs", g.transform, "0");
            row.kills = Label("Row Kills", g.transform, "0");
        });
        // Beacons 150 or more from every spawn point, so no team starts on one.
        Vector3[] beacons = { new Vector3(0, 100, -150), new Vector3(0, 100, 150), new Vector3(-250, 100, 0), new Vector3(250, 100, 0) };
        gm.captureBeacons = new GMData.CaptureBeacon[4];
        for (int i = 0; i < 4; i++)
        {
            SpriteRenderer sprite = Add<SpriteRenderer>("Beacon " + (i + 1));
            sprite.transform.position = beacons[i];
            gm.captureBeacons[i] = new GMData.CaptureBeacon { position = beacons[i], owner = -1, sprite = sprite };
        }
    }

    // Every play scene's HUD: the victory message, each team's status and the death message.
    static void MatchHud(UI_HUDManager hud)
    {
        hud.victoryText = Label("Victory Message", hud.transform);
        hud.victoryText.gameObject.SetActive(false);
        hud.teamStatus = new[] { Label("Blue Status", hud.transform), Label("Red Status", hud.transform) };
        hud.deathText = Label("Death Message", hud.transform, "You died");
        hud.deathText.gameObject.SetActive(false);
    }
}
