/*
 * Helpers for running work on a MonoBehaviour's coroutines: Coroutine wraps one coroutine so it
 * can be started once, stopped, and used as an identity, and DelayedTaskManager builds on it to
 * run callbacks after a delay, keyed by the wrapper in a dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class Tools
{
    public class Coroutine
    {
        /// <summary>
        /// The method receives its own wrapper, which DelayedTaskManager uses as the key to look up
        /// its task.
        /// </summary>
        public delegate IEnumerator CoroutineMethod(Coroutine Coroutine);

        private MonoBehaviour   m_Owner = null;

        private CoroutineMethod m_Method    = null;

        /// <summary>
        /// Set by Start and cleared only by Stop, so IsRunning stays true after the coroutine
        /// finishes by itself.
        /// </summary>
        private UnityEngine.Coroutine   m_Coroutine = null;

        public Coroutine(MonoBehaviour Owner, CoroutineMethod Method)
        {
            m_Owner     = Owner;
            m_Method    = Method;

            m_Coroutine = null;
        }

        public MonoBehaviour    Owner
        {
            get
            {
                return m_Owner;
            }
        }

        public bool         IsRunning
        {
            get
            {
                return m_Coroutine != null;
            }
        }

        /// <summary>
        /// Refuses when already started, or when the owner or method is null.
        /// </summary>
        public bool         Start()
        {
            if (m_Coroutine != null)
            {
                return false;
            }

            if (m_Owner == null)
            {
                return false;
            }

            if (m_Method == null)
            {
                return false;
            }

            m_Coroutine = m_Owner.StartCoroutine(m_Method(this));

            return true;
        }

        public bool         Stop()
        {
            if (m_Coroutine == null)
            {
                return false;
            }

            // Stops through the owner that started it.
            m_Owner.StopCoroutine(m_Coroutine);
            m_Coroutine = null;

            return true;
        }
    }

    public class DelayedTaskManager : System.IDisposable
    {
        public delegate void FinalTaskMethod();

        private MonoBehaviour   m_Owner         = null;

        private Dictionary<Coroutine, Context>  m_Coroutines    = null;

        public DelayedTaskManager(MonoBehaviour Owner)
        {
            m_Owner         = Owner;
            m_Coroutines    = new Dictionary<Coroutine, Context>();
        }

        public MonoBehaviour    Owner
        {
            get
            {
                return m_Owner;
            }
        }

        public int              RunningCount
        {
            get
            {
                return m_Coroutines.Count;
            }
        }

        /// <summary>
        /// A zero delay runs the callback at once without tracking it; a negative delay, a null
        /// method or a null owner returns false.
        /// </summary>
        public bool             Start(float Delay, FinalTaskMethod Method)
        {
            if (m_Owner == null)
            {
                return false;
            }

            if (Delay < 0f)
            {
                return false;
            }

            if (Method == null)
            {
                return false;
            }

            if (Delay == 0f)
            {
                Method();
            }
            else
            {
                Coroutine Coroutine = new Coroutine(m_Owner, ExecuteCoroutine);
                // The context is stored before Start because StartCoroutine runs ExecuteCoroutine
                // up to its first yield at once, and that first step looks the context up.
                m_Coroutines.Add(Coroutine, new Context(Delay, Method));
                Coroutine.Start();
            }

            return true;
        }

        public void             StopAll()
        {
            // Nothing is left to stop once the manager is disposed.
            if (m_Coroutines == null)
            {
                return;
            }

            // Stops each wrapper's coroutine, so pending callbacks never run.
            foreach (Coroutine Coroutine in m_Coroutines.Keys)
            {
                Coroutine.Stop();
            }

            m_Coroutines.Clear();
        }

        private IEnumerator ExecuteCoroutine(Coroutine Coroutine)
        {
            Context Context;
            // A wrapper without an entry ends at once without waiting.
            if (m_Coroutines.TryGetValue(Coroutine, out Context))
            {
                yield return new WaitForSeconds(Context.Delay);

                Context.Method();

                // Removed only after the task runs, so RunningCount includes tasks that are still
                // waiting. A task may have disposed the manager.
                if (m_Coroutines != null)
                {
                    m_Coroutines.Remove(Coroutine);
                }
            }
        }

        /// <summary>
        /// Pairs a task's delay with its callback.
        /// </summary>
        private struct Context
        {
            public Context(float Delay, FinalTaskMethod Method)
            {
                this.Delay  = Delay;
                this.Method = Method;
            }

            public float            Delay
            {
                get;
                private set;
            }

            public FinalTaskMethod  Method
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Stops all pending tasks, then drops the owner and dictionary, so later Start calls
        /// return false and StopAll returns at once.
        /// </summary>
        public void Dispose()
        {
            StopAll();

            m_Owner         = null;
            m_Coroutines    = null;
        }
    }

    public interface IStepAnimator
    {
        void ApplyAnimationStep(float t);
    }
}
