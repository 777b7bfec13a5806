// Stand-in for the UniRx package (reactive properties, subjects, operators and timers on the engine's
// frame clock): not the package's code. System.Reactive is served, but its Subscribe extensions in
// namespace System would clash with these in files that import both namespaces.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UniRx
{
    [Serializable]
    public struct Unit
    {
        public static Unit Default => default;
    }

    public enum FrameCountType { Update, FixedUpdate, EndOfFrame }

    public class Subject<T> : IObservable<T>, IObserver<T>
    {
        private readonly List<IObserver<T>> observers = new List<IObserver<T>>();
        private bool completed;

        public void OnNext(T value) { foreach (IObserver<T> o in observers.ToList()) o.OnNext(value); }
        public void OnError(Exception error) { foreach (IObserver<T> o in observers.ToList()) o.OnError(error); }

        public void OnCompleted()
        {
            completed = true;
            foreach (IObserver<T> o in observers.ToList()) o.OnCompleted();
            observers.Clear();
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (completed)
            {
                observer.OnCompleted();
                return Disposable.Empty;
            }
            observers.Add(observer);
            return Disposable.Create(() => observers.Remove(observer));
        }
    }

    /// <summary>Subscribe gives the current value, then each change to a different value.</summary>
    [Serializable]
    public class ReactiveProperty<T> : IObservable<T>, IDisposable
    {
        [SerializeField] private T value;
        [NonSerialized] private Subject<T> changed;

        public ReactiveProperty() { }
        public ReactiveProperty(T initialValue) => value = initialValue;

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                changed?.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observer.OnNext(value);
            return (changed ??= new Subject<T>()).Subscribe(observer);
        }

        public void Dispose() => changed?.OnCompleted();
        public override string ToString() => value?.ToString();
    }

    [Serializable] public class IntReactiveProperty : ReactiveProperty<int> { public IntReactiveProperty() { } public IntReactiveProperty(int initialValue) : base(initialValue) { } }
    [Serializable] public class LongReactiveProperty : ReactiveProperty<long> { public LongReactiveProperty() { } public LongReactiveProperty(long initialValue) : base(initialValue) { } }
    [Serializable] public class FloatReactiveProperty : ReactiveProperty<float> { public FloatReactiveProperty() { } public FloatReactiveProperty(float initialValue) : base(initialValue) { } }

    public static class Disposable
    {
        public static readonly IDisposable Empty = Create(() => { });
        public static IDisposable Create(Action dispose) => new AnonymousDisposable(dispose);

        private sealed class AnonymousDisposable : IDisposable
        {
            private Action dispose;
            public AnonymousDisposable(Action dispose) => this.dispose = dispose;
            public void Dispose() { dispose?.Invoke(); dispose = null; }
        }
    }

    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        private readonly Func<IObserver<T>, IDisposable> subscribe;
        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) => this.subscribe = subscribe;
        public IDisposable Subscribe(IObserver<T> observer) => subscribe(observer);
    }

    internal sealed class AnonymousObserver<T> : IObserver<T>
    {
        private readonly Action<T> onNext;
        private readonly Action<Exception> onError;
        private readonly Action onCompleted;

        public AnonymousObserver(Action<T> onNext, Action<Exception> onError = null, Action onCompleted = null)
        {
            this.onNext = onNext;
            this.onError = onError ?? (e => throw e);
            this.onCompleted = onCompleted ?? (() => { });
        }

        public void OnNext(T value) => onNext(value);
        public void OnError(Exception error) => onError(error);
        public void OnCompleted() => onCompleted();
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            source.Subscribe(new AnonymousObserver<T>(onNext));

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted) =>
            source.Subscribe(new AnonymousObserver<T>(onNext, null, onCompleted));
    }

    public static class Observable
    {
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => new AnonymousObservable<T>(subscribe);

        public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector) =>
            Create<TResult>(o => source.Subscribe(new AnonymousObserver<T>(x => o.OnNext(selector(x)), o.OnError, o.OnCompleted)));

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) =>
            Create<T>(o => source.Subscribe(new AnonymousObserver<T>(x => { if (predicate(x)) o.OnNext(x); }, o.OnError, o.OnCompleted)));

        public static IObservable<int> Range(int start, int count) => Create<int>(o =>
        {
            for (int i = start; i < start + count; i++) o.OnNext(i);
            o.OnCompleted();
            return Disposable.Empty;
        });

        /// <summary>One value (0) once the time has passed on the engine's clock.</summary>
        public static IObservable<long> Timer(TimeSpan dueTime) => Create<long>(o =>
        {
            double due = Time.timeAsDouble + dueTime.TotalSeconds;
            return Engine.Schedule(() => Time.timeAsDouble + 1e-6 >= due, () =>
            {
                o.OnNext(0L);
                o.OnCompleted();
            });
        });

        public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update) => Create<Unit>(o =>
        {
            int frame = Time.frameCount + 1;
            return Engine.Schedule(() => Time.frameCount >= frame, () =>
            {
                o.OnNext(Unit.Default);
                o.OnCompleted();
            });
        });

        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update) => Create<T>(o =>
        {
            var pending = new List<IDisposable>();
            IDisposable subscription = source.Subscribe(new AnonymousObserver<T>(x =>
            {
                int frame = Time.frameCount + frameCount;
                pending.Add(Engine.Schedule(() => Time.frameCount >= frame, () => o.OnNext(x)));
            }, o.OnError));
            return Disposable.Create(() =>
            {
                subscription.Dispose();
                pending.ForEach(p => p.Dispose());
            });
        });
    }

    public static class DisposableExtensions
    {
        /// <summary>Disposed when the component's GameObject is destroyed.</summary>
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            if (component == null) disposable.Dispose();
            else component.gameObject.disposeOnDestroy.Add(disposable);
            return disposable;
        }
    }
}

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        public static IObservable<Unit> UpdateAsObservable(this Component component) =>
            (component.GetComponent<ObservableUpdateTrigger>() ?? component.gameObject.AddComponent<ObservableUpdateTrigger>()).update;

        public static IObservable<Unit> FixedUpdateAsObservable(this Component component) =>
            (component.GetComponent<ObservableFixedUpdateTrigger>() ?? component.gameObject.AddComponent<ObservableFixedUpdateTrigger>()).fixedUpdate;
    }

    public class ObservableUpdateTrigger : MonoBehaviour
    {
        internal readonly Subject<Unit> update = new Subject<Unit>();
        private void Update() => update.OnNext(Unit.Default);
        private void OnDestroy() => update.OnCompleted();
    }

    public class ObservableFixedUpdateTrigger : MonoBehaviour
    {
        internal readonly Subject<Unit> fixedUpdate = new Subject<Unit>();
        private void FixedUpdate() => fixedUpdate.OnNext(Unit.Default);
        private void OnDestroy() => fixedUpdate.OnCompleted();
    }
}
