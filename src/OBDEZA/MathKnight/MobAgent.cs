/*
 * Holds the timer record shared by agent timing tasks, and a mob agent that calls Die after the
 * base hit reaction once HP reaches zero or below.
 */
using UnityEngine;

namespace OBDEZA.MathKnight
{
    public class WaitTimeData
    {
        public float startTime;
        public float duration;
    }

    public class MobAgent: BaseAgent
    {
        protected override void Start()
        {
            base.Start();
        }

        public override void OnBeHit(Collision c, PlayerCtrl pctrl)
        {
            base.OnBeHit(c, pctrl);

            if (_bdata.HP <= 0) {
                Die();
            }
        }

        public override void OnHit(Collision c, PlayerCtrl pctrl)
        {
            base.OnHit(c, pctrl);
        }
    }
}
