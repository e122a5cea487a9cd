// Stand-in for the Unity engine, written from this plug-in's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    public class Object
    {
        private static int s_nextId;
        internal static readonly List<Object> s_live = new List<Object>();

        private int m_instanceId;
        internal bool m_destroyed;
        internal bool m_dontDestroyOnLoad;
        private string m_name = "";

        public Object()
        {
            Register();
        }

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// Ids here count up from 1 for every object created, whether or not it belongs to a scene;
        /// Unity gives objects created at run time negative ids.
        /// </summary>
        public int GetInstanceID()
        {
            return m_instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return this == (Object)other;
        }

        public override int GetHashCode()
        {
            return m_instanceId;
        }

        internal static bool IsNull(Object o)
        {
            return (object)o == null || o.m_destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        // The engine's own state is copied as it is (shallow; engine types holding containers copy them
        // in their override); a script's fields are copied as the engine's serializer does.
        internal virtual Object CloneObject()
        {
            Object copy = (Object)MemberwiseClone();
            copy.Register();
            copy.m_destroyed = false;
            copy.m_dontDestroyOnLoad = false;
            if (!(copy is Component))
            {
                copy.name = name + "(Clone)";
            }
            Serialization.CopyScriptFields(this, copy);
            return copy;
        }

        private void Register()
        {
            m_instanceId = ++s_nextId;
            s_live.Add(this);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        public static Object Instantiate(Object original)
        {
            return Instantiate(original, null, false);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Instantiate(original, position, rotation, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            Object copy = Instantiate(original, parent, false);
            Transform t = TransformOf(copy);
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return copy;
        }

        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject go = original as GameObject;
            Component component = original as Component;
            if (go == null && component != null)
            {
                go = component.gameObject;
            }
            if (go == null)
            {
                return original.CloneObject();
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = go.CloneHierarchy(map);
            clone.name = go.name + "(Clone)";
            GameObject.RemapReferences(map);
            if (parent != null)
            {
                clone.transform.SetParentSilently(parent, worldPositionStays);
            }
            GameObject.RunAwakeAndEnable(clone.transform);
            if (component != null)
            {
                return map[component];
            }
            return clone;
        }

        private static Transform TransformOf(Object o)
        {
            GameObject go = o as GameObject;
            if (go != null)
            {
                return go.transform;
            }
            Component c = o as Component;
            return c != null ? c.transform : null;
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            if (t > 0f)
            {
                Frames.ScheduleDestroy(obj, Time.time + t);
                return;
            }
            // A zero delay destroys at once here, so the object is gone and its OnDisable and
            // OnDestroy have run before Destroy returns; Unity waits until the end of the current
            // frame.
            obj.DestroyNow();
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            m_destroyed = true;
            s_live.Remove(this);
        }

        /// <summary>
        /// Only a flag is set here and the object's scene stays as it was; Unity moves the object
        /// into a separate scene and warns when the target is not a root object.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            if (!IsNull(target))
            {
                target.m_dontDestroyOnLoad = true;
            }
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            List<T> found = new List<T>();
            foreach (T t in FindAll<T>())
            {
                Component c = t as Component;
                // Only components are filtered by activity here, so inactive game objects are
                // returned, and so are objects flagged m_isAsset and their components when active;
                // Unity's FindObjectsByType leaves out inactive objects by default and returns no
                // assets.
                if (c != null && (c.gameObject == null || !c.gameObject.activeInHierarchy))
                {
                    continue;
                }
                found.Add(t);
            }
            return found.ToArray();
        }

        internal static T[] FindAll<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in s_live.ToArray())
            {
                T t = o as T;
                if (t != null && !IsNull(t))
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private Transform m_transform;
        private bool m_activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.Attach(this);
            m_components.Add(m_transform);
        }

        public GameObject(string name, params Type[] components)
            : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public int layer { get; set; }

        // Assets (loaded from a bundle) belong to no scene; their copies do.
        internal bool m_isAsset;

        public SceneManagement.Scene scene
        {
            get { return new SceneManagement.Scene(!m_transform.root.gameObject.m_isAsset); }
        }

        // Active in a scene: assets never wake up or run; their copies do.
        internal bool Live
        {
            get { return activeInHierarchy && !m_transform.root.gameObject.m_isAsset; }
        }

        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when a tag is set that is not defined
        /// in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_activeSelf || m_destroyed)
                {
                    return false;
                }
                Transform parent = m_transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
            {
                return;
            }
            Dictionary<GameObject, bool> before = ActiveStates(m_transform);
            m_activeSelf = value;
            ApplyActivation(before);
        }

        internal static Dictionary<GameObject, bool> ActiveStates(Transform root)
        {
            Dictionary<GameObject, bool> states = new Dictionary<GameObject, bool>();
            foreach (Transform t in root.SelfAndDescendants())
            {
                states[t.gameObject] = t.gameObject.Live;
            }
            return states;
        }

        internal static void ApplyActivation(Dictionary<GameObject, bool> before)
        {
            foreach (KeyValuePair<GameObject, bool> pair in before)
            {
                GameObject go = pair.Key;
                bool now = go.Live;
                if (now == pair.Value || go.m_destroyed)
                {
                    continue;
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    if (now)
                    {
                        c.Activate();
                    }
                    else
                    {
                        c.Deactivate();
                    }
                }
            }
        }

        internal static void RunAwakeAndEnable(Transform root)
        {
            foreach (Transform t in root.SelfAndDescendants())
            {
                if (!t.gameObject.Live)
                {
                    continue;
                }
                foreach (Component c in t.gameObject.m_components.ToArray())
                {
                    c.Activate();
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
            {
                return m_transform;
            }
            if (componentType == typeof(RectTransform))
            {
                if (m_transform is RectTransform)
                {
                    return m_transform;
                }
                RectTransform rect = new RectTransform();
                rect.Attach(this);
                m_transform.MoveTo(rect);
                m_components[m_components.IndexOf(m_transform)] = rect;
                m_transform.m_destroyed = true;
                s_live.Remove(m_transform);
                m_transform = rect;
                return rect;
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            if (component.NeedsRectTransform)
            {
                AddComponent(typeof(RectTransform));
            }
            component.Attach(this);
            m_components.Add(component);
            if (Live)
            {
                component.Activate();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (c is T t && !IsNull(c))
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (type.IsInstanceOfType(c) && !IsNull(c))
                {
                    return c;
                }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_components)
            {
                if (!IsNull(c) && c.GetType().Name == type)
                {
                    return c;
                }
            }
            return null;
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in GetComponentsInChildren<Component>(includeInactive))
            {
                if (type.IsInstanceOfType(c))
                {
                    list.Add(c);
                }
            }
            return list.ToArray();
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_components)
            {
                if (c is T t && !IsNull(c))
                {
                    results.Add(t);
                }
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (Transform t in m_transform.SelfAndDescendants())
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (Transform t in m_transform.SelfAndDescendants())
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in t.gameObject.m_components)
                {
                    if (c is T found && !IsNull(c))
                    {
                        results.Add(found);
                    }
                }
            }
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        // Finds an active game object by name, or by a path of names separated by '/'.
        public static GameObject Find(string name)
        {
            foreach (GameObject go in FindAll<GameObject>())
            {
                // Objects flagged m_isAsset are searched too, since only activity is checked;
                // Unity's Find looks only in loaded scenes.
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (name.Contains("/"))
                {
                    string trimmed = name.TrimStart('/');
                    string first = trimmed.Split('/')[0];
                    if (go.transform.parent == null && go.name == first)
                    {
                        Transform found = trimmed == first ? go.transform : go.transform.Find(trimmed.Substring(first.Length + 1));
                        if (found != null && found.gameObject.activeInHierarchy)
                        {
                            return found.gameObject;
                        }
                    }
                }
                else if (go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(name);
            map[this] = copy;
            copy.layer = layer;
            copy.tag = tag;
            copy.hideFlags = hideFlags;
            copy.m_activeSelf = m_activeSelf;
            if (m_transform is RectTransform)
            {
                copy.AddComponent(typeof(RectTransform));
            }
            copy.m_transform.CopyValuesFrom(m_transform);
            map[m_transform] = copy.m_transform;
            foreach (Component c in m_components)
            {
                if (c is Transform || IsNull(c))
                {
                    continue;
                }
                Component cc = (Component)c.CloneObject();
                cc.Attach(copy);
                cc.ResetLifecycle();
                copy.m_components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in m_transform.m_children)
            {
                GameObject childCopy = child.gameObject.CloneHierarchy(map);
                childCopy.m_transform.SetParentSilently(copy.m_transform, false);
                childCopy.m_transform.CopyValuesFrom(child);
            }
            return copy;
        }

        // References between objects of the copied hierarchy are pointed at their copies.
        internal static void RemapReferences(Dictionary<Object, Object> map)
        {
            foreach (Object value in new List<Object>(map.Values))
            {
                Component c = value as Component;
                if (c == null || c is Transform)
                {
                    continue;
                }
                for (Type type = c.GetType(); type != null && type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        Type fieldType = field.FieldType;
                        if (fieldType.IsArray && typeof(Object).IsAssignableFrom(fieldType.GetElementType()))
                        {
                            Array array = field.GetValue(c) as Array;
                            if (array != null)
                            {
                                Array copy = (Array)array.Clone();
                                for (int i = 0; i < copy.Length; i++)
                                {
                                    copy.SetValue(Mapped(map, (Object)copy.GetValue(i), fieldType.GetElementType()), i);
                                }
                                field.SetValue(c, copy);
                            }
                            continue;
                        }
                        if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>)
                            && typeof(Object).IsAssignableFrom(fieldType.GetGenericArguments()[0]))
                        {
                            System.Collections.IList list = field.GetValue(c) as System.Collections.IList;
                            if (list != null)
                            {
                                System.Collections.IList copy = (System.Collections.IList)Activator.CreateInstance(fieldType);
                                foreach (object item in list)
                                {
                                    copy.Add(Mapped(map, (Object)item, fieldType.GetGenericArguments()[0]));
                                }
                                field.SetValue(c, copy);
                            }
                            continue;
                        }
                        if (!typeof(Object).IsAssignableFrom(fieldType) && fieldType != typeof(object))
                        {
                            continue;
                        }
                        Object current = field.GetValue(c) as Object;
                        if ((object)current != null)
                        {
                            field.SetValue(c, Mapped(map, current, fieldType));
                        }
                    }
                }
            }
        }

        private static Object Mapped(Dictionary<Object, Object> map, Object value, Type type)
        {
            if ((object)value != null && map.TryGetValue(value, out Object mapped) && type.IsInstanceOfType(mapped))
            {
                return mapped;
            }
            return value;
        }

        internal override void DestroyNow()
        {
            if (m_destroyed)
            {
                return;
            }
            foreach (Transform child in m_transform.m_children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            bool active = activeInHierarchy;
            foreach (Component c in m_components.ToArray())
            {
                if (active)
                {
                    c.Deactivate();
                }
                c.CallDestroy();
            }
            if (m_transform.parent != null)
            {
                m_transform.parent.m_children.Remove(m_transform);
            }
            foreach (Component c in m_components)
            {
                c.m_destroyed = true;
                s_live.Remove(c);
            }
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        private GameObject m_gameObject;
        internal bool m_awoken;

        internal void Attach(GameObject go)
        {
            m_gameObject = go;
        }

        internal virtual void ResetLifecycle()
        {
            m_awoken = false;
        }

        // UI components live on a RectTransform; adding one turns the object's transform into one.
        internal virtual bool NeedsRectTransform
        {
            get { return false; }
        }

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject != null ? m_gameObject.transform : null; }
        }

        public override string name
        {
            get { return m_gameObject != null ? m_gameObject.name : base.name; }
            set
            {
                if (m_gameObject != null)
                {
                    m_gameObject.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public string tag
        {
            get { return m_gameObject.tag; }
            set { m_gameObject.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return m_gameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return m_gameObject.GetComponent(type);
        }

        public Component GetComponent(string type)
        {
            return m_gameObject.GetComponent(type);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            return m_gameObject.GetComponentsInChildren(type, includeInactive);
        }

        public bool TryGetComponent<T>(out T component)
        {
            return m_gameObject.TryGetComponent(out component);
        }

        public T[] GetComponents<T>()
        {
            return m_gameObject.GetComponents<T>();
        }

        public void GetComponents<T>(List<T> results)
        {
            m_gameObject.GetComponents(results);
        }

        public T GetComponentInChildren<T>()
        {
            return m_gameObject.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_gameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            m_gameObject.GetComponentsInChildren(includeInactive, results);
        }

        public T GetComponentInParent<T>()
        {
            return m_gameObject.GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentInParent<T>(includeInactive);
        }

        // Called when the object becomes active in the hierarchy: Awake once, then OnEnable when enabled.
        internal virtual void Activate()
        {
            if (!m_awoken)
            {
                m_awoken = true;
                Lifecycle.Call(this, "Awake");
            }
        }

        internal virtual void Deactivate()
        {
        }

        internal virtual void CallDestroy()
        {
            if (m_awoken)
            {
                Lifecycle.Call(this, "OnDestroy");
            }
        }

        internal override void DestroyNow()
        {
            if (m_destroyed)
            {
                return;
            }
            // Destroying a Transform does nothing here, without any message; Unity logs an error
            // that a Transform can't be destroyed.
            if (this is Transform)
            {
                return;
            }
            if (m_gameObject != null && m_gameObject.activeInHierarchy)
            {
                Deactivate();
            }
            CallDestroy();
            if (m_gameObject != null)
            {
                m_gameObject.m_components.Remove(this);
            }
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;
        internal bool m_enabledCalled;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                {
                    return;
                }
                m_enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && m_awoken)
                {
                    if (value)
                    {
                        CallEnable();
                    }
                    else
                    {
                        CallDisable();
                    }
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        internal override void ResetLifecycle()
        {
            base.ResetLifecycle();
            m_enabledCalled = false;
        }

        internal override void Activate()
        {
            base.Activate();
            if (m_enabled && !m_destroyed && gameObject.activeInHierarchy)
            {
                CallEnable();
            }
        }

        internal override void Deactivate()
        {
            if (m_enabled)
            {
                CallDisable();
            }
        }

        internal virtual void CallEnable()
        {
            if (!m_enabledCalled)
            {
                m_enabledCalled = true;
                Lifecycle.Call(this, "OnEnable");
            }
        }

        internal virtual void CallDisable()
        {
            if (m_enabledCalled)
            {
                m_enabledCalled = false;
                Lifecycle.Call(this, "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;
        internal List<Coroutine> m_coroutines = new List<Coroutine>();
        internal List<Frames.PendingInvoke> m_invokes = new List<Frames.PendingInvoke>();

        internal override void ResetLifecycle()
        {
            base.ResetLifecycle();
            m_started = false;
            m_coroutines = new List<Coroutine>();
            m_invokes = new List<Frames.PendingInvoke>();
        }

        internal override void Activate()
        {
            base.Activate();
            Frames.Register(this);
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            StopAllCoroutines();
        }

        internal override void CallDestroy()
        {
            StopAllCoroutines();
            CancelInvoke();
            base.CallDestroy();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine, this);
            if (gameObject != null && !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                coroutine.m_done = true;
                return coroutine;
            }
            m_coroutines.Add(coroutine);
            Frames.Register(this);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.m_done = true;
                m_coroutines.Remove(routine);
            }
        }

        internal void StopAllCoroutines()
        {
            foreach (Coroutine c in m_coroutines)
            {
                c.m_done = true;
            }
            m_coroutines.Clear();
        }

        public void Invoke(string methodName, float time)
        {
            m_invokes.Add(new Frames.PendingInvoke(methodName, Time.time + Math.Max(0f, time), -1f));
            Frames.Register(this);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            m_invokes.Add(new Frames.PendingInvoke(methodName, Time.time + Math.Max(0f, time), repeatRate));
            Frames.Register(this);
        }

        public void CancelInvoke()
        {
            m_invokes.Clear();
        }

        public void CancelInvoke(string methodName)
        {
            m_invokes.RemoveAll(i => i.Method == methodName);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Lifecycle.Call(instance, "Awake");
            Lifecycle.Call(instance, "OnEnable");
            return instance;
        }
    }

    // Finds and calls the engine's message methods (Awake, Start, Update...) by name, walking base types.
    internal static class Lifecycle
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (s_cache.TryGetValue((type, name), out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == 0)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            s_cache[(type, name)] = found;
            return found;
        }

        internal static object Call(object target, string name)
        {
            MethodInfo method = Find(target.GetType(), name);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }

    public class YieldInstruction
    {
    }

    public class CustomYieldInstruction : IEnumerator
    {
        public virtual bool keepWaiting
        {
            get { return false; }
        }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_until;

        public WaitForSecondsRealtime(float time)
        {
            m_until = Time.unscaledTime + time;
        }

        public override bool keepWaiting
        {
            get { return Time.unscaledTime < m_until; }
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        private float m_waitUntil = -1f;
        private Coroutine m_waitFor;

        internal Coroutine(IEnumerator routine, MonoBehaviour owner)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        // Runs the routine up to its next yield, unless it still waits.
        internal void Step()
        {
            if (m_done)
            {
                return;
            }
            if (m_waitUntil >= 0f && Time.time < m_waitUntil)
            {
                return;
            }
            m_waitUntil = -1f;
            if (m_waitFor != null && !m_waitFor.m_done)
            {
                return;
            }
            m_waitFor = null;
            while (m_stack.Count > 0)
            {
                IEnumerator top = m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (!more)
                {
                    m_stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                if (yielded is WaitForSeconds wait)
                {
                    m_waitUntil = Time.time + wait.m_seconds;
                }
                else if (yielded is Coroutine other)
                {
                    m_waitFor = other;
                }
                else if (yielded is IEnumerator nested)
                {
                    m_stack.Push(nested);
                    continue;
                }
                // Any other yielded value, including null, WaitForEndOfFrame and
                // WaitForFixedUpdate, resumes at the next frame's coroutine step after Update;
                // Unity resumes WaitForEndOfFrame at the end of the same frame and
                // WaitForFixedUpdate after the next fixed step.
                return;
            }
            Finish();
        }

        private void Finish()
        {
            m_done = true;
            if (m_owner != null)
            {
                m_owner.m_coroutines.Remove(this);
            }
        }
    }

    // Stand-in only (no such type in the engine): lets the host program run frames.
    public static class Frames
    {
        internal sealed class PendingInvoke
        {
            internal readonly string Method;
            internal float Due;
            internal readonly float Repeat;

            internal PendingInvoke(string method, float due, float repeat)
            {
                Method = method;
                Due = due;
                Repeat = repeat;
            }
        }

        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();

        internal static void Register(MonoBehaviour behaviour)
        {
            if (!s_behaviours.Contains(behaviour))
            {
                s_behaviours.Add(behaviour);
            }
        }

        internal static void ScheduleDestroy(Object obj, float when)
        {
            s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, when));
        }

        private static bool Runs(MonoBehaviour b)
        {
            return !Object.IsNull(b) && b.enabled && b.gameObject != null && b.gameObject.activeInHierarchy;
        }

        public static void Run(int count)
        {
            for (int frame = 0; frame < count; frame++)
            {
                s_behaviours.RemoveAll(b => Object.IsNull(b));
                MonoBehaviour[] behaviours = s_behaviours.ToArray();
                foreach (MonoBehaviour b in behaviours)
                {
                    if (Runs(b) && !b.m_started)
                    {
                        b.m_started = true;
                        object result = Lifecycle.Call(b, "Start");
                        if (result is IEnumerator routine)
                        {
                            b.StartCoroutine(routine);
                        }
                    }
                }
                // One fixed step a frame; inside it Time.deltaTime reports the fixed step, as in the engine.
                Time.s_inFixedStep = true;
                foreach (MonoBehaviour b in behaviours)
                {
                    if (Runs(b) && b.m_started)
                    {
                        Lifecycle.Call(b, "FixedUpdate");
                    }
                }
                Time.s_inFixedStep = false;
                foreach (MonoBehaviour b in behaviours)
                {
                    if (Runs(b) && b.m_started)
                    {
                        Lifecycle.Call(b, "Update");
                    }
                }
                foreach (MonoBehaviour b in behaviours)
                {
                    if (Object.IsNull(b))
                    {
                        continue;
                    }
                    foreach (PendingInvoke invoke in b.m_invokes.ToArray())
                    {
                        if (Time.time < invoke.Due || !b.m_invokes.Contains(invoke))
                        {
                            continue;
                        }
                        if (invoke.Repeat > 0f)
                        {
                            invoke.Due += invoke.Repeat;
                        }
                        else
                        {
                            b.m_invokes.Remove(invoke);
                        }
                        if (Runs(b) || invoke.Repeat <= 0f)
                        {
                            // A method name that isn't found is skipped without a message by
                            // Lifecycle.Call; Unity logs an error that the invoked method couldn't
                            // be called.
                            Lifecycle.Call(b, invoke.Method);
                        }
                    }
                    foreach (Coroutine c in b.m_coroutines.ToArray())
                    {
                        c.Step();
                    }
                }
                foreach (MonoBehaviour b in behaviours)
                {
                    if (Runs(b) && b.m_started)
                    {
                        Lifecycle.Call(b, "LateUpdate");
                    }
                }
                foreach (KeyValuePair<Object, float> pending in s_pendingDestroy.ToArray())
                {
                    if (Time.time >= pending.Value)
                    {
                        s_pendingDestroy.Remove(pending);
                        Object.DestroyImmediate(pending.Key);
                    }
                }
                Time.Advance();
            }
        }
    }

    public static class Time
    {
        private static readonly System.Diagnostics.Stopwatch s_clock = System.Diagnostics.Stopwatch.StartNew();

        public static float time { get; private set; }

        public static float unscaledTime { get; private set; }

        private static float s_deltaTime = 1f / 60f;
        internal static bool s_inFixedStep;

        public static float deltaTime
        {
            // deltaTime is settable here and is not scaled by timeScale, so it stays the same when
            // timeScale changes; in Unity it is read-only and equals the unscaled frame time times
            // timeScale.
            get { return s_inFixedStep ? fixedDeltaTime : s_deltaTime; }
            set { s_deltaTime = value; }
        }

        public static float unscaledDeltaTime
        {
            get { return deltaTime; }
        }

        public static float smoothDeltaTime
        {
            get { return deltaTime; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup
        {
            get { return (float)s_clock.Elapsed.TotalSeconds; }
        }

        internal static void Advance()
        {
            frameCount++;
            // Time moves only when Frames.Run ends a frame, by the set deltaTime times timeScale,
            // not by the clock as in Unity; only realtimeSinceStartup follows the wall clock.
            time += deltaTime * timeScale;
            unscaledTime += deltaTime;
        }
    }
}
