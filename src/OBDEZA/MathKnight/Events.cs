namespace OBDEZA.MathKnight
{
    public class EvtSpawnEnemy : BaseEvtArg<EvtSpawnEnemy>
    {
        public SpawnPoint spawnPoint;
        public BaseAgent agent;

        public static EvtSpawnEnemy Acquire(SpawnPoint pt, BaseAgent agt)
        {
            var e = _Acquire();
            e.spawnPoint = pt;
            e.agent = agt;
            return e;
        }
    }

    public class EvtDespawnEnemy : BaseEvtArg<EvtDespawnEnemy>
    {
        public BaseAgent agent;

        public static EvtDespawnEnemy Acquire(BaseAgent agt)
        {
            var e = _Acquire();
            e.agent = agt;
            return e;
        }
    }

    public class EvtHitEnemy : BaseEvtArg<EvtHitEnemy>
    {
        public BaseAgent agent;

        public static EvtHitEnemy Acquire(BaseAgent agt)
        {
            var e = _Acquire();
            e.agent = agt;
            return e;
        }
    }

    /// <summary>
    /// Fired when Calc is full; success tells whether the result is the expected one.
    /// </summary>
    public class EvtCalcDone : BaseEvtArg<EvtCalcDone>
    {
        public bool success;

        public static EvtCalcDone Acquire(bool success)
        {
            var e = _Acquire();
            e.success = success;
            return e;
        }
    }

    public class EvtPause : BaseEvtArg<EvtPause>
    {
        public static EvtPause Acquire() { return _Acquire(); }
    }

    public class EvtUnpause : BaseEvtArg<EvtUnpause>
    {
        public static EvtUnpause Acquire() { return _Acquire(); }
    }
}
