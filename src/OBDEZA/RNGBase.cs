namespace OBDEZA
{
    /// <summary>
    /// Xorshift32 generator; the state is never zero.
    /// </summary>
    public class RNG
    {
        uint m_state = 2463534242u;

        public void SetSeedFromSystemTime()
        {
            m_state = (uint)System.DateTime.Now.Ticks | 1u;
        }

        public uint GetUint()
        {
            m_state ^= m_state << 13;
            m_state ^= m_state >> 17;
            m_state ^= m_state << 5;
            return m_state;
        }
    }
}
