/*
 * Throttles repeated calls: each call waits the configured delay, then runs its action. A call
 * that finds no free permit is dropped without running.
 */
using System;
using System.Threading.Tasks;

namespace CalroNia.Wpf.Tools {
    public class EventAggregator {
        private readonly System.Threading.SemaphoreSlim _semaphore = new System.Threading.SemaphoreSlim(2);
        private readonly int _delay;

        public EventAggregator(int delay = 0) {
            _delay = delay;
        }

        public async Task Run(Action action) {
            // The semaphore's two permits work as a running slot and a waiting slot. Example: a
            // call made during another call's delay finds no permit and returns. A call made while
            // that action runs waits for it, then runs afterwards.
            if (!_semaphore.Wait(0)) {
                return;
            }

            await _semaphore.WaitAsync();
            if (_delay > 0) {
                await Task.Delay(_delay);
            }
            _semaphore.Release();

            try {
                action.Invoke();
            }
            finally {
                _semaphore.Release();
            }
        }

        public async Task Run(Func<Task> action) {
            if (!_semaphore.Wait(0)) {
                return;
            }

            await _semaphore.WaitAsync();
            if (_delay > 0) {
                await Task.Delay(_delay);
            }
            _semaphore.Release();

            try {
                await action.Invoke();
            }
            finally {
                _semaphore.Release();
            }
        }
    }
}
