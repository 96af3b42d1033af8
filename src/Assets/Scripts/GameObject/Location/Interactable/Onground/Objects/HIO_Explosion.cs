/*
 * Reuses HIO_Bomb's behavior unchanged under its own type.
 */
namespace rpg.gameobject
{
    public class HIO_Explosion : HIO_Bomb
    {
    }
}
