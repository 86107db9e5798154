// Stand-in for Yarn Spinner's YarnTask, YarnTask<T> and YarnTaskCompletionSource<T>, built on the UniTask stand-in (not Yarn Spinner's code).
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Yarn.Unity
{
    [AsyncMethodBuilder(typeof(YarnTaskMethodBuilder))]
    public readonly struct YarnTask
    {
        readonly UniTask task;
        public YarnTask(UniTask task) { this.task = task; }
        public static YarnTask CompletedTask => default;
        public static YarnTask Delay(int milliseconds, CancellationToken token = default) =>
            UniTask.Delay(milliseconds, false, PlayerLoopTiming.Update, token);
        public UniTask<bool> SuppressCancellationThrow() => task.SuppressCancellationThrow();
        public UniTask.Awaiter GetAwaiter() => task.GetAwaiter();
        public void Forget() => task.Forget();
        public static implicit operator YarnTask(UniTask task) => new YarnTask(task);
        public static implicit operator UniTask(YarnTask task) => task.task;
    }

    [AsyncMethodBuilder(typeof(YarnTaskMethodBuilder<>))]
    public readonly struct YarnTask<T>
    {
        readonly UniTask<T> task;
        public YarnTask(UniTask<T> task) { this.task = task; }
        public UniTask<T>.Awaiter GetAwaiter() => task.GetAwaiter();
        public static implicit operator YarnTask<T>(UniTask<T> task) => new YarnTask<T>(task);
        public static implicit operator UniTask<T>(YarnTask<T> task) => task.task;
    }

    public class YarnTaskCompletionSource<T>
    {
        readonly UniTaskCompletionSource<T> source = new UniTaskCompletionSource<T>();
        public YarnTask<T> Task => source.Task;
        public bool TrySetResult(T result) => source.TrySetResult(result);
        public bool TrySetCanceled(CancellationToken token = default) => source.TrySetCanceled(token);
    }

    public struct YarnTaskMethodBuilder
    {
        AsyncUniTaskMethodBuilder inner;
        public static YarnTaskMethodBuilder Create() => default;
        public YarnTask Task => inner.Task;
        public void Start<TSM>(ref TSM sm) where TSM : IAsyncStateMachine => inner.Start(ref sm);
        public void SetStateMachine(IAsyncStateMachine sm) { }
        public void SetResult() => inner.SetResult();
        public void SetException(Exception e) => inner.SetException(e);
        public void AwaitOnCompleted<TA, TSM>(ref TA a, ref TSM sm) where TA : INotifyCompletion where TSM : IAsyncStateMachine => inner.AwaitOnCompleted(ref a, ref sm);
        public void AwaitUnsafeOnCompleted<TA, TSM>(ref TA a, ref TSM sm) where TA : ICriticalNotifyCompletion where TSM : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref a, ref sm);
    }

    public struct YarnTaskMethodBuilder<T>
    {
        AsyncUniTaskMethodBuilder<T> inner;
        public static YarnTaskMethodBuilder<T> Create() => default;
        public YarnTask<T> Task => inner.Task;
        public void Start<TSM>(ref TSM sm) where TSM : IAsyncStateMachine => inner.Start(ref sm);
        public void SetStateMachine(IAsyncStateMachine sm) { }
        public void SetResult(T value) => inner.SetResult(value);
        public void SetException(Exception e) => inner.SetException(e);
        public void AwaitOnCompleted<TA, TSM>(ref TA a, ref TSM sm) where TA : INotifyCompletion where TSM : IAsyncStateMachine => inner.AwaitOnCompleted(ref a, ref sm);
        public void AwaitUnsafeOnCompleted<TA, TSM>(ref TA a, ref TSM sm) where TA : ICriticalNotifyCompletion where TSM : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref a, ref sm);
    }
}
