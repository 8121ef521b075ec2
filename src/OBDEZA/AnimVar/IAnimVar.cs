namespace OBDEZA.AnimVar
{
    /// <summary>
    /// What the time-based and the speed-based animated values have in common.
    /// </summary>
    public interface IAnimVar<T>
    {
        T curVal { get; }
        T target { get; set; }

        void Run();
        void End();
        void Pause();
        void Resume();
    }
}
