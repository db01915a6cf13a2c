// Stand-in for the engine's player loop: the one entry that the example and the tests drive the game with.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HostStandIn
{
    public static class Host
    {
        /// <summary>The length of one stand-in frame, in seconds.</summary>
        public const float FrameTime = 0.02f;

        private static readonly List<(float due, Action action)> scheduled = new List<(float, Action)>();

        /// <summary>Raised once a frame after the scripts' FixedUpdate, for stand-in systems that keep time.</summary>
        public static event Action FixedStep;

        /// <summary>Runs the game for the given seconds, one frame of FrameTime at a time (at least one frame).</summary>
        public static void Tick(float seconds = FrameTime)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Runs an action after the given seconds of stand-in time.</summary>
        public static void Schedule(float seconds, Action action) => scheduled.Add((Time.time + seconds, action));

        private static void Frame()
        {
            float dt = FrameTime;
            Time.frameCount++;
            Time.deltaTime = Time.unscaledDeltaTime = Time.fixedDeltaTime = dt;
            Time.time += dt; Time.fixedTime += dt; Time.unscaledTime += dt; Time.fixedUnscaledTime += dt;
            Time.realtimeSinceStartup += dt; Time.timeSinceLevelLoad += dt;

            MonoBehaviour[] live = Running();
            foreach (MonoBehaviour b in live)
                if (!b.started && Alive(b)) { b.started = true; Behaviour.CallMessage(b, "Start"); }

            foreach (MonoBehaviour b in Running()) if (Alive(b) && b.started) Behaviour.CallMessage(b, "FixedUpdate");
            foreach (MonoBehaviour b in Running()) StepRoutines(b, Coroutine.Phase.Fixed);
            FixedStep?.Invoke();
            foreach (MonoBehaviour b in Running()) if (Alive(b) && b.started) Behaviour.CallMessage(b, "Update");
            foreach (MonoBehaviour b in Running()) if (Alive(b)) b.RunInvokes();
            foreach (MonoBehaviour b in Running()) StepRoutines(b, Coroutine.Phase.Frame);
            foreach (MonoBehaviour b in Running()) if (Alive(b) && b.started) Behaviour.CallMessage(b, "LateUpdate");
            foreach (MonoBehaviour b in Running()) StepRoutines(b, Coroutine.Phase.EndOfFrame);

            var due = scheduled.Where(s => s.due <= Time.time + 1e-5f).ToList();
            scheduled.RemoveAll(s => s.due <= Time.time + 1e-5f);
            foreach (var s in due) s.action();
        }

        private static bool Alive(Behaviour b) => b && b.enabledState;

        private static void StepRoutines(MonoBehaviour b, Coroutine.Phase phase)
        {
            if (!b) return;
            foreach (Coroutine c in b.Routines.ToArray()) c.Step(phase);
        }

        private static MonoBehaviour[] Running()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in GameObject.Live.ToArray())
            {
                if (!go || !go.activeInHierarchy) continue;
                foreach (Component c in go.ComponentList)
                    if (c is MonoBehaviour mb && mb.enabledState) list.Add(mb);
            }
            return list.ToArray();
        }
    }
}
