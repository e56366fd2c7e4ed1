// Stand-in for UnityEngine.MonoBehaviour (the engine is not available here): a script whose engine messages are found by name, private and inherited ones too, plus coroutines and Invoke, written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        internal bool awoken, started, startQueued, live;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineHost.coroutines)
            {
                if (c.owner == this)
                    c.done = true;
            }
        }

        public void Invoke(string methodName, float time)
        {
            EngineHost.invokes.Add((this, methodName, Time.now + time));
        }

        internal void Awaken()
        {
            if (awoken)
                return;
            awoken = true;
            Call("Awake");
        }

        internal void Enable()
        {
            if (live)
                return;
            live = true;
            Call("OnEnable");
            if (!started && !startQueued)
            {
                startQueued = true;
                EngineHost.pendingStarts.Add(this);
            }
        }

        internal void Disable()
        {
            if (!live)
                return;
            live = false;
            Call("OnDisable");
        }

        internal override void DestroyNow()
        {
            if (destroyed)
                return;
            Disable();
            StopAllCoroutines();
            if (awoken)
                Call("OnDestroy");
            base.DestroyNow();
        }

        // Calls the message if the script has it (a result that is an IEnumerator runs as a coroutine); false if it has none.
        internal bool Call(string message, object value = null)
        {
            MethodInfo method = Find(GetType(), message);
            if (method == null)
                return false;
            try
            {
                object[] args = method.GetParameters().Length == 1 ? new[] { value } : null;
                var routine = method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null) as IEnumerator;
                if (routine != null)
                    Coroutine.Start(this, routine);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        private static MethodInfo Find(Type type, string message)
        {
            Dictionary<string, MethodInfo> byName;
            if (!messages.TryGetValue(type, out byName))
                messages[type] = byName = new Dictionary<string, MethodInfo>();
            MethodInfo method;
            if (byName.TryGetValue(message, out method))
                return method;
            for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == message && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
                    {
                        method = m;
                        break;
                    }
                }
            }
            return byName[message] = method;
        }
    }
}
