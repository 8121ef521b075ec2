namespace OBDEZA
{
    /// <summary>
    /// Hooks for objects that pools hand out again.
    /// </summary>
    public interface IRecyclable
    {
        void OnSpawn();
        void OnDespawn();
    }
}
