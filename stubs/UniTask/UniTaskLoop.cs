// Stand-in for Cysharp's UniTask factories, player-loop timing and AsyncOperation awaiting (not UniTask's code).
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming { Initialization, EarlyUpdate, FixedUpdate, PreUpdate, Update, PreLateUpdate, PostLateUpdate }

    // Continuations and pollers run on the frame loop, in Engine.Updated.
    internal static class UniTaskLoop
    {
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<(int frame, Func<bool> poll)> pollers = new List<(int, Func<bool>)>();

        static UniTaskLoop()
        {
            Engine.Updated += Run;
            Engine.Resetting += () => { queue.Clear(); pollers.Clear(); };
        }

        public static void Enqueue(Action continuation) => queue.Enqueue(continuation);

        // poll returns true when it is done; first called on the frame after this one.
        public static void AddPoller(Func<bool> poll) => pollers.Add((Time.frameCount, poll));

        static void Run()
        {
            int frame = Time.frameCount;
            for (int i = 0; i < pollers.Count;)
            {
                var (added, poll) = pollers[i];
                if (added < frame && poll()) pollers.RemoveAt(i);
                else i++;
            }
            while (queue.Count > 0)
            {
                var next = queue.Dequeue();
                try { next(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public readonly partial struct UniTask
    {
        public static readonly UniTask CompletedTask = default;

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);

        public static UniTask FromCanceled(CancellationToken cancellationToken = default)
        {
            var s = new UniTaskSource();
            s.TryCancel(cancellationToken);
            return new UniTask(s);
        }

        // Completes when `done` returns true (polled once a frame) or fails/cancels.
        static UniTask Poll(Func<bool> done, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested) return FromCanceled(cancellationToken);
            var s = new UniTaskSource();
            CancellationTokenRegistration registration = default;
            if (cancellationToken.CanBeCanceled)
                registration = cancellationToken.Register(() => s.TryCancel(cancellationToken));
            UniTaskLoop.AddPoller(() =>
            {
                if (s.Status == UniTaskStatus.Pending)
                {
                    try
                    {
                        if (!done()) return false;
                        s.TryComplete(UniTaskStatus.Succeeded, null);
                    }
                    catch (Exception e) { s.TryFail(e); }
                }
                registration.Dispose();
                return true;
            });
            return new UniTask(s);
        }

        /// <summary>
        /// The timing argument is ignored, so every poll runs in Engine.Updated after Update,
        /// whereas UniTask checks at the chosen PlayerLoopTiming.
        /// </summary>
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
            => Poll(predicate, cancellationToken);

        /// <summary>
        /// delayTiming is ignored in the same way, and the elapsed time is added up only in
        /// Engine.Updated.
        /// </summary>
        public static UniTask WaitForSeconds(float duration, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            float elapsed = 0;
            return Poll(() =>
            {
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                return elapsed >= duration - 0.0001f;
            }, cancellationToken);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => WaitForSeconds(millisecondsDelay / 1000f, ignoreTimeScale, delayTiming, cancellationToken);

        public static UniTask<int> WhenAny(params UniTask[] tasks)
        {
            for (int i = 0; i < tasks.Length; i++)
            {
                var s = tasks[i].source;
                if (s == null || s.Status == UniTaskStatus.Succeeded) return new UniTask<int>(i);
                if (s.Status != UniTaskStatus.Pending) return new UniTask<int>(UniTaskSource<int>.Failed(s.Exception));
            }
            var any = new UniTaskSource<int>();
            for (int i = 0; i < tasks.Length; i++)
            {
                int index = i;
                var s = tasks[i].source;
                s.OnCompleted(() =>
                {
                    if (s.Status == UniTaskStatus.Succeeded) any.TrySetResult(index);
                    else any.TryFail(s.Exception);
                });
            }
            return new UniTask<int>(any);
        }
    }

    public static class UnityAsyncExtensions
    {
        public static UniTask ToUniTask(this AsyncOperation operation)
        {
            if (operation == null || operation.isDone) return UniTask.CompletedTask;
            var s = new UniTaskSource();
            operation.completed += _ => s.TryComplete(UniTaskStatus.Succeeded, null);
            return new UniTask(s);
        }

        public static UniTask.Awaiter GetAwaiter(this AsyncOperation operation) => operation.ToUniTask().GetAwaiter();
    }
}
