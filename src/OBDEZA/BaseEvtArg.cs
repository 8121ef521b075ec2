namespace OBDEZA
{
    /// <summary>
    /// A pooled event argument named after its class, which is the event name subscribers use.
    /// </summary>
    public abstract class BaseEvtArg<T> : EvtArg where T : BaseEvtArg<T>, new()
    {
        static readonly int sm_gid = sg_guid++;

        public override string Name { get { return typeof(T).Name; } }
        public override int GID { get { return sm_gid; } }
        public override bool AutoRelease { get { return true; } }

        public override void Release()
        {
            Mem.Del((T)this);
        }

        protected static T _Acquire()
        {
            return Mem.New<T>();
        }
    }

    /// <summary>
    /// Fired to put the level back for the player; SR_TransformMover applies its ResetMode.
    /// </summary>
    public class EvtResetPlayer : BaseEvtArg<EvtResetPlayer>
    {
        public static EvtResetPlayer Acquire() { return _Acquire(); }
    }
}
