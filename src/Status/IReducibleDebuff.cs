namespace Brivovel.Status
{
    /// <summary>
    /// A debuff whose remaining time can be shortened, as the first aid kit does on each tick.
    /// </summary>
    public interface IReducibleDebuff
    {
        void ReduceDuration(float seconds);
    }
}
