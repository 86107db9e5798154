// Stand-in for Cysharp's UniTask: UniTask, UniTask<T>, their async method builders and completion sources (not UniTask's code).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum UniTaskStatus { Pending = 0, Succeeded = 1, Faulted = 2, Canceled = 3 }

    public static class UniTaskStatusExtensions
    {
        public static bool IsCompleted(this UniTaskStatus status) => status != UniTaskStatus.Pending;
    }

    // Shared state of one task: any number of awaiters may observe it.
    internal class UniTaskSource
    {
        public UniTaskStatus Status;
        ExceptionDispatchInfo error;
        List<Action> continuations;

        public Exception Exception => error?.SourceException;

        public bool TryComplete(UniTaskStatus status, Exception exception)
        {
            if (Status != UniTaskStatus.Pending) return false;
            if (exception != null) error = ExceptionDispatchInfo.Capture(exception);
            Status = status;
            var list = continuations;
            continuations = null;
            // Queued continuations run later, in the Engine.Updated pass of the frame loop,
            // whereas UniTask's completion sources call a registered continuation directly when
            // the task completes.
            if (list != null) foreach (var c in list) UniTaskLoop.Enqueue(c);
            return true;
        }

        public bool TryFail(Exception exception) => TryComplete(
            exception is OperationCanceledException ? UniTaskStatus.Canceled : UniTaskStatus.Faulted, exception);

        public bool TryCancel(CancellationToken token) => TryComplete(UniTaskStatus.Canceled, new OperationCanceledException(token));

        /// <summary>
        /// Each source here keeps a list, so one task can be awaited any number of times, whereas
        /// the UniTask sources behind async methods and Delay hold one continuation and throw on a
        /// second await.
        /// </summary>
        public void OnCompleted(Action continuation)
        {
            if (Status != UniTaskStatus.Pending) UniTaskLoop.Enqueue(continuation);
            else (continuations ??= new List<Action>()).Add(continuation);
        }

        public void ThrowIfNotSucceeded()
        {
            if (Status == UniTaskStatus.Pending) throw new InvalidOperationException("UniTask is not completed yet.");
            if (Status != UniTaskStatus.Succeeded) error.Throw();
        }

        public static UniTaskSource Failed(Exception exception)
        {
            var s = new UniTaskSource();
            s.TryFail(exception);
            return s;
        }
    }

    internal class UniTaskSource<T> : UniTaskSource
    {
        public T Result;

        public bool TrySetResult(T result)
        {
            if (Status != UniTaskStatus.Pending) return false;
            Result = result;
            return TryComplete(UniTaskStatus.Succeeded, null);
        }

        public T GetResult()
        {
            ThrowIfNotSucceeded();
            return Result;
        }

        public new static UniTaskSource<T> Failed(Exception exception)
        {
            var s = new UniTaskSource<T>();
            s.TryFail(exception);
            return s;
        }
    }

    internal static class ForgetReport
    {
        public static void Forget(UniTaskSource source)
        {
            if (source == null) return;
            if (source.Status != UniTaskStatus.Pending) Report(source);
            else source.OnCompleted(() => Report(source));
        }

        static void Report(UniTaskSource source)
        {
            if (source.Status == UniTaskStatus.Faulted) Debug.LogException(source.Exception);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        internal readonly UniTaskSource source;

        internal UniTask(UniTaskSource source) { this.source = source; }

        public UniTaskStatus Status => source?.Status ?? UniTaskStatus.Succeeded;

        public Awaiter GetAwaiter() => new Awaiter(source);

        public void Forget() => ForgetReport.Forget(source);

        public UniTask<bool> SuppressCancellationThrow()
        {
            var s = source;
            switch (Status)
            {
                case UniTaskStatus.Succeeded: return new UniTask<bool>(false);
                case UniTaskStatus.Canceled: return new UniTask<bool>(true);
                case UniTaskStatus.Faulted: return new UniTask<bool>(UniTaskSource<bool>.Failed(s.Exception));
            }
            var result = new UniTaskSource<bool>();
            s.OnCompleted(() =>
            {
                if (s.Status == UniTaskStatus.Faulted) result.TryFail(s.Exception);
                else result.TrySetResult(s.Status == UniTaskStatus.Canceled);
            });
            return new UniTask<bool>(result);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTaskSource source;
            internal Awaiter(UniTaskSource source) { this.source = source; }
            public bool IsCompleted => source == null || source.Status != UniTaskStatus.Pending;
            public void GetResult() => source?.ThrowIfNotSucceeded();
            public void OnCompleted(Action continuation)
            {
                if (source == null) UniTaskLoop.Enqueue(continuation);
                else source.OnCompleted(continuation);
            }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly UniTaskSource<T> source;
        readonly T result;

        public UniTask(T result) { source = null; this.result = result; }
        internal UniTask(UniTaskSource<T> source) { this.source = source; result = default; }

        public UniTaskStatus Status => source?.Status ?? UniTaskStatus.Succeeded;

        public Awaiter GetAwaiter() => new Awaiter(this);

        public void Forget() => ForgetReport.Forget(source);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask<T> task;
            internal Awaiter(UniTask<T> task) { this.task = task; }
            public bool IsCompleted => task.source == null || task.source.Status != UniTaskStatus.Pending;
            public T GetResult() => task.source == null ? task.result : task.source.GetResult();
            public void OnCompleted(Action continuation)
            {
                if (task.source == null) UniTaskLoop.Enqueue(continuation);
                else task.source.OnCompleted(continuation);
            }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    /// <summary>
    /// Only a result or a cancellation can be set here, whereas UniTask's
    /// UniTaskCompletionSource&lt;T&gt; also has TrySetException.
    /// </summary>
    public class UniTaskCompletionSource<T>
    {
        readonly UniTaskSource<T> source = new UniTaskSource<T>();
        public UniTask<T> Task => new UniTask<T>(source);
        public bool TrySetResult(T result) => source.TrySetResult(result);
        public bool TrySetCanceled(CancellationToken cancellationToken = default) => source.TryCancel(cancellationToken);
    }

    // Runs a boxed state machine; created at the first await that does not complete at once.
    internal sealed class StateMachineBox<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine StateMachine;
        public void Run() => StateMachine.MoveNext();
    }

    public struct AsyncUniTaskMethodBuilder
    {
        UniTaskSource source;
        Action next;

        public static AsyncUniTaskMethodBuilder Create() => default;
        public UniTask Task => new UniTask(source);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() => source?.TryComplete(UniTaskStatus.Succeeded, null);
        public void SetException(Exception exception)
        {
            if (source == null) source = UniTaskSource.Failed(exception);
            else source.TryFail(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(Next(ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(Next(ref stateMachine));

        Action Next<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            if (next != null) return next;
            source ??= new UniTaskSource();
            var box = new StateMachineBox<TStateMachine>();
            next = box.Run;
            box.StateMachine = stateMachine; // copied after source/next are set, so the box shares them
            return next;
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        UniTaskSource<T> source;
        Action next;
        T result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;
        public UniTask<T> Task => source != null ? new UniTask<T>(source) : new UniTask<T>(result);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult(T value)
        {
            if (source == null) result = value;
            else source.TrySetResult(value);
        }
        public void SetException(Exception exception)
        {
            if (source == null) source = UniTaskSource<T>.Failed(exception);
            else source.TryFail(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(Next(ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(Next(ref stateMachine));

        Action Next<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            if (next != null) return next;
            source ??= new UniTaskSource<T>();
            var box = new StateMachineBox<TStateMachine>();
            next = box.Run;
            box.StateMachine = stateMachine;
            return next;
        }
    }
}
