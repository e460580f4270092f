// Scene "deathmatch": the team deathmatch play scene. Minimal for now.
public static partial class Scenes
{
    static void Deathmatch()
    {
        Battle(GameModesData.GameModes.dm);
    }
}
