// Stand-in for the Panda behaviour tree asset: runs the tree "Root" of its scripts over the [Task] members of the scripts on the same GameObject.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace Panda
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public class TaskAttribute : Attribute { }

    public enum Status { Ready, Running, Succeeded, Failed }

    public enum UpdateOrder { Update, FixedUpdate, LateUpdate, Manual }

    /// <summary>
    /// The running task; a void task keeps running until it calls Succeed or Fail.
    /// </summary>
    public sealed class Task
    {
        internal Status m_status;

        public static Task current { get; internal set; }
        public bool isStarting { get; internal set; }
        public void Succeed() { m_status = Status.Succeeded; }
        public void Fail() { m_status = Status.Failed; }
    }

    public class PandaBehaviour : MonoBehaviour
    {
        public TextAsset[] scripts;
        public UpdateOrder tickOn = UpdateOrder.Update;

        Node m_root;
        bool m_compiled, m_rootDone;

        void Update() { if (tickOn == UpdateOrder.Update) Tick(); }
        void FixedUpdate() { if (tickOn == UpdateOrder.FixedUpdate) Tick(); }
        void LateUpdate() { if (tickOn == UpdateOrder.LateUpdate) Tick(); }

        /// <summary>
        /// One step of "Root": running nodes go on from where they were, a finished Root starts
        /// again on the next tick.
        /// </summary>
        public void Tick()
        {
            if (!m_compiled)
            {
                m_compiled = true;
                m_root = TreeCompiler.Compile(this);
            }
            if (m_root == null) return;
            if (m_rootDone)
            {
                m_root.Reset();
                m_rootDone = false;
            }
            if (m_root.Tick() != Status.Running) m_rootDone = true;
        }
    }

    abstract class Node
    {
        internal readonly List<Node> children = new List<Node>();
        internal abstract Status Tick();
        internal virtual void Reset() { foreach (var c in children) c.Reset(); }
    }

    sealed class Sequence : Node
    {
        readonly Status m_stopOn;
        int m_idx;
        bool m_childRunning;

        // a sequence stops at the first failure, a fallback at the first success
        internal Sequence(Status stopOn) { m_stopOn = stopOn; }

        internal override Status Tick()
        {
            for (; m_idx < children.Count; ++m_idx)
            {
                // a child entered anew starts anew, so a tree used twice runs twice
                if (!m_childRunning) children[m_idx].Reset();
                var s = children[m_idx].Tick();
                m_childRunning = s == Status.Running;
                if (s == Status.Running || s == m_stopOn) return s;
            }
            return m_stopOn == Status.Failed ? Status.Succeeded : Status.Failed;
        }

        internal override void Reset() { m_idx = 0; m_childRunning = false; base.Reset(); }
    }

    sealed class Not : Node
    {
        internal override Status Tick()
        {
            if (children.Count == 0) return Status.Failed;
            var s = children[0].Tick();
            return s == Status.Succeeded ? Status.Failed : (s == Status.Failed ? Status.Succeeded : s);
        }
    }

    sealed class While : Node
    {
        bool m_actionRunning;

        // the condition is ticked on every tick; when it fails, the running action is stopped
        internal override Status Tick()
        {
            if (children.Count < 2) return Status.Failed;
            var c = children[0].Tick();
            if (c != Status.Running) children[0].Reset();
            if (c != Status.Succeeded)
            {
                if (c == Status.Failed) Reset();
                return c;
            }
            if (!m_actionRunning) children[1].Reset();
            var s = children[1].Tick();
            m_actionRunning = s == Status.Running;
            return s;
        }

        internal override void Reset() { m_actionRunning = false; base.Reset(); }
    }

    sealed class TreeNode : Node
    {
        internal readonly string name;
        internal TreeNode target;

        internal TreeNode(string name) { this.name = name; }

        internal override Status Tick()
        {
            if (target != null) return target.Tick();
            return children.Count > 0 ? children[0].Tick() : Status.Failed;
        }

        internal override void Reset()
        {
            if (target != null) target.Reset();
            else base.Reset();
        }
    }

    sealed class WaitNode : Node
    {
        readonly float m_seconds;
        bool m_running;
        float m_start;

        internal WaitNode(float seconds) { m_seconds = seconds; }

        internal override Status Tick()
        {
            if (!m_running)
            {
                m_running = true;
                m_start = Time.time;
            }
            return Time.time - m_start >= m_seconds ? Status.Succeeded : Status.Running;
        }

        internal override void Reset() { m_running = false; }
    }

    sealed class TaskNode : Node
    {
        internal readonly string name;
        internal readonly object[] args;
        internal Func<bool> m_cond;
        internal Action m_action;
        readonly Task m_task = new Task();
        bool m_running;

        internal TaskNode(string name, object[] args) { this.name = name; this.args = args; }

        internal override Status Tick()
        {
            if (m_cond == null && m_action == null) return Status.Failed;
            var prev = Task.current;
            Task.current = m_task;
            try
            {
                if (m_cond != null) return m_cond() ? Status.Succeeded : Status.Failed;
                m_task.isStarting = !m_running;
                if (!m_running)
                {
                    m_running = true;
                    m_task.m_status = Status.Running;
                }
                m_action();
            }
            finally
            {
                Task.current = prev;
                m_task.isStarting = false;
            }
            if (m_task.m_status == Status.Running) return Status.Running;
            m_running = false;
            return m_task.m_status;
        }

        internal override void Reset() { m_running = false; }
    }

    static class TreeCompiler
    {
        const BindingFlags kDeclared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        struct Integral { internal double value; }

        internal static Node Compile(PandaBehaviour pb)
        {
            var trees = new Dictionary<string, TreeNode>();
            var refs = new List<TreeNode>();
            var tasks = new List<TaskNode>();
            foreach (var script in pb.scripts) if (script != null) _Parse(script.text, trees, refs, tasks);

            foreach (var r in refs)
                if (!trees.TryGetValue(r.name, out r.target)) Debug.LogError("Panda: unknown tree \"" + r.name + "\" on " + pb.name);
            foreach (var t in tasks) _Bind(t, pb);

            TreeNode root;
            if (trees.TryGetValue("Root", out root)) return root;
            Debug.LogError("Panda: no tree \"Root\" on " + pb.name);
            return null;
        }

        static void _Parse(string text, Dictionary<string, TreeNode> trees, List<TreeNode> refs, List<TaskNode> tasks)
        {
            var stack = new List<KeyValuePair<int, Node>>();
            foreach (var raw in text.Split('\n'))
            {
                var line = raw;
                int comment = line.IndexOf("//", StringComparison.Ordinal);
                if (comment >= 0) line = line.Substring(0, comment);
                if (line.Trim().Length == 0) continue;

                int indent = 0;
                foreach (char ch in line)
                {
                    if (ch == '\t') indent += 4;
                    else if (ch == ' ') indent += 1;
                    else break;
                }

                var node = _MakeNode(line.Trim(), tasks);
                while (stack.Count > 0 && stack[stack.Count - 1].Key >= indent) stack.RemoveAt(stack.Count - 1);
                var tree = node as TreeNode;
                if (stack.Count == 0)
                {
                    if (tree == null)
                    {
                        Debug.LogError("Panda: a top-level node must be tree(\"Name\"): " + line.Trim());
                        continue;
                    }
                    trees[tree.name] = tree;
                }
                else
                {
                    if (tree != null) refs.Add(tree);
                    stack[stack.Count - 1].Value.children.Add(node);
                }
                stack.Add(new KeyValuePair<int, Node>(indent, node));
            }
        }

        static Node _MakeNode(string text, List<TaskNode> tasks)
        {
            int open = text.IndexOf('(');
            string name = (open < 0 ? text : text.Substring(0, open)).Trim();
            var args = new List<object>();
            if (open >= 0)
            {
                int close = text.LastIndexOf(')');
                string inner = text.Substring(open + 1, (close > open ? close : text.Length) - open - 1);
                foreach (var token in _SplitArgs(inner)) args.Add(_ParseArg(token));
            }

            // Only these node names are built in; the Panda asset also has nodes such as parallel,
            // race, random, repeat and mute, which this stub treats as task names, so they find no
            // [Task], log an error and fail every tick.
            switch (name)
            {
                case "tree": return new TreeNode(args.Count > 0 ? args[0] as string : null);
                case "sequence": return new Sequence(Status.Failed);
                case "fallback": return new Sequence(Status.Succeeded);
                case "not": return new Not();
                case "while": return new While();
                case "Wait":
                    if (args.Count == 1 && (args[0] is double || args[0] is Integral))
                        return new WaitNode((float)_Number(args[0]));
                    break;
            }
            var task = new TaskNode(name, args.ToArray());
            tasks.Add(task);
            return task;
        }

        static List<string> _SplitArgs(string inner)
        {
            var list = new List<string>();
            if (inner.Trim().Length == 0) return list;
            bool quoted = false;
            int start = 0;
            for (int i = 0; i < inner.Length; ++i)
            {
                if (inner[i] == '"') quoted = !quoted;
                else if (inner[i] == ',' && !quoted)
                {
                    list.Add(inner.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            list.Add(inner.Substring(start).Trim());
            return list;
        }

        static object _ParseArg(string token)
        {
            if (token.Length >= 2 && token[0] == '"' && token[token.Length - 1] == '"') return token.Substring(1, token.Length - 2);
            if (token == "true") return true;
            if (token == "false") return false;
            double d;
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                bool integral = token.IndexOfAny(new[] { '.', 'e', 'E' }) < 0;
                return integral ? (object)new Integral { value = d } : d;
            }
            return token;
        }

        static double _Number(object arg) { return arg is Integral i ? i.value : (double)arg; }

        static bool _Convert(object[] args, ParameterInfo[] ps, out object[] values)
        {
            values = new object[args.Length];
            for (int i = 0; i < args.Length; ++i)
            {
                var pt = ps[i].ParameterType;
                var a = args[i];
                if (pt == typeof(string) && a is string) values[i] = a;
                else if (pt == typeof(bool) && a is bool) values[i] = a;
                else if (pt == typeof(int) && a is Integral) values[i] = (int)_Number(a);
                else if (pt == typeof(float) && (a is double || a is Integral)) values[i] = (float)_Number(a);
                else if (pt == typeof(double) && (a is double || a is Integral)) values[i] = _Number(a);
                else return false;
            }
            return true;
        }

        static object _Call(MethodInfo m, object target, object[] values)
        {
            try { return m.Invoke(target, values); }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        static void _Bind(TaskNode node, PandaBehaviour pb)
        {
            foreach (var comp in pb.GetComponents<MonoBehaviour>())
            {
                if (comp is PandaBehaviour) continue;
                for (var t = comp.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var member in t.GetMember(node.name, kDeclared))
                    {
                        if (!member.IsDefined(typeof(TaskAttribute), true)) continue;
                        var target = comp;
                        var method = member as MethodInfo;
                        object[] values;
                        if (method != null && method.GetParameters().Length == node.args.Length && _Convert(node.args, method.GetParameters(), out values))
                        {
                            if (method.ReturnType == typeof(bool)) { node.m_cond = () => (bool)_Call(method, target, values); return; }
                            if (method.ReturnType == typeof(void)) { node.m_action = () => _Call(method, target, values); return; }
                        }
                        var prop = member as PropertyInfo;
                        if (prop != null && prop.PropertyType == typeof(bool) && node.args.Length == 0)
                        {
                            node.m_cond = () => (bool)prop.GetValue(target);
                            return;
                        }
                        var field = member as FieldInfo;
                        if (field != null && field.FieldType == typeof(bool) && node.args.Length == 0)
                        {
                            node.m_cond = () => (bool)field.GetValue(target);
                            return;
                        }
                    }
                }
            }
            Debug.LogError("Panda: no [Task] " + node.name + " taking " + node.args.Length + " argument(s) of those types on " + pb.name);
        }
    }
}
