/*
 * Runs a small set of worker loops on the .NET ThreadPool that drain a shared queue of versioned
 * items and raise ProcessFile for each one. Enqueue adds items under the queue lock, starts
 * workers up to MaxThreads and pulses any idle ones. Each worker records Version when it starts
 * and stops once Version changes, which only Reset(true) or Dispose does, or after an idle 500 ms
 * wait with nothing queued. _currentThreads counts live workers and _parsingThreads counts those
 * inside a handler. The queue object is also the monitor for every lock, wait and pulse.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brareza.LogViewer.UI.Forms;

namespace Brareza.LogViewer.Constructs {
  public class LightWorkerThreadPool<T> : IDisposable where T : class {
    /// <summary>
    /// Also the lock and monitor object for every wait and pulse in the class; 128 is only the
    /// starting capacity.
    /// </summary>
    private readonly Queue<VersionedValue<T>> _queue = new Queue<VersionedValue<T>>(128);
    private int _currentThreads;
    private int _parsingThreads;
    private int _maxThreads = 2;

    public LightWorkerThreadPool(int threads) { _maxThreads = threads; }

    /// <summary>
    /// Uses half the processor count, but at least one: 8 cores give 4 workers, 1 core gives 1.
    /// </summary>
    public LightWorkerThreadPool(Action<object, VersionedValue<T>> processFile)
      : this(Math.Max(1, Environment.ProcessorCount / 2)) {
      if (processFile != null)
        ProcessFile += processFile;
    }

    /// <summary>
    /// Raised by Reset(true), and workers compare it with their own copy. It is separate from the
    /// ver passed to Enqueue, which is only stored on each item.
    /// </summary>
    public int Version { get; private set; }

    public int ActiveThreads { get { return _currentThreads; } }
    public int ParsingThreads { get { return _parsingThreads; } }

    public int MaxThreads {
      get { return _maxThreads; }
      set {
        // Negative values are ignored. Raising the limit can start workers at once if items are
        // waiting; lowering it only limits later spawns and does not stop running workers.
        if (value >= 0 && _maxThreads != value) {
          _maxThreads = value;
          EnsureThreading();
        }
      }
    }

    public event Action<object, VersionedValue<T>> ProcessFile;

    protected virtual void OnProcessFile(object state, VersionedValue<T> file) {
      if (ProcessFile != null)
        ProcessFile(state, file);
    }

#pragma warning disable 168
    private void LoadingThreadProc(object state) {
      // Captured once, so a later Reset(true) makes this loop end after its current item.
      var ver = Version;

      try {
        while (ver == Version) {
          try {
            VersionedValue<T> f;

            lock (_queue) {
              f = _queue.Count > 0 ? _queue.Dequeue() : null;
              if (f != null) {
                // Wakes one other waiting worker so it can check the queue again.
                Monitor.Pulse(_queue);
              }
            }

            if (f != null) {
              try {
                // Counted while the handler runs, so IsBusy stays true after the queue is empty
                // until processing finishes.
                Interlocked.Increment(ref _parsingThreads);
                OnProcessFile(state, f);
              } finally {
                Interlocked.Decrement(ref _parsingThreads);
              }
            } else {
              lock (_queue) {
                // Wait releases the lock for up to 500 ms. A timeout with an empty queue ends the
                // worker; a pulse sends it round the loop to recheck Version and the queue.
                if (_queue.Count == 0 && !Monitor.Wait(_queue, 500))
                  break;
              }
            }
          } catch (ThreadAbortException) {
            throw;
          } catch (OperationCanceledException) {
          } catch (Exception ex) {
            // Handler errors are shown and the loop goes on with the next item; cancellations are
            // dropped silently.
            DialogBase.ShowExternal(ex);
          }
        }
      } catch (ThreadAbortException) {
        // An abort rethrown from the inner handler ends up here and is cancelled, so the worker
        // exits normally.
        Thread.ResetAbort();
      } catch (Exception) {
      } finally {
        // Frees the slot so a later Enqueue can start a replacement worker.
        Interlocked.Decrement(ref _currentThreads);
      }
    }
#pragma warning restore 168

    public int Count { get { return _queue.Count; } }
    public bool IsBusy { get { return _queue.Count > 0 || _parsingThreads > 0; } }

    public void Dispose() { Reset(true); }

    /// <summary>
    /// Reset(false) only drops pending items, and running workers stay. Reset(true) also bumps
    /// Version so workers exit after their current item.
    /// </summary>
    public void Reset(bool shutDown) {
      if (shutDown)
        ++Version;

      lock (_queue)
        _queue.Clear();
    }

    private void SpawnThreads(int count) {
      // Checked once without the lock as a cheap early exit, then again under it. With max 4,
      // current 1 and count 10, three workers start. The counter only rises when QueueUserWorkItem
      // accepts the item.
      if (count > 0 && _currentThreads < _maxThreads) {
        lock (_queue) {
          if (_currentThreads < _maxThreads) {
            count = Math.Min(count, _maxThreads - _currentThreads);
            if (count > 0) {
              for (var i = 0; i < count; ++i)
                if (ThreadPool.QueueUserWorkItem(LoadingThreadProc))
                  Interlocked.Increment(ref _currentThreads);
            }
          }
        }
      }
    }

    /// <summary>
    /// Called from Enqueue while the lock is held and from the MaxThreads setter without it;
    /// SpawnThreads takes the same lock again, which Monitor allows.
    /// </summary>
    private void EnsureThreading() {
      if (_queue.Count > 0 && _currentThreads < _maxThreads)
        SpawnThreads(_maxThreads - _currentThreads);
    }

    public void Enqueue(T file, long ver) {
      lock (_queue) {
        _queue.Enqueue(new VersionedValue<T> { Version = ver, Value = file });
        EnsureThreading();
        // Wakes every worker blocked in the 500 ms wait so idle ones pick up the new items.
        Monitor.PulseAll(_queue);
      }
    }

    public void Enqueue(IEnumerable<T> files, long ver) {
      lock (_queue) {
        foreach (var file in files)
          _queue.Enqueue(new VersionedValue<T> { Version = ver, Value = file });

        EnsureThreading();
        Monitor.PulseAll(_queue);
      }
    }
  }
}
