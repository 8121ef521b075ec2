/*
 * Time-driven values for Unity that move from a start toward a target. BasicAnimVar turns elapsed
 * Time.time into a 0..1 progress against a fixed duration, and each subclass maps that fraction to
 * a value by lerp, slerp, curve or threshold; reading curVal at full progress switches the state
 * to Ended, so later reads return the target. SpeedAnimVar instead stores its current value and
 * moves it toward the target at a fixed rate by the time elapsed since the last read. Both split
 * elapsed time into an accumulated part plus the span since the last start, which lets Pause and
 * Resume freeze and continue the clock.
 */
using UnityEngine;
using System;

// General Use
namespace OBDEZA.AnimVar
{
    /// <summary>
    /// Subclasses supply only _GetValue; timing, state and the end check live here.
    /// </summary>
    [Serializable]
    public abstract class BasicAnimVar<T>: IAnimVar<T>
    {
        public enum EState
        {
            Ended,
            Running,
            Paused
        }

        [SerializeField]
        protected float     m_duration = 1.0f;

        [SerializeField]
        protected T         m_start;

        [SerializeField]
        protected T         m_target;


        /// <summary>
        /// m_innerDuration holds time accumulated before the last pause; m_prevStartTime is the
        /// Time.time at which the current running span began.
        /// </summary>
        protected float     m_innerDuration;
        /// <summary>
        /// Starts at zero, so until Revert or Run sets it, elapsed time is measured from Time.time
        /// zero.
        /// </summary>
        protected float     m_prevStartTime;
        protected EState    m_eState = EState.Running;

        abstract protected T _GetValue(float perc);

        // ctor
        public BasicAnimVar()
            : this(default(T), default(T))
        {
        }

        public BasicAnimVar(T start)
            : this(start, start)
        {
        }

        public BasicAnimVar(T start, T target)
        {
            m_start = start;
            m_target = target;
        }

        public EState curState { get { return m_eState; } }

        public T curVal
        {
            get
            {
                if (m_eState == EState.Ended)
                {
                    // if ended, return target directly
                    return m_target;
                }
                else
                {
                    // Example: duration 2, 0.5 s accumulated, running for another 0.5 s gives
                    // elapsed 1.0 and perc 0.5.
                    float perc = percentage;

                    // call inner function
                    T val = _GetValue(perc);

                    // Ending happens only as a side effect of reading curVal, so the state stays
                    // Running until someone reads the value at full progress.
                    if (perc >= 1.0f)
                        End(); // no need to update anymore

                    return val;
                }
            }
        }

        public T target
        {
            get { return m_target; }
            set { m_target = value; }
        }


        protected virtual float percentage
        {
            get
            {
                float elapsed =
                    m_innerDuration +
                    (m_eState == EState.Running ? (Time.time - m_prevStartTime) : 0.0f);

                // InverseLerp clamps to 0..1, so perc never exceeds 1; with m_duration 0 it
                // returns 0, leaving the value at start.
                return Mathf.InverseLerp(0.0f, m_duration, elapsed);
            }
        }

        /// <summary>
        /// Only restarts an Ended var; Running or Paused ones are left as they are. Revert moves
        /// the clock to now before the state returns to Running.
        /// </summary>
        public void Run()
        {
            if (m_eState != EState.Ended)
                return;

            // revert
            Revert();

            // reset
            m_eState = EState.Running;
        }

        public void End()
        {
            m_eState = EState.Ended;
        }

        /// <summary>
        /// Rewinds progress to zero from now without changing state; with stop true it also ends,
        /// so curVal then returns target.
        /// </summary>
        public void Revert(bool stop = false)
        {
            m_innerDuration = 0.0f;
            m_prevStartTime = Time.time;
            if (stop)
                End();
        }

        /// <summary>
        /// Folds the running span into m_innerDuration so progress stops advancing. Example:
        /// started at 3 s and paused at 4 s stores 1 s.
        /// </summary>
        public void Pause()
        {
            if (m_eState == EState.Running)
            {
                m_eState = EState.Paused;
                m_innerDuration += (Time.time - m_prevStartTime);
            }
        }

        /// <summary>
        /// Begins a new span at now, so the paused interval is never counted.
        /// </summary>
        public void Resume()
        {
            if (m_eState == EState.Paused)
            {
                m_prevStartTime = Time.time;
                m_eState = EState.Running;
            }
        }

    }//BasicAnimVar<T>


    [Serializable]
    public class BasicBoolAnimVar : BasicAnimVar<bool>
    {
        /// <summary>
        /// The value flips from start to target once progress reaches this fraction; the default of
        /// 1 flips only at the end.
        /// </summary>
        public float m_percThres = 1.0f;

        protected override bool _GetValue(float perc)
        {
            return perc < m_percThres ? m_start : m_target;
        }
    }

    [Serializable]
    public class BasicCurveBoolAnimVar : BasicAnimVar<bool>
    {
        public AnimationCurve m_curve;

        /// <summary>
        /// Returns start until the curve output reaches 1; once raw progress reaches 1, curVal ends
        /// and returns target regardless of the curve.
        /// </summary>
        protected override bool _GetValue(float perc)
        {
            if (m_curve != null)
                perc = m_curve.Evaluate(perc);

            return perc < 1.0f ? m_start : m_target;
        }
    }

    [Serializable]
    public class BasicFloatAnimVar : BasicAnimVar<float>
    {
        protected override float _GetValue(float perc)
        {
            return Mathf.Lerp(m_start, m_target, perc);
        }
    }

    [Serializable]
    public class BasicCurveFloatAnimVar : BasicAnimVar<float>
    {
        public AnimationCurve m_curve;
        public bool m_extrapolate;

        protected override float _GetValue(float perc)
        {
            if (m_curve != null)
                perc = m_curve.Evaluate(perc);

            // Mathf.Lerp clamps perc to 0..1, cutting off any curve overshoot; m_extrapolate
            // switches to Misc.Lerp instead.
            return m_extrapolate ? Misc.Lerp(m_start, m_target, perc)
                                  : Mathf.Lerp(m_start, m_target, perc);
        }
    }

    [Serializable]
    public class BasicVector2AnimVar : BasicAnimVar<Vector2>
    {
        protected override Vector2 _GetValue(float perc)
        {
            return Vector2.Lerp(m_start, m_target, perc);
        }
    }

    [Serializable]
    public class BasicCurveVector2AnimVar : BasicAnimVar<Vector2>
    {
        public AnimationCurve m_curve;
        public bool m_extrapolate;

        protected override Vector2 _GetValue(float perc)
        {
            if (m_curve != null)
                perc = m_curve.Evaluate(perc);

            return m_extrapolate ? Misc.Lerp(m_start, m_target, perc)
                                  : Vector2.Lerp(m_start, m_target, perc);
        }
    }

    [Serializable]
    public class BasicVector3AnimVar : BasicAnimVar<Vector3>
    {
        protected override Vector3 _GetValue(float perc)
        {
            return Vector3.Lerp(m_start, m_target, perc);
        }
    }

    [Serializable]
    public class BasicCurveVector3AnimVar : BasicAnimVar<Vector3>
    {
        public AnimationCurve m_curve;
        public bool m_extrapolate;

        protected override Vector3 _GetValue(float perc)
        {
            if (m_curve != null)
                perc = m_curve.Evaluate(perc);

            return m_extrapolate ? Misc.Lerp(m_start, m_target, perc)
                                  : Vector3.Lerp(m_start, m_target, perc);
        }
    }

    [Serializable]
    public class BasicQuaternionAnimVar : BasicAnimVar<Quaternion>
    {
        public bool m_useSLerp;

        protected override Quaternion _GetValue(float perc)
        {
            // Slerp follows the arc at constant angular speed; Lerp interpolates the components
            // and normalizes the result.
            if (m_useSLerp)
                return Quaternion.Slerp(m_start, m_target, perc);
            else
                return Quaternion.Lerp(m_start, m_target, perc);
        }
    }

    [Serializable]
    public class BasicCurveQuaternionAnimVar : BasicAnimVar<Quaternion>
    {
        public AnimationCurve m_curve;
        public bool m_useSLerp;

        protected override Quaternion _GetValue(float perc)
        {
            if (m_curve != null)
                perc = m_curve.Evaluate(perc);

            if (m_useSLerp)
                return Quaternion.Slerp(m_start, m_target, perc);
            else
                return Quaternion.Lerp(m_start, m_target, perc);
        }
    }

}

// specialized use: speed anim var
namespace OBDEZA.AnimVar
{
    /// <summary>
    /// Holds the current value itself and advances it on reads. Reaching the target does not end
    /// it; the state stays Running until End is called.
    /// </summary>
    public abstract class SpeedAnimVar<T>: IAnimVar<T>
    {
        public enum EState
        {
            Ended,
            Running,
            Paused
        }

        [SerializeField]
        protected float     m_speed = 1.0f;

        [SerializeField]
        protected T         m_start;

        [SerializeField]
        protected T         m_curVal;

        [SerializeField]
        protected T         m_target;


        protected float     m_accumDelta;
        protected float     m_prevStartTime;
        protected EState    m_eState = EState.Running;

        abstract protected void _UpdateVal(float deltaTime);


        // ctor
        protected SpeedAnimVar()
        {
        }

        public EState curState { get { return m_eState; } }

        public float speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        public T startVal
        {
            get { return m_start; }
            set { m_start = value; }
        }

        public T curVal
        {
            get
            {
                // The Time.time check makes repeated reads in the same frame return the same
                // value. _ClearTime restarts the span before stepping, so each second is counted
                // once. Example: speed 2, last read at 1.0 s, next read at 1.5 s moves by at most
                // 1.0.
                if (m_eState == EState.Running && m_prevStartTime!=Time.time)
                {
                    float elapsed = m_accumDelta + Time.time - m_prevStartTime;
                    _ClearTime();

                    _UpdateVal(elapsed);
                }

                return m_curVal;
            }

            // Assigns the value directly without touching the clock or state.
            set { m_curVal = value; }
        }

        public T target
        {
            get { return m_target; }
            set { m_target = value; }
        }

        public void Run()
        {
            if (m_eState != EState.Ended)
                return;

            // revert
            _ClearTime();

            // reset
            m_eState = EState.Running;
        }

        public void End()
        {
            m_eState    = EState.Ended;
            // Ending snaps the stored value to the target.
            m_curVal    = m_target;
        }

        /// <summary>
        /// Restarts the clock and jumps back to the start value without changing state.
        /// </summary>
        public void Revert()
        {
            _ClearTime();
            m_curVal    = m_start;
        }

        public void Pause()
        {
            if (m_eState == EState.Running)
            {
                m_eState = EState.Paused;
                // The banked span is added back on the first read after Resume.
                m_accumDelta += (Time.time - m_prevStartTime);
            }
        }

        public void Resume()
        {
            if (m_eState == EState.Paused)
            {
                m_prevStartTime = Time.time;
                m_eState = EState.Running;
            }
        }


        void _ClearTime()
        {
            m_accumDelta    = 0.0f;
            m_prevStartTime = Time.time;
        }

    }//SpeedAnimVar<T>


    [Serializable]
    public class FloatSpeedAnimVar: SpeedAnimVar<float>
    {
        protected override void _UpdateVal(float deltaTime)
        {
            // MoveTowards never overshoots the target; m_speed is in units per second.
            m_curVal = Mathf.MoveTowards(m_curVal, m_target, deltaTime * m_speed);
        }
    }


    [Serializable]
    public class Vector2SpeedAnimVar: SpeedAnimVar<Vector2>
    {
        protected override void _UpdateVal(float deltaTime)
        {
            m_curVal = Vector2.MoveTowards(m_curVal, m_target, deltaTime * m_speed);
        }
    }


    [Serializable]
    public class Vector3SpeedAnimVar: SpeedAnimVar<Vector3>
    {
        protected override void _UpdateVal(float deltaTime)
        {
            m_curVal = Vector3.MoveTowards(m_curVal, m_target, deltaTime * m_speed);
        }
    }


    [Serializable]
    public class QuaternionSpeedAnimVar: SpeedAnimVar<Quaternion>
    {
        protected override void _UpdateVal(float deltaTime)
        {
            // RotateTowards takes its maximum step in degrees, so speed here is in degrees per
            // second.
            m_curVal = Quaternion.RotateTowards(m_curVal, m_target, deltaTime * m_speed);
        }
    }
}
