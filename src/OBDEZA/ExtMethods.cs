using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ExtMethods
{
    public static class MonoBehaviourExt
    {
        /// <summary>
        /// Runs action once after the delay, by a coroutine on mb.
        /// </summary>
        public static void DelayExecute(this MonoBehaviour mb, Action action, float seconds)
        {
            mb.StartCoroutine(_Job_DelayExecute(action, seconds));
        }

        static IEnumerator _Job_DelayExecute(Action action, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }
    }

    public static class ComponentExt
    {
        public static T AssertGetComponent<T>(this Component c) where T : Component
        {
            T rlt = c.GetComponent<T>();
            Dbg.Assert(rlt != null, "AssertGetComponent: {0} has no {1}", c.name, typeof(T).Name);
            return rlt;
        }

        public static T AssertGetComponent<T>(this GameObject go) where T : Component
        {
            return go.transform.AssertGetComponent<T>();
        }

        public static T ForceGetComponent<T>(this Component c) where T : Component
        {
            T rlt = c.GetComponent<T>();
            if (rlt == null)
                rlt = c.gameObject.AddComponent<T>();
            return rlt;
        }
    }

    public static class ListExt
    {
        public static T RandomGetElem<T>(this List<T> list)
        {
            return list[UnityEngine.Random.Range(0, list.Count)];
        }
    }

    public static class TransformExt
    {
        /// <summary>
        /// Visits a transform, then everything below it, depth first.
        /// </summary>
        public struct TrRecurEnumerator
        {
            Stack<Transform> m_stack;
            Transform m_cur;

            public TrRecurEnumerator(Transform root)
            {
                m_stack = new Stack<Transform>();
                m_stack.Push(root);
                m_cur = null;
            }

            public bool MoveNext()
            {
                if (m_stack.Count == 0)
                    return false;

                m_cur = m_stack.Pop();
                for (int i = m_cur.childCount - 1; i >= 0; --i)
                {
                    m_stack.Push(m_cur.GetChild(i));
                }
                return true;
            }

            public Transform Current
            {
                get { return m_cur; }
            }
        }

        public static TrRecurEnumerator GetRecurEnumerator(Transform root)
        {
            return new TrRecurEnumerator(root);
        }
    }
}
