namespace Brivovel.Status
{
    /// <summary>
    /// The Waterproof status. It carries no logic of its own: while it is active, the Wet guard in
    /// WetColdRuntimeService refuses Wet by this effect's name.
    /// </summary>
    public class SE_WetImmunity : StatusEffect
    {
    }
}
