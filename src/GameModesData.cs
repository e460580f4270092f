/// <summary>
/// The game modes a battle scene's GMData runs.
/// </summary>
public class GameModesData
{
    // none: test scene with debug spawns; sand: sandbox; dm: team deathmatch; ctf: HUD on at the start.
    public enum GameModes
    {
        none,
        sand,
        dm,
        ctf
    }
}
