// Replacement of UniRx's Observable operators that the game calls, handing on to System.Reactive:
// a list's observable emits its items at once, then completes.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public static class Observable
    {
        public static IObservable<T> ToObservable<T>(this IEnumerable<T> source)
        {
            return System.Reactive.Linq.Observable.ToObservable(source);
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return System.Reactive.Linq.Observable.Where(source, predicate);
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return System.ObservableExtensions.Subscribe(source, onNext);
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted)
        {
            return System.ObservableExtensions.Subscribe(source, onNext, onCompleted);
        }
    }
}
