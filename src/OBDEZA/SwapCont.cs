/*
 * Holds two references in the main and sub slots, which Swap exchanges. The class constraint
 * limits T to reference types.
 */
namespace OBDEZA
{
    public class SwapCont<T> where T : class
    {
        T m_First;
        T m_Second;

        public SwapCont( T t0, T t1) {
            m_First = t0;
            m_Second = t1;
        }

        public T main { set { m_First = value; } get { return m_First; } }
        public T sub { set { m_Second = value; } get { return m_Second; } }

        /// <summary>
        /// Three assignments through a temporary, so after Swap main returns what sub held before
        /// and sub returns what main held.
        /// </summary>
        public void Swap() {
            T t = m_First;
            m_First = m_Second;
            m_Second = t;
        }
    }
}
