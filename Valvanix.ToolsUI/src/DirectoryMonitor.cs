/*
 * Watches a directory tree and batches file events. Each Changed, Created or Renamed path is
 * queued, and every event restarts a timer. When Interval milliseconds pass with no new event,
 * FilesChanged fires with the whole batch. Deletions are not reported. The queue and the timer
 * share one reader-writer lock, taken for writing by both the watcher handler and the timer
 * callback. If SynchronizingObject is set, the event is raised through it, for example on a form's
 * UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Valvanix.ToolsUI
{
	/// <summary>
	/// Receives full paths in arrival order; a file that fires several events appears several
	/// times.
	/// </summary>
	public delegate void FilesChangedEventHandler(IReadOnlyCollection<string> paths);

	/// <summary>
	///	Re-scan the directory while waiting a certain amount of time to see
	/// whether any more events come and whether they are for the same file.
	/// </summary>
	public sealed class DirectoryMonitor : IDisposable
	{
		private FileSystemWatcher _watcher;

		private string						_watchedPath;
		private Timer						_timer;
		private ReaderWriterLockSlim	_rwLock;
		private List<string>				_paths;
		private readonly string				_filter;

		public bool EnableRaisingEvents { get { return _watcher.EnableRaisingEvents; } set { _watcher.EnableRaisingEvents = value; } }
		public ISynchronizeInvoke SynchronizingObject { get; set; }
		public event FilesChangedEventHandler FilesChanged;
		/// <summary>
		/// Delay in milliseconds. It is read only when a new timer is created, so a change takes
		/// effect from the next batch.
		/// </summary>
		public int Interval { get; set; }

		public DirectoryMonitor(string path, string filter = null)
		{
			_watchedPath	= path;
			_rwLock			= new ReaderWriterLockSlim();
			Interval		= 1000;
			_paths			= new List<string>();
			// A null filter watches every file name.
			_filter			= filter ?? "*";
			InitFileSystemWatcher();
		}

		private void InitFileSystemWatcher()
		{
			_watcher = new FileSystemWatcher(_watchedPath)
			{
				Filter = _filter,
				IncludeSubdirectories = true,
				EnableRaisingEvents = true,
			};

			_watcher.Changed += WatcherChanged;
			_watcher.Renamed += WatcherChanged;
			_watcher.Created += WatcherChanged;
			_watcher.Error += WatcherError;
		}

		/// <summary>
		/// Builds and subscribes a fresh watcher on the same path and filter.
		/// </summary>
		private void WatcherError(object sender, ErrorEventArgs e)
		{
			// Attempt to resume watching.
			InitFileSystemWatcher();
		}

		private void WatcherChanged(object sender, FileSystemEventArgs e)
		{
			try
			{
				_rwLock.EnterWriteLock();
				_paths.Add(e.FullPath);
				// The first event of a batch creates and starts the timer, and later events
				// restart it. With Interval 1000, events at 0 ms and 800 ms are delivered together
				// at about 1800 ms.
				if (_timer == null)
				{
					_timer = new Timer(Interval);
					_timer.Elapsed += TimerElapsed;
					_timer.Start();
					return;
				}
				_timer.Stop();
				_timer.Start();
			}
			finally
			{
				_rwLock.ExitWriteLock();
			}
		}

		private void TimerElapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				_rwLock.EnterWriteLock();
				// The copy gives handlers a snapshot while _paths is cleared for the next batch.
				var iAsync = new List<string>(_paths);
				_paths.Clear();
				// Handlers run while the write lock is held, so watcher events arriving meanwhile
				// wait until they return.
				OnFilesChanged(iAsync);
			}
			finally
			{
				// Dropping the timer makes the next event start a new batch.
				if (_timer != null)
				{
					_timer.Stop();
					_timer.Dispose();
					_timer = null;
				}
				_rwLock.ExitWriteLock();
			}
		}

		private void OnFilesChanged(List<string> paths)
		{
			// Invoke blocks until the target thread has run the handlers.
			if (SynchronizingObject != null)
				SynchronizingObject.Invoke(FilesChanged, new object[] { paths });
			else
				FilesChanged(paths);
		}

		public void Dispose()
		{
			if (_rwLock != null)
			{
				_rwLock.Dispose();
				_rwLock = null;
			}
			if (_watcher != null)
			{
				_watcher.EnableRaisingEvents = false;
				_watcher.Dispose();
				_watcher = null;
			}
		}
	}
}
