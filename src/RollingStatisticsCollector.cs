/*
 * Keeps a rolling window of per-period statistics. Callers queue operations with PerformOnCurrent,
 * and on each timer tick those operations are applied to a fresh T. That item is added to a buffer
 * of at most Size items, and Value is recomputed from the buffer. Ticks are serialized by a lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Autodesk.Dorvanex.Net.Http
{
    public class RollingStatisticsCollector<T, U> : IDisposable where T : new()
    {
        private readonly Func<IEnumerable<T>, U> _calculate;
        private readonly ConcurrentQueue<Action<T>> _actions = new ConcurrentQueue<Action<T>>();
        private readonly object _calculationLock = new object();
        private readonly Queue<T> _buffer;
        private Timer _timer;

        public U Value { get; private set; }
        public int Size { get; }
        

        public RollingStatisticsCollector(int size, TimeSpan period, Func<IEnumerable<T>, U> calculate)
        {
            Size = size;
            _buffer = new Queue<T>(size);
            _calculate = calculate;

            RecalculateBuffer(null);

            _timer = new Timer(RecalculateBuffer, null, period, period);

            Value = default(U);
        }

        private void RecalculateBuffer(object o)
        {
            // The null marker ends this tick's drain, so operations queued after it are applied to
            // the next item.
            _actions.Enqueue(null);

            lock (_calculationLock)
            {
                var item = new T();
                Action<T> action;
                while (_actions.TryDequeue(out action))
                {
                    if (action == null)
                    {
                        break;
                    }

                    action(item);
                }

                _buffer.Enqueue(item);
                // Value changes only once the buffer overflows. With Size 3, the constructor's
                // item plus three ticks gives four items, the oldest is dropped, and the
                // calculation sees three.
                if (_buffer.Count == Size + 1)
                {
                    _buffer.Dequeue();
                    Value = _calculate(_buffer);
                }
            }
        }

        public void PerformOnCurrent(Action<T> operation)
        {
            Guard.IsNull(operation, nameof(operation));

            _actions.Enqueue(operation);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void Dispose(bool disposing)
        {
            // Nulling the timer makes a second Dispose call do nothing.
            if (disposing && _timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }
    }
}
