/// <summary>
/// Running numbers, one sequence per queue.
/// </summary>
public static class UID
{
    public enum Q
    {
        CR,
    }

    static readonly uint[] sm_next = new uint[System.Enum.GetValues(typeof(Q)).Length];

    public static uint Get(Q q)
    {
        return sm_next[(int)q]++;
    }
}
