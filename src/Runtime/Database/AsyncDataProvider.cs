/*
 * Base component for async storage of one T value: subclasses write, read and supply a default,
 * while Init and DeleteAsync do nothing unless overridden.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace alrilix.core
{
    public abstract class AsyncDataProvider<T> : MonoBehaviour
    {
        public abstract UniTask PostAsync(T data);
        public abstract UniTask<T> ReadAsync();
        protected abstract T GetDefault();

        public virtual void Init() { }

        public virtual UniTask DeleteAsync()
            => UniTask.CompletedTask;
    }
}
