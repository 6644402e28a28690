// Stand-in for Unity's engine (not Unity itself): objects, components, a plain transform tree and
// coroutines, only as far as GPCKit, GPCDisplayer and the example use them. Left out: rendering,
// physics, serialization of scenes, Awake/Start/Update order beyond Awake and OnEnable on
// AddComponent, and Unity's "destroyed object equals null" operator.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Destroys at once (Unity waits for the end of the frame); a GameObject takes its children with it.
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                GameObject.live.Remove(go);
                go.destroyed = true;
                foreach (GameObject child in GameObject.live.Where(o => o.transform.parent == go.transform).ToList())
                {
                    Destroy(child);
                }
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.live.SelectMany(o => new Object[] { o }.Concat(o.components)).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            live.Add(this);
            AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (Type type in components)
            {
                if (GetComponent(type) == null)
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform { get { return (Transform)GetComponent(typeof(Transform)); } }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // Adds what [RequireComponent] asks for first, then runs Awake and OnEnable at once, as Unity does.
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(required.m_Type0) == null)
                {
                    AddComponent(required.m_Type0);
                }
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            component.SendMessage("Awake");
            component.SendMessage("OnEnable");
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        // Calls a message method (public or private, no arguments) when this component has one.
        internal void SendMessage(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
        }
    }

    public class Transform : Component
    {
        public Transform parent { get; private set; }

        public void SetParent(Transform parent)
        {
            this.parent = parent;
        }
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        // The body runs at once up to its first yield; EngineLoop resumes it on later frames.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            if (coroutine.Step())
            {
                EngineLoop.routines.Add(coroutine);
            }
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            return StartCoroutine((IEnumerator)method.Invoke(this, null));
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner;
        private readonly IEnumerator body;
        private object waitingFor;
        private double wakeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator body)
        {
            this.owner = owner;
            this.body = body;
        }

        internal bool Alive { get { return !owner.gameObject.destroyed; } }

        internal bool CanResume
        {
            get
            {
                if (waitingFor is AsyncOperation operation)
                {
                    return operation.isDone;
                }
                return EngineLoop.Now >= wakeAt;
            }
        }

        // Runs the body to its next yield; answers whether it still has more to run. As in Unity, an
        // exception is logged and ends the coroutine alone.
        internal bool Step()
        {
            try
            {
                if (!body.MoveNext())
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
            waitingFor = body.Current;
            wakeAt = waitingFor is WaitForSeconds wait ? EngineLoop.Now + wait.seconds : 0;
            return true;
        }
    }
}
