// Stand-in for the Unity player itself: the host's scene list, the frame loop, messages to scripts, serialization on AddComponent and Instantiate, prefabs, coroutines and the contacts the host reports.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        struct Load
        {
            public int index;
            public LoadSceneMode mode;
            public AsyncOperation op;
        }

        /// <summary>
        /// Nesting of serializable classes is cut off after 7 levels here, while Unity's own
        /// serialization stops at a depth of 10.
        /// </summary>
        const int kMaxSerializeDepth = 7;
        const BindingFlags kDeclared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<string> s_sceneNames = new List<string>();
        static readonly List<Action> s_sceneBuilds = new List<Action>();
        static readonly List<Object> s_toDestroy = new List<Object>();
        static readonly List<Load> s_loads = new List<Load>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        static Scene s_active = new Scene { name = "", buildIndex = -1 };
        static bool s_building;
        static float s_fixedAccum;

        #region host calls
        /// <summary>
        /// Scenes in build order; build creates the scene's objects when it is loaded.
        /// </summary>
        public static void AddScene(string name, Action build)
        {
            s_sceneNames.Add(name);
            s_sceneBuilds.Add(build);
        }

        /// <summary>
        /// Names the user layers, from layer 8 on.
        /// </summary>
        public static void NameLayers(params string[] names)
        {
            LayerMask.s_user.Clear();
            for (int i = 0; i < names.Length; ++i) LayerMask.s_user[names[i]] = 8 + i;
        }

        /// <summary>
        /// Makes go an asset: out of the world until it is instantiated.
        /// </summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go.transform.DetachFromParent();
            go.m_isAsset = true;
            Refresh(go);
            return go;
        }

        public static void Frame()
        {
            Time.frameCount += 1;
            // Every frame lasts exactly 0.02 s of unscaled time, unlike Unity, where the step is
            // the real time the last frame took.
            Time.unscaledDeltaTime = 0.02f;
            Time.unscaledTime += 0.02f;
            float dt = 0.02f * Time.timeScale;
            Time.deltaTime = dt;
            Time.time += dt;
            Input.BeginFrame();

            foreach (var mb in _Scripts())
            {
                if (mb.enabled && mb.m_awoken && !mb.m_started && _Live(mb))
                {
                    mb.m_started = true;
                    _Send(mb, "Start");
                }
            }

            s_fixedAccum += dt;
            // This catch-up loop has no cap, unlike Unity, which bounds the time counted by
            // Time.maximumDeltaTime. Example: timeScale 3 gives dt 0.06, so with the default
            // fixedDeltaTime of 0.02 FixedUpdate runs three times in this frame.
            while (Time.fixedDeltaTime > 0f && s_fixedAccum >= Time.fixedDeltaTime - 1e-5f)
            {
                s_fixedAccum -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                _Broadcast("FixedUpdate");
                foreach (var rb in _Live<Rigidbody>()) rb.Step(Time.fixedDeltaTime);
                Time.deltaTime = dt;
            }

            foreach (var agent in _Live<NavMeshAgent>()) if (agent.enabled) agent.Step(dt);
            _Broadcast("Update");
            _StepCoroutines();
            _Broadcast("LateUpdate");
            GUI.drawn.Clear();
            // OnGUI is sent once per frame here; Unity calls it at least twice per frame, for
            // layout and repaint, and again for each input event.
            _Broadcast("OnGUI");
            _EndOfFrame();
        }

        /// <summary>
        /// The editor's gizmo pass, with every object selected.
        /// </summary>
        public static void DrawGizmos()
        {
            Gizmos.drawn.Clear();
            foreach (var mb in _Scripts())
            {
                if (!mb.enabled || !mb.m_awoken) continue;
                _Send(mb, "OnDrawGizmos");
                _Send(mb, "OnDrawGizmosSelected");
            }
        }

        public static void Quit()
        {
            foreach (var mb in _Scripts()) if (mb.m_awoken) _Send(mb, "OnApplicationQuit");
            _DestroyWorld();
        }

        /// <summary>
        /// Empties the world, scenes, input and time for the next run.
        /// </summary>
        public static void Reset()
        {
            _DestroyWorld();
            foreach (var go in s_objects) go.m_destroyed = true;
            s_objects.Clear();
            s_sceneNames.Clear();
            s_sceneBuilds.Clear();
            s_coroutines.Clear();
            s_active = new Scene { name = "", buildIndex = -1 };
            s_fixedAccum = 0f;
            Input.Reset();
            Time.time = Time.unscaledTime = Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            GUI.drawn.Clear();
            Gizmos.drawn.Clear();
        }

        public static void Collide(Collider a, Collider b, Vector3 point)
        {
            // Messages go to each collider's own GameObject whether or not a Rigidbody takes part;
            // Unity sends collision messages only when a non-kinematic Rigidbody is involved, and
            // also to the Rigidbody's object when the collider sits on a child.
            if (!_Touching(a) || !_Touching(b)) return;
            var ca = new Collision(a, b, point);
            var cb = new Collision(b, a, point);
            _SendContact(a.gameObject, "OnCollisionEnter", ca);
            _SendContact(b.gameObject, "OnCollisionEnter", cb);
        }

        /// <summary>
        /// OnCollisionStay to both, as each physics step sends while they touch.
        /// </summary>
        public static void CollideStay(Collider a, Collider b, Vector3 point)
        {
            if (!_Touching(a) || !_Touching(b)) return;
            _SendContact(a.gameObject, "OnCollisionStay", new Collision(a, b, point));
            _SendContact(b.gameObject, "OnCollisionStay", new Collision(b, a, point));
        }

        public static void Separate(Collider a, Collider b)
        {
            if (!_Touching(a) || !_Touching(b)) return;
            var ca = new Collision(a, b, null);
            var cb = new Collision(b, a, null);
            _SendContact(a.gameObject, "OnCollisionExit", ca);
            _SendContact(b.gameObject, "OnCollisionExit", cb);
        }

        public static void Trigger(Collider trigger, Collider other) { _TriggerMsg("OnTriggerEnter", trigger, other); }
        public static void TriggerStay(Collider trigger, Collider other) { _TriggerMsg("OnTriggerStay", trigger, other); }
        public static void TriggerExit(Collider trigger, Collider other) { _TriggerMsg("OnTriggerExit", trigger, other); }
        #endregion

        #region world
        internal static Scene ActiveScene { get { return s_active; } }
        internal static int SceneCount { get { return s_sceneNames.Count; } }
        internal static int SceneIndex(string name) { return s_sceneNames.IndexOf(name); }

        internal static void Register(GameObject go) { s_objects.Add(go); }

        static bool _InWorld(GameObject go) { return !go.m_destroyed && !go.transform.root.gameObject.m_isAsset; }
        static bool _LiveGO(GameObject go) { return _InWorld(go) && go.activeInHierarchy; }
        static bool _Live(MonoBehaviour mb) { return !mb.m_destroyed && _LiveGO(mb.gameObject); }
        static bool _Touching(Collider c) { return c != null && c.enabled && _LiveGO(c.gameObject); }

        internal static List<GameObject> LiveObjects()
        {
            var list = new List<GameObject>();
            foreach (var go in s_objects) if (_InWorld(go)) list.Add(go);
            return list;
        }

        static List<T> _Live<T>() where T : Component
        {
            var list = new List<T>();
            foreach (var go in LiveObjects())
                if (go.activeInHierarchy) foreach (var c in go.m_comps) if (c is T t && !c.m_destroyed) list.Add(t);
            return list;
        }

        static List<MonoBehaviour> _Scripts() { return _Live<MonoBehaviour>(); }

        static List<GameObject> _Hierarchy(GameObject go)
        {
            var list = new List<GameObject> { go };
            for (int i = 0; i < list.Count; ++i) foreach (var c in list[i].transform.m_children) list.Add(c.gameObject);
            return list;
        }

        /// <summary>
        /// Brings the scripts of go and all below it in line with their state: Awake once and
        /// OnEnable when live and enabled, OnDisable (and coroutines stopped) when not.
        /// </summary>
        internal static void Refresh(GameObject go)
        {
            if (go == null || s_building) return;
            foreach (var g in _Hierarchy(go))
            {
                foreach (var c in g.m_comps.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb == null || mb.m_destroyed || mb.m_awaking) continue;
                    bool live = _LiveGO(g);
                    if (live && !mb.m_awoken)
                    {
                        mb.m_awoken = mb.m_awaking = true;
                        _Send(mb, "Awake");
                        mb.m_awaking = false;
                        live = _LiveGO(g) && !mb.m_destroyed;
                    }
                    if (live && mb.enabled && !mb.m_onEnabled)
                    {
                        mb.m_onEnabled = true;
                        _Send(mb, "OnEnable");
                    }
                    else if ((!live || !mb.enabled) && mb.m_onEnabled)
                    {
                        mb.m_onEnabled = false;
                        _Send(mb, "OnDisable");
                    }
                    if (!live) StopCoroutines(mb);
                }
            }
        }

        internal static void KeepOnLoad(Object target)
        {
            // A child is handled by marking its root, whereas Unity applies DontDestroyOnLoad only
            // to root objects and logs a warning for any other.
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_keepOnLoad = true;
        }

        internal static void DestroyLater(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject || obj is Component)
            {
                if (!s_toDestroy.Contains(obj)) s_toDestroy.Add(obj);
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        static void _DestroyNow(Object obj)
        {
            var go = obj as GameObject;
            if (go != null)
            {
                if (go.m_destroyed) return;
                var all = _Hierarchy(go);
                foreach (var g in all) foreach (var c in g.m_comps.ToArray()) if (c is MonoBehaviour mb) _Kill(mb);
                go.transform.DetachFromParent();
                foreach (var g in all)
                {
                    g.m_destroyed = true;
                    foreach (var c in g.m_comps) c.m_destroyed = true;
                    s_objects.Remove(g);
                }
                return;
            }
            var comp = obj as Component;
            // Destroying a Transform is ignored without a message, while Unity logs an error for
            // it.
            if (comp == null || comp.m_destroyed || comp is Transform) return;
            if (comp is MonoBehaviour m) _Kill(m);
            comp.m_destroyed = true;
            comp.m_go.m_comps.Remove(comp);
        }

        static void _Kill(MonoBehaviour mb)
        {
            if (mb.m_destroyed) return;
            if (mb.m_onEnabled)
            {
                mb.m_onEnabled = false;
                _Send(mb, "OnDisable");
            }
            StopCoroutines(mb);
            if (mb.m_awoken) _Send(mb, "OnDestroy");
        }

        static void _DestroyWorld()
        {
            foreach (var go in s_objects.ToArray())
                if (!go.m_destroyed && go.transform.parent == null && !go.m_isAsset) _DestroyNow(go);
            s_toDestroy.Clear();
            s_loads.Clear();
        }

        static void _EndOfFrame()
        {
            while (s_toDestroy.Count > 0)
            {
                var obj = s_toDestroy[0];
                s_toDestroy.RemoveAt(0);
                _DestroyNow(obj);
            }
            while (s_loads.Count > 0)
            {
                var load = s_loads[0];
                s_loads.RemoveAt(0);
                _Switch(load);
            }
        }
        #endregion

        #region scenes
        internal static AsyncOperation QueueLoad(int index, string label, LoadSceneMode mode)
        {
            if (index < 0 || index >= s_sceneNames.Count)
            {
                Debug.LogError("Scene '" + label + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation();
            s_loads.Add(new Load { index = index, mode = mode, op = op });
            return op;
        }

        static void _Switch(Load load)
        {
            if (load.mode == LoadSceneMode.Single)
            {
                foreach (var go in s_objects.ToArray())
                    if (!go.m_destroyed && go.transform.parent == null && !go.m_isAsset && !go.m_keepOnLoad) _DestroyNow(go);
                s_active = new Scene { name = s_sceneNames[load.index], buildIndex = load.index };
            }

            // As a scene file would, every object exists before the first Awake runs.
            s_building = true;
            try { s_sceneBuilds[load.index](); }
            finally { s_building = false; }
            foreach (var go in s_objects.ToArray()) if (go.transform.parent == null && _InWorld(go)) Refresh(go);
            load.op.isDone = true;
        }
        #endregion

        #region messages
        static MethodInfo _FindMethod(Type type, string name, int argCount)
        {
            string key = type.FullName + "." + name + "/" + argCount;
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                foreach (var m in t.GetMethods(kDeclared))
                    if (m.Name == name && m.GetParameters().Length == argCount && !m.ContainsGenericParameters) { found = m; break; }
            s_methods[key] = found;
            return found;
        }

        static void _Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try { m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static void _Send(MonoBehaviour mb, string name)
        {
            var m = _FindMethod(mb.GetType(), name, 0);
            if (m != null) _Invoke(mb, m, null);
        }

        static void _Broadcast(string name)
        {
            foreach (var mb in _Scripts()) if (mb.m_started && mb.enabled && _Live(mb)) _Send(mb, name);
        }

        /// <summary>
        /// To every script on an active object, enabled or not; a missing receiver is not an error.
        /// </summary>
        internal static void SendMessage(GameObject go, string name, object value, bool hasValue)
        {
            if (!_LiveGO(go)) return;
            foreach (var c in go.m_comps.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed) continue;
                var m = hasValue ? _FindMethod(mb.GetType(), name, 1) : null;
                if (m != null)
                {
                    var pt = m.GetParameters()[0].ParameterType;
                    if (value == null ? !pt.IsValueType : pt.IsInstanceOfType(value))
                    {
                        _Invoke(mb, m, new[] { value });
                        continue;
                    }
                }
                m = _FindMethod(mb.GetType(), name, 0);
                if (m != null) _Invoke(mb, m, null);
            }
        }

        static void _SendContact(GameObject go, string name, object arg)
        {
            if (!_LiveGO(go)) return;
            foreach (var c in go.m_comps.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed) continue;
                var m = _FindMethod(mb.GetType(), name, 1);
                if (m != null) _Invoke(mb, m, new[] { arg });
            }
        }

        static void _TriggerMsg(string name, Collider trigger, Collider other)
        {
            if (!_Touching(trigger) || !_Touching(other)) return;
            _SendContact(trigger.gameObject, name, other);
            _SendContact(other.gameObject, name, trigger);
        }
        #endregion

        #region coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            var co = new Coroutine { m_owner = mb, m_routine = routine };
            if (!_Live(mb))
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
                return co;
            }
            s_coroutines.Add(co);
            _Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in s_coroutines) if (co.m_owner == mb) co.m_done = true;
        }

        static void _Step(Coroutine co)
        {
            co.m_waitOp = null;
            co.m_resumeTime = 0f;
            bool more;
            try { more = co.m_routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more)
            {
                co.m_done = true;
                return;
            }
            co.m_resumeFrame = Time.frameCount + 1;
            // Any other yielded value, a Coroutine, WaitForFixedUpdate or WaitForEndOfFrame
            // included, resumes on the next frame after Update; Unity waits for a yielded
            // coroutine to finish and resumes the other two after physics or at the end of the
            // frame.
            var y = co.m_routine.Current;
            if (y is WaitForSeconds w) co.m_resumeTime = Time.time + w.m_Seconds;
            else if (y is AsyncOperation op) co.m_waitOp = op;
        }

        static void _StepCoroutines()
        {
            foreach (var co in s_coroutines.ToArray())
            {
                if (co.m_done) continue;
                if (!_Live(co.m_owner)) { co.m_done = true; continue; }
                if (Time.frameCount < co.m_resumeFrame || Time.time < co.m_resumeTime || (co.m_waitOp != null && !co.m_waitOp.isDone)) continue;
                _Step(co);
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }
        #endregion

        #region serialization
        /// <summary>
        /// Fields Unity serializes: public or [SerializeField], not readonly or [NonSerialized], of a
        /// serializable type.
        /// </summary>
        static FieldInfo[] _SerializedFields(Type type)
        {
            FieldInfo[] fields;
            if (s_fields.TryGetValue(type, out fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(kDeclared))
                    if (!f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && _IsSerializable(f.FieldType))
                        list.Add(f);
            return s_fields[type] = list.ToArray();
        }

        static bool _IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static bool _IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false)
                && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        static bool _IsSerializable(Type t)
        {
            // Every struct counts as serializable here, but Unity serializes a custom struct only
            // when it is marked [Serializable].
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && _IsSerializable(t.GetElementType());
            if (_IsList(t)) return _IsSerializable(t.GetGenericArguments()[0]);
            return _IsSerializableClass(t);
        }

        /// <summary>
        /// Leaves no serialized array, List or [Serializable] class field null, as after Unity loads
        /// an object.
        /// </summary>
        internal static void InitSerialized(object target, int depth)
        {
            if (depth > kMaxSerializeDepth) return;
            foreach (var f in _SerializedFields(target.GetType()))
            {
                var v = f.GetValue(target);
                var ft = f.FieldType;
                if (v == null)
                {
                    if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (_IsList(ft) || _IsSerializableClass(ft)) v = Activator.CreateInstance(ft, true);
                    else continue;
                    f.SetValue(target, v);
                }
                if (!(v is Object) && _IsSerializableClass(v.GetType())) InitSerialized(v, depth + 1);
            }
        }

        static object _CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            var o = v as Object;
            if (o != null)
            {
                Object copy;
                return map.TryGetValue(o, out copy) ? copy : o;
            }
            var t = v.GetType();
            if (t.IsArray)
            {
                var a = (Array)v;
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; ++i) n.SetValue(_CopyValue(a.GetValue(i), map, depth), i);
                return n;
            }
            if (_IsList(t))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) n.Add(_CopyValue(e, map, depth));
                return n;
            }
            if (_IsSerializableClass(t) && depth < kMaxSerializeDepth)
            {
                var n = Activator.CreateInstance(t, true);
                foreach (var f in _SerializedFields(t)) f.SetValue(n, _CopyValue(f.GetValue(v), map, depth + 1));
                return n;
            }
            return v;
        }

        /// <summary>
        /// Copies the whole hierarchy with its serialized fields; references into the copied
        /// hierarchy point at the copies. Awake and OnEnable of the copies run before it returns.
        /// </summary>
        internal static Object Clone(Object original)
        {
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null) return original.CopyAsNew();

            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = _CopyGO(go, null, map, pairs);
            foreach (var p in pairs)
            {
                foreach (var f in _SerializedFields(p.Key.GetType())) f.SetValue(p.Value, _CopyValue(f.GetValue(p.Key), map, 0));
                InitSerialized(p.Value, 0);
            }
            root.name = go.name + "(Clone)";
            root.transform.localPosition = go.transform.position;
            root.transform.localRotation = go.transform.rotation;
            root.m_isAsset = false;
            Refresh(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject _CopyGO(GameObject src, GameObject parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var dst = new GameObject(src.name);
            // the copy stays out of the world until it is complete
            if (parent == null) dst.m_isAsset = true;
            else dst.transform.SetParent(parent.transform, false);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.m_active = src.m_active;
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localRotation = src.transform.localRotation;
            dst.transform.localScale = src.transform.localScale;
            foreach (var c in src.m_comps)
            {
                if (c is Transform || c.m_destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_go = dst;
                dst.m_comps.Add(nc);
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (var child in src.transform.m_children.ToArray()) _CopyGO(child.gameObject, dst, map, pairs);
            return dst;
        }
        #endregion
    }
}
