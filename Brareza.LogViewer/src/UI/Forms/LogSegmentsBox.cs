/*
 * Lists log files as grid rows showing their first and last entry times, size and hit count, and
 * searches those files in parallel, inserting matching entries into LogMonitor's data store. A
 * scan runs on bgScan: GetFiles builds a FileInfo list from the monitor or from chosen targets,
 * and each file becomes a LogSegment kept in its row's Tag. Batches reach the grid through
 * SyncReport about once a second, and the leftover rows arrive in bgScan_RunWorkerCompleted. A
 * search runs on bgSearch, which enqueues a SearchSegmentRequest for every listed or selected row
 * into SearchPool, where pool threads run SearchPrecise with one SegmentSearchBag per file. Hits
 * come back through _pendingNotifies, which WaitSearchCompletion drains every 500 ms into
 * NotifyFounds on the UI thread, while _searchProgress holds the run's parameters and current file
 * for all threads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Framework;
using Brareza.LogViewer.Interfaces;
using Brareza.LogViewer.Monitoring;
using Brareza.LogViewer.Properties;
using Brareza.LogViewer.Settings;
using Brareza.LogViewer.UI.Controls;
using Brareza.LogViewer.Utility;
using Brareza.Profiling.Threading;
using Brareza.Diagnostics.Utility;
using Brareza.Common.Threading;

namespace Brareza.LogViewer.UI.Forms
{
	/// <summary>
	/// The constructor installs _viewComparer as the grid's sorter, so header clicks routed through
	/// gridView_ColumnClick sort with SegmentViewComparer.
	/// </summary>
	public class LogSegmentsBox : DialogBase
	{ public LogSegmentsBox()
	{ InitializeComponent(); gridView.ListViewItemSorter = _viewComparer; }

		/// <summary>
		/// These are static and mutable, so a change applies to every dialog at its next
		/// NotifyFounds. btnFind_Click resets any row whose BackColor differs from the grid's, and
		/// that check is how both colours are cleared before a new search.
		/// </summary>
		public static Color FoundColor    = Color.LightGreen,
		                    NotFoundColor = Color.LightGoldenrodYellow;
		/// <summary>
		/// The same instance is the scan's e.Result. SyncReport flushes and clears it during the
		/// scan, so at completion it holds only the rows not yet shown, and StartTime gives the
		/// total scan time.
		/// </summary>
		private class ScanResult : List<LogSegment>
		{ public readonly DateTime    StartTime = DateTime.UtcNow;
			public ScanResult(int capacity) : base(capacity) {}
		}
		/// <summary>
		/// Passed as the bgScan argument. GetFiles reads Targets and resets it to null, and it
		/// fills TotalSize.
		/// </summary>
		public class LogSegmentScanParams
		{ public bool              ScanFirstEntry;
			/// <summary>
			/// Null means the file list is taken from the live monitor.
			/// </summary>
			public List<string>      Targets;
			/// <summary>
			/// Summed from the sizes of accepted files only.
			/// </summary>
			public long              TotalSize;
		}
		/// <summary>
		/// Reused by Get Files and by drag-drop. The add-folder and add-file buttons build their
		/// own instance instead.
		/// </summary>
		public readonly LogSegmentScanParams        SegScanParams   = new LogSegmentScanParams();
		private readonly SegmentViewComparer        _viewComparer   = new SegmentViewComparer();
		/// <summary>
		/// Cached delegate for marshalling SyncReport through Invoke, created on the first
		/// cross-thread call and reused afterwards.
		/// </summary>
		private Action<int, List<LogSegment>>       _sri;
		/// <summary>
		/// Data for one grid row, stored in the ListViewItem's Tag. Found is written on the UI
		/// thread by NotifyFounds and reset to 0 by btnFind_Click. FirstWrite and LastWrite start
		/// as file-system times and are replaced by entry times when the smart scan reads them.
		/// </summary>
		public class LogSegment
		{ public string    Name;
			public DateTime  FirstWrite;
			public DateTime  LastWrite;
			public long      Length;
			public int       Found;

			public string    FullName;
		}        
		/// <summary>
		/// Columns 1 to 4 compare the typed LogSegment values and are negated when descending. The
		/// other columns use the base comparison.
		/// </summary>
		private class SegmentViewComparer : ListViewColumnSorter
		{ public override int Compare(ListViewItem listviewX, ListViewItem listviewY, int col, SortOrder order)
		  { switch(col)
		    { case 1: var lsx1 = listviewX.Tag as LogSegment;
		              var lsx2 = listviewY.Tag as LogSegment;
		              if(lsx1 != null && lsx2 != null)
		              { var r = lsx1.FirstWrite.CompareTo(lsx2.FirstWrite);
		                return order == SortOrder.Ascending ? r : -r;
		              }
		      break;
		      case 2: var ls1 = listviewX.Tag as LogSegment;
		              var ls2 = listviewY.Tag as LogSegment;
		              if(ls1 != null && ls2 != null)
		              { var r = ls1.LastWrite.CompareTo(ls2.LastWrite); 
		                return order == SortOrder.Ascending ? r : -r;
		              }
		      break;
		      // Sorts by byte count rather than by the formatted Size text, so a 900 KB file sorts
		      // before a 2 MB one.
		      case 3: var ls3 = listviewX.Tag as LogSegment;
		              var ls4 = listviewY.Tag as LogSegment;
		              if(ls3 != null && ls4 != null)
		              { var r = ls3.Length.CompareTo(ls4.Length); 
		                return order == SortOrder.Ascending ? r : -r;
		              }
		      break;
		      // Sorts by the integer hit count, so rows with a blank Fetched cell (Found 0) sort
		      // as the lowest.
		      case 4: var ls5 = listviewX.Tag as LogSegment;
		              var ls6 = listviewY.Tag as LogSegment;
		              if(ls5 != null && ls6 != null)
		              { var r = ls5.Found.CompareTo(ls6.Found); 
		                return order == SortOrder.Ascending ? r : -r;
		              }
		      break;
		    }
		    // Reached for Name (0) and Folder (5), and for columns 1 to 4 whenever either row has
		    // no LogSegment tag.
		    return base.Compare(listviewX, listviewY, col, order);
		  }
		}
		/// <summary>
		/// One instance per search run, built in btnFind_Click and shared by every pool thread and
		/// by the UI through _searchProgress.
		/// </summary>
		public class SegmentSearchParams
		{ public readonly DateTime      StartTime       = DateTime.UtcNow;
			public string                 Text;
			public Regex                  Regex;
			public bool                   Sense;
			public int                    Around;
			public List<ListViewItem>     Items;
			/// <summary>
			/// The UI thread reads these counters in UpdatSearchProgress while pool threads update
			/// them.
			/// </summary>
			public volatile int           Percentage;
			public volatile int           SegmentsDone;
			public volatile int           Found;
			public volatile int           Total;
			public double                 Speed;
			public bool                   PreScan;

			private readonly TimeoutCheck           _repCheck = new TimeoutCheck(TimeSpan.TicksPerSecond, true);
			private readonly SamplingSpeedCalc      _speedCalc = new SamplingSpeedCalc(); 

			/// <summary>
			/// Speed is sampled from entries found and scanned together.
			/// </summary>
			public void  Inc(int found, int total)
			{ Found += found;
				Total += total;
				Speed = _speedCalc.Next(found + total, DateTime.UtcNow.Ticks);
			}
			/// <summary>
			/// Pool threads call this concurrently, hence the lock. It is ready at most once per
			/// second.
			/// </summary>
			public bool  IsReportReady()
			{ lock(_repCheck) return _repCheck.IsReady();
			}
			/// <summary>
			/// A search needs non-empty text and at least one row.
			/// </summary>
			public bool  IsEmpty { get { return string.IsNullOrEmpty(Text) || Items == null || Items.Count == 0; } }
		}
		/// <summary>
		/// One request per row. Params is shared by all requests of a run, and only Item differs.
		/// </summary>
		public class SearchSegmentRequest
		{ public SegmentSearchParams Params;
			public ListViewItem        Item;
		}
		/// <summary>
		/// Owns the open stream and the entry reader for one file during a search. SearchPrecise
		/// disposes it with using. The call order is an optional PreScan, then a Load and
		/// IsApplicable loop, with Push2Results and Push2Store after each match.
		/// </summary>
		private class SegmentSearchBag : IDisposable
		{ public readonly SegmentSearchParams Par;

			private readonly ILogDataStore _store;
			private readonly bool          _lookAround;
			private          FileStream    _stream;
			private          LogEventLocator  _reader;
			/// <summary>
			/// The list passed in from _searchPool_ProcessSegment. It holds the before-context
			/// window, the match and the after-context until Push2Store inserts and clears them.
			/// </summary>
			private readonly IList<LogData>   _results;
			private readonly LogSegment       _seg;
			private Guid                  _guid;

			public SegmentSearchBag(SegmentSearchParams par, LogSegment seg, IList<LogData> li)
			{ _stream    = new FileStream(seg.FullName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
				_reader    = new LogEventLocator(_stream, seg.LastWrite.Year);
				_store     = LogMonitor.DataStore.InnerStore;
				_lookAround= par.Around > 0;
				_results   = li;
				_seg       = seg;
				Par        = par;
			}
			public bool  Load()
			{ _guid = _reader.Load(_stream);
        // An empty Guid means no further entry could be read, which ends the loop.
        if(_guid == Guid.Empty) return false;
        // Every entry loaded counts toward Total, context entries included.
        Par.Inc(0, 1);
        return true;
			}
			/// <summary>
			/// Uses the Regex when one is set, otherwise a plain substring test honouring Sense.
			/// The result tells SearchPrecise whether to call Push2Store for this entry.
			/// </summary>
			public bool  IsApplicable()
			{ var app = Par.Regex != null ? _reader.IsMatch(Par.Regex) : _reader.ContainsString(Par.Text, Par.Sense);
			  if(_lookAround)
			    {
			      if(app)
			      {
			        // A matching entry joins the before-context already buffered in _results.
			        // Push2Store then adds the after-context.
			        _results.Add(_reader.Spawn(_seg.FullName));
			      }
			      else if(Par.Around > 0)
			      {
			        // A non-matching entry goes into a rolling window of the last Around entries.
			        // With Around = 3 and non-matches A, B, C, D the window holds B, C, D.
			        _results.Add(_reader.Spawn(_seg.FullName));
			        if(_results.Count > Par.Around) _results.RemoveAt(0);
			      }
			    }
			  else if(app)
			  {
          _results.Add(_reader.Spawn(_seg.FullName));  
			  }
        return app;
			}
			public void  Dispose()
			{ SafeOps.SafeDispose(ref _reader);
				SafeOps.SafeDispose(ref _stream);
			}
			/// <summary>
			/// Adds the current entry without testing it. Push2Store(bag) uses this to collect
			/// after-context entries.
			/// </summary>
			public void  Push2Results()
			{ _results.Add(_reader.Spawn(_seg.FullName));
			}
			/// <summary>
			/// _results is cleared even when the insert throws, so a batch is never inserted twice.
			/// Found counts every inserted entry, context included.
			/// </summary>
			public int   Push2Store()
			{ var count = _results.Count;
			  if(count <= 0) return count;
			  try
			  { LogMonitor.DataStore.Insert(_results);
			    Par.Inc(count, 0);
			  }
			  finally
			  { _results.Clear();
			  }
			  return count;
			}
			/// <summary>
			/// Reads the whole file into memory for one quick test. The stream is rewound in
			/// finally so Load starts again from the first entry.
			/// </summary>
			public bool  PreScan()
			{ try
			  { using(var reader = new NonClosingStreamReader(_stream))
				  { var data = reader.ReadToEnd();
				    // With Sense false the comparison ignores case. A Regex built in btnFind_Click
				    // already has IgnoreCase in that case, so both paths match the same way.
				    return Par.Regex != null ? Par.Regex.IsMatch(data) : data.IndexOf(Par.Text, Par.Sense ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase) >= 0;
				  }
			  }
			  finally
			  { _stream.Seek(0L, SeekOrigin.Begin);
			  }
			}
			private class NonClosingStreamReader : StreamReader
			{ public NonClosingStreamReader(Stream stream) : base(stream)
				{}
				/// <summary>
				/// Disposes with false so the reader does not close the bag's _stream, which is
				/// still needed after the prescan.
				/// </summary>
				protected override void Dispose(bool disposing)
        { base.Dispose(false);  
				}
			}
		}
		/// <summary>
		/// Also stops once the window handle is gone, so work ends when the dialog closes.
		/// </summary>
		private bool  CanContinuteSearch(BackgroundWorker worker)
		{ if(ProfilingPerformance.IsShuttingDown || MainForm.Instance == null || (worker != null && worker.CancellationPending)) return false; // Application is shutting down
			return WindowCreated;
		}
		/// <summary>
		/// Runs the full check only on every 1000th call. With i starting at 1, calls 1 to 999
		/// return true at once, and the first real check comes at entry 1000.
		/// </summary>
		private bool  CanContinuteSearch(BackgroundWorker worker, int count)
		{ if((count % 1000) != 0) return true;
			return CanContinuteSearch(worker);
		}
		/// <summary>
		/// Created on the first search with MainForm.MaxThreads workers. The null check outside the
		/// lock keeps later reads lock-free.
		/// </summary>
		protected LightWorkerThreadPool<SearchSegmentRequest>  SearchPool
		{ get
		  { if(_searchPool != null) return _searchPool;
		    lock(this)
		    { if(_searchPool != null) return _searchPool;
		      var pool = new LightWorkerThreadPool<SearchSegmentRequest>(MainForm.MaxThreads);
		      pool.ProcessFile += _searchPool_ProcessSegment;
		      // The pool and its handler are fully set up before the reference becomes visible to
		      // threads that read _searchPool without taking the lock.
		      Thread.MemoryBarrier();
		      return _searchPool = pool;
		    }
		  }			
		}
		/// <summary>
		/// Runs on a pool thread for one request. The list starts with capacity Around + 2 and
		/// grows as after-context is added.
		/// </summary>
		private void  _searchPool_ProcessSegment(object state, VersionedValue<SearchSegmentRequest> req)
		{ var li = new List<LogData>(req.Value.Params.Around + 2);
		  SearchPrecise(req.Value.Params, li, req.Value.Item);
			lock(_searchProgress)
			{ _searchProgress.Params.SegmentsDone++;
			  // Pool threads finish concurrently, so the increment is done under the lock. For
			  // example, 3 of 12 segments gives 25 percent.
			  _searchProgress.Params.Percentage = req.Value.Params.SegmentsDone * 100 / req.Value.Params.Items.Count;
			} 
		}
		/// <summary>
		/// After a match, reads up to Around following entries as after-context. Those entries are
		/// consumed from the reader and are not tested for a match themselves.
		/// </summary>
		private static int  Push2Store(SegmentSearchBag bag)
		{ if(bag.Par.Around > 0)
			{ for(var k = 0; k < bag.Par.Around; k++)
				{ if(!bag.Load()) break;
			    bag.Push2Results();
			  } 
			}
			return bag.Push2Store();
		}
		/// <summary>
		/// found sums every entry inserted for this file. The finally block queues it for the row
		/// even after an exception, and a file rejected by PreScan returns inside the try, so its
		/// row is still coloured with 0 hits.
		/// </summary>
		private void  SearchPrecise(SegmentSearchParams par, List<LogData> li, ListViewItem item)
		{ var seg = item == null ? null : item.Tag as LogSegment;
		  // A row without a LogSegment tag returns before the try block, so it never gets a
		  // NotifyFound.
		  if(seg == null || !CanContinuteSearch(bgSearch)) return;
			var found = 0; var i = 0;
			try
			{ using(var bag = new SegmentSearchBag(par, seg, li))
				{ if(par.PreScan && !bag.PreScan()) return;
					// The pre-increment makes the first cancel check inside a file happen at its
					// 1000th entry.
					while(CanContinuteSearch(bgSearch, ++i))
					{ if(!bag.Load()) break;
						if(bag.IsApplicable())
						{ try {found += Push2Store(bag);}
						  finally
			        { if(!ProfilingPerformance.IsShuttingDown && par.IsReportReady()) SearchProgress(seg.FullName);
			        }
						}
					} 
				}
			}
	    catch(ThreadAbortException) { Thread.ResetAbort(); return; }
			catch(Exception ex) { ShowException(ex); }
			finally { NotifyFound(item, found, seg.FullName); } 
		}
		/// <summary>
		/// Runs on the bgSearch thread. It enqueues all requests and then blocks in
		/// WaitSearchCompletion. The pool is reset before the run and again in finally, so an early
		/// return or a stop also reaches the second Reset.
		/// </summary>
		private void  Search(SegmentSearchParams par)
		{ try
			  { if(par == null || par.IsEmpty) return;
			    // A null collection only refreshes the progress display, so the counters appear at
			    // once.
			    InvokeNotifies(null);
			    SearchPool.Reset(false);
			    // MaxThreads is read again on each search, so a changed setting applies without
			    // recreating the pool.
			    SearchPool.MaxThreads = MainForm.MaxThreads;
			    // Enqueue returns without waiting, so a cancel between items only stops further
			    // requests from being added.
			    foreach(var item in par.Items)
			    { if(!CanContinuteSearch(bgSearch)) return; // Application is shutting down
			      // Each request is tagged with the pool's Version as read at the moment of
			      // enqueueing.
			      SearchPool.Enqueue(new SearchSegmentRequest { Params = par, Item = item }, SearchPool.Version);
			    }
			    WaitSearchCompletion(bgSearch);
			  }
			  catch(ProfilingShutdownException){ return; }
			  catch(ThreadAbortException) { Thread.ResetAbort(); return; } 
			  catch(Exception ex)
			  { ShowException(ex); }
			  finally
			  { SearchPool.Reset(false);
			  }
		}
		/// <summary>
		/// Runs on the UI thread through InvokeNotifies. UpdatSearchProgress runs even for a null
		/// or empty list, which is how InvokeNotifies(null) refreshes the counters.
		/// </summary>
		private void  NotifyFounds(ICollection<NotifyPair> li)
		{ if(li != null && li.Count > 0)
			  { foreach(var nf in li)
			    { if(ProfilingPerformance.IsShuttingDown || this.IsDisposed) return;
			      var seg = nf.Item.Tag as LogSegment;
			      if(seg != null) seg.Found = nf.Count;
			      nf.Item.BackColor           = nf.Count > 0 ? FoundColor : NotFoundColor;
			      // Column 4 is Fetched. It stays blank when nothing was found.
			      nf.Item.SubItems[4].Text    = nf.Count > 0 ? nf.Count.ToString("N00") : string.Empty;
			    }
			  }
			  UpdatSearchProgress();
		}
		/// <summary>
		/// Runs on pool threads. It only queues the result under _notifiesLock, and the row is
		/// updated later by SendNotifies and NotifyFounds.
		/// </summary>
		private void  NotifyFound(ListViewItem item, int found, string file)
		{ if(item == null || ProfilingPerformance.IsShuttingDown) return; // Application is shutting down
			lock(_notifiesLock)
			{ _pendingNotifies.Add(new NotifyPair { Item = item, Count = found });
			}
			// A segment with no hits never reaches the progress report in SearchPrecise, so its
			// file name is reported here.
			if(found <= 0) SearchProgress(file);
		}
		/// <summary>
		/// Each poll flushes the queued results, so during a search the grid is updated about twice
		/// a second.
		/// </summary>
		private void  WaitSearchCompletion(BackgroundWorker worker)
		{ while(CanContinuteSearch(worker) && (SearchPool.Count > 0 || SearchPool.ActiveThreads > 0))
		  { SendNotifies();
		    if(!ProfilingPerformance.Sleep(500, false)) return; // Application is shutting down 
		  }
			// Flushes the pairs queued after the last poll, once the pool is idle or the search
			// was stopped.
			SendNotifies();
		}
		/// <summary>
		/// Written by pool threads in NotifyFound and replaced by SendNotifies, both under
		/// _notifiesLock.
		/// </summary>
		private List<NotifyPair>   _pendingNotifies = new List<NotifyPair>(32);
		private readonly object    _notifiesLock    = new object();
		/// <summary>
		/// This unlocked check only skips the lock cheaply. The same check is repeated under the
		/// lock before the list is swapped.
		/// </summary>
		private void  SendNotifies()
		{ if(_pendingNotifies.Count <= 0 || ProfilingPerformance.IsShuttingDown || this.IsDisposed) return; // Application is shutting down
			List<NotifyPair> np;
			lock(_notifiesLock)
			{ if(_pendingNotifies.Count <= 0 || ProfilingPerformance.IsShuttingDown || this.IsDisposed) return; // Application is shutting down
			  // The full list is handed off and replaced, so the UI thread owns np without locking
			  // while pool threads keep adding to the new list.
			  np = _pendingNotifies;
			  _pendingNotifies = new List<NotifyPair>(32);
			}
			InvokeNotifies(np);
		}
		private class NotifyPair
		{ public ListViewItem     Item;
			public int              Count;
		}
		/// <summary>
		/// Cached delegate for AsyncInvoke, created on first use.
		/// </summary>
		private Action<ICollection<NotifyPair>>     _nfi;
		private void InvokeNotifies(ICollection<NotifyPair> notifies)
		{ if(_nfi == null) _nfi = NotifyFounds;
			AsyncInvoke(_nfi, notifies);
		}
		private LightWorkerThreadPool<SearchSegmentRequest>  _searchPool;
		/// <summary>
		/// Also serves as the lock for SegmentsDone, Percentage and File, which pool threads and
		/// the UI share.
		/// </summary>
		private readonly SearchProgressPair        _searchProgress  = new SearchProgressPair();
		/// <summary>
		/// UI thread only. The bar colour comes from the remaining percentage, so 25 percent done
		/// passes 75 to PctLightColor. The status text changes only while a file name is recorded.
		/// </summary>
		private void  UpdatSearchProgress()
		{ var par = _searchProgress.Params;
		  var fil = _searchProgress.File;
		  statusLabel.Value      = par.Percentage;
		  statusLabel.BarColor   = ColorOps.PctLightColor(100 - statusLabel.Value);
		  panelCount.Text        = par.Found.ToString("N00") + " / " + par.Total.ToString("N00");
		  panelCount.ToolTipText = "Search speed: " + par.Speed.ToString("N00") +
		                           "\nParsers: "     + SearchPool.ActiveThreads.ToString() +
		                           " / "             + SearchPool.MaxThreads.ToString();
		  if(!string.IsNullOrEmpty(fil))
		  { statusLabel.Image = Resources.hourglass;
		    statusLabel.Text  = "[" + statusLabel.Value.ToString() + "%] " + fil;
		  }
		} 
		/// <summary>
		/// Init returns false for null params, and bgSearch_DoWork then skips Search. Init also
		/// clears the file name left over from an earlier run.
		/// </summary>
		private class SearchProgressPair
		{ public SegmentSearchParams  Params;
			public string               File;
			public bool Init(SegmentSearchParams par)
			{ Params = par;
			  File   = null;
			  return Params != null;
			}
		}
		/// <summary>
		/// Pool threads only record the file name here. The UI shows it on the next NotifyFounds,
		/// which runs on the UI thread.
		/// </summary>
		private void  SearchProgress(string file)
		{ if(!WindowCreated) return;
	    lock(_searchProgress) _searchProgress.File = file;
	    if(!InvokeRequired) UpdatSearchProgress();
		}
		/// <summary>
		/// Loads through DSP keys after the base settings. Smart and auto-clear default to on, the
		/// other checkboxes to off, and the lookaround count to 16.
		/// </summary>
		public override void LoadSettings(SettingsAccessHelper set, ELoadSaveMode mo)
		{ base.LoadSettings(set, mo);
			if(mo.IsSettings())
			{ btnScanFirstEntry.Checked = set.GetBool(DSP("smart"), true);
			  btnAutoClearMain.Checked  = set.GetBool(DSP("autoclr"), true);
				edFind.Text               = set.GetValue(DSP("find"));
			  chkOnlySelected.Checked   = set.GetBool(DSP("onlysel"));
			  chkSense.Checked          = set.GetBool(DSP("sense"));
			  chkRegex.Checked          = set.GetBool(DSP("regex"));
			  chkAround.Checked         = set.GetBool(DSP("around"));
			  // Clamped to the control's minimum, since a stored value below it would throw. The
			  // default is 16.
			  numAround.Value           = Math.Max(numAround.Minimum, set.GetInt(DSP("numaround"), 16));
			  chkPreScan.Checked        = set.GetBool(DSP("prescan"));
			}
		}
		/// <summary>
		/// Writes the same keys as LoadSettings, and the base settings are saved last.
		/// </summary>
		public override void SaveSettings(SettingsAccessHelper set, ELoadSaveMode mo)
		{ if(mo.IsSettings())
			{ set.SetValue(DSP("smart"), btnScanFirstEntry.Checked);
			  set.SetValue(DSP("autoclr"), btnAutoClearMain.Checked);
				set.SetValue(DSP("find"), edFind.Text);
			  set.SetValue(DSP("onlysel"), chkOnlySelected.Checked);
			  set.SetValue(DSP("sense"), chkSense.Checked);
			  set.SetValue(DSP("regex"), chkRegex.Checked);
			  set.SetValue(DSP("around"), chkAround.Checked);
			  set.SetValue(DSP("numaround"), (int) numAround.Value);
			  set.SetValue(DSP("prescan"), chkPreScan.Checked);
			} 
			base.SaveSettings(set, mo);
		}
		private void  Reset()
		{ gridView.Items.Clear();
		}
		/// <summary>
		/// Find stays enabled during a scan, but btnFind_Click returns at once while bgScan is
		/// busy.
		/// </summary>
		public override void  UpdateButtons()
		{ btnGetFiles.Enabled  = !bgScan.IsBusy && !bgSearch.IsBusy;
			btnStop.Enabled      = bgScan.IsBusy;
			btnSetFiles.Enabled  = gridView.SelectedItems.Count > 0;
			btnFind.Enabled      = !string.IsNullOrEmpty(edFind.Text) && !bgSearch.IsBusy;
			btnStopFind.Enabled  = bgSearch.IsBusy;
			numAround.Enabled    = chkAround.Checked;
			// Clear is allowed only while neither a scan nor a search runs.
			btnClear.Enabled     = btnGetFiles.Enabled && !btnStopFind.Enabled;
		}
		/// <summary>
		/// Targets is normally null here, so GetFiles takes the monitor's file list, and TotalSize
		/// is zeroed for the new total.
		/// </summary>
		private void  btnGetFiles_Click(object sender, EventArgs e)
		{ try
			  { Reset();
			    if(bgScan.IsBusy) { MainForm.ShowBalloonWarning("Scan is active, wait..."); return; }
			    SegScanParams.ScanFirstEntry  = btnScanFirstEntry.Checked;
			    SegScanParams.TotalSize       = 0L;
			    bgScan.RunWorkerAsync(SegScanParams);
			  }
			  catch(Exception ex)
			  { ShowException(ex);
			  }
			  finally
			  { UpdateButtons();
			  }
		}
		/// <summary>
		/// Also wired to the grid's DoubleClick. Only rows tagged with a LogSegment contribute
		/// their full paths to the import.
		/// </summary>
		private void  btnSetFiles_Click(object sender, EventArgs e)
		{ try
			  { 
			    // Holding Ctrl skips the automatic clear of the main view for this action.
			    var auto = !IsControlDown && btnAutoClearMain.Checked;
			    var li = new List<string>(gridView.SelectedItems.Count + 1);
			    foreach(ListViewItem item in gridView.SelectedItems)
			    { var seg = item.Tag as LogSegment;
			      if(seg != null) li.Add(seg.FullName);
			    }
			    if(auto) MainForm.Instance.Clear(EClear.Full);
			    LogMonitor.ImportFilesAndFolders(li);
			  }
			  catch(Exception ex)
			  { ShowException(ex);
			  }
			  finally
			  { UpdateButtons();
			  }
		}
		/// <summary>
		/// With Ctrl held this clears the main store and leaves the grid rows in place.
		/// </summary>
		private void  btnClear_Click(object sender, EventArgs e)
		{ try
			  { if(IsControlDown) MainForm.Instance.Clear(EClear.Store);
			    else gridView.Items.Clear();
			  }
			  catch(Exception ex)
			  { ShowException(ex);
			  }
			  finally
			  { UpdateButtons();
			  }
		}
		/// <summary>
		/// The extension includes the dot and is compared without case, so "a.LOG" passes while
		/// "a.log.1" gives ".1" and is rejected.
		/// </summary>
		private static bool  IsLogExtension(string file)
		{ var ext = Path.GetExtension(file);
			return string.Compare(ext, ".log", StringComparison.CurrentCultureIgnoreCase) == 0 ||
			       string.Compare(ext, ".zip", StringComparison.CurrentCultureIgnoreCase) == 0;
		}
		/// <summary>
		/// Recurses through folders and keeps only .log and .zip files. The return value is the
		/// total size of the files kept. A missing path adds 0.
		/// </summary>
		private static long  Collect(ICollection<FileInfo> li, string file)
		{ if(File.Exists(file)) { if(IsLogExtension(file)) { var fi = new FileInfo(file); li.Add(fi); return fi.Length; } }
			else if(Directory.Exists(file))
			{ long size  = 0;
			  // Lists all nested files in one call. Each path then goes through the File.Exists
			  // branch of Collect, which applies the extension filter.
			  var files = Directory.GetFiles(file, @"*.*", SearchOption.AllDirectories);
			  foreach(var f in files) size += Collect(li, f);
			  return size;
			}
			return 0L;
		}
		/// <summary>
		/// In the monitor branch, TotalSize is the value GetSortedFiles returns.
		/// </summary>
		private static List<FileInfo>  GetFiles(LogSegmentScanParams par)
		{ var li      = new List<FileInfo>(200); 
			// Targets is consumed here, so the shared SegScanParams falls back to the monitor's
			// file list on the next run unless new targets are set.
			var targets = par.Targets; par.Targets = null;
			if(targets == null) par.TotalSize = LogMonitor.GetSortedFiles(li);
			else
			{ par.TotalSize = 0L;
			  foreach(var item in targets) par.TotalSize += Collect(li, item);
			}
			return li;
		}
		/// <summary>
		/// e.Result is set right away, so an early return on cancel still passes the unflushed rows
		/// to bgScan_RunWorkerCompleted.
		/// </summary>
		private void  bgScan_DoWork(object sender, DoWorkEventArgs e)
		{ try
			  { var par    = e.Argument as LogSegmentScanParams;
			    var files  = GetFiles(par);
			    var result = new ScanResult(files != null ? files.Count : 4);
			    e.Result = result; var curr = 0;
			    var check  = new TimeoutCheck(TimeSpan.TicksPerSecond, true);
			    foreach(var file in files)
			    { if(!CanContinuteSearch(bgScan)) return; // Application is shutting down
			      var seg = new LogSegment
			                { Name       = LogViewerInterns.Intern(file.Name),
			                  FullName   = LogViewerInterns.Intern(file.FullName),
			                  Length     = file.Length,
			                  FirstWrite = file.CreationTime <= file.LastWriteTime ? file.CreationTime : file.LastWriteTime,
			                  LastWrite  = file.LastWriteTime
			                };
			      // Only .log files are opened for entry times. Zip files keep their file-system
			      // times.
			      if(par.ScanFirstEntry && file.FullName.EndsWith(".log", StringComparison.CurrentCultureIgnoreCase))
			      { try
			        { using(var stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read,
			                                            FileShare.Read | FileShare.Write | FileShare.Delete))
			          { using(var reader = new LogEventLocator(stream, file.LastWriteTimeUtc.Year))
			            { if(reader.ReadEvent()) seg.FirstWrite = reader.Data.Date;
			              // Runs after the first ReadEvent, so NextEventPosition already marks the
			              // end of the first event, and the search backwards starts at the stream
			              // length with retry 1.
			              if(TryLastEntry(stream, reader, stream.Length, 1)) seg.LastWrite = reader.Data.Date;
			            }
			          }
			        }
			        catch(Exception ex)
			        { ShowException(ex);
			        }
			      }
			      result.Add(seg);
			      curr++;
			      // Flushes rows to the grid at most once per second. The remainder stays in
			      // e.Result and is added on completion.
			      if(result.Count <= 0 || !check.IsReady()) continue;
			      // For example, 50 of 200 files done gives 25 percent.
			      SyncReport(curr * 100 / files.Count, result);  
			      result.Clear();
			    }
			  }
			  catch(Exception ex)
			  { ShowException(ex);
			  }
			  finally
			  { if(e.Result == null) e.Result = new ScanResult(0); 
			  }
		}
		/// <summary>
		/// Invoke rather than BeginInvoke, because the worker clears the passed list as soon as
		/// this returns and the UI thread must finish reading it first.
		/// </summary>
		private void  SyncReport(int pct, List<LogSegment> li)
		{ if(!WindowCreated) return;
		  if(InvokeRequired)
		  { if(_sri == null) _sri = SyncReport; 
		    Invoke(_sri, pct, li); return;
		  }
		  statusLabel.Value    = pct;
		  statusLabel.BarColor = ColorOps.PctLightColor(100 - pct);
	    Add(li);
	    // DoEvents lets the grid repaint while the worker thread waits for Invoke to return.
	    Application.DoEvents();
		}
		/// <summary>
		/// Steps back from the end in growing strides until an event is read. From length L the
		/// offsets are L-500, L-1500, L-3000, L-5000 and L-7500, and there are at most five tries.
		/// </summary>
		private static bool  TryLastEntry(Stream file, LogEventLocator reader, long position, int retry)
		{ var off = position - 500 * retry;
			// Never step back before the end of the first event, so the first entry is not read
			// again as the last one.
			if(off < reader.NextEventPosition) return false;
			file.Position = off;
			if(reader.ReadEvent()) return true;
			// The limit is checked after the read, so the fifth offset is still tried.
			if(retry >= 5) return false;
			return TryLastEntry(file, reader, off, retry + 1);
		}
		/// <summary>
		/// Cells follow the grid's column order: Name, First Write, Last Write, Size, a blank
		/// Fetched and Folder. If the window is gone partway through the batch, the method returns
		/// before any row is added.
		/// </summary>
		private void Add(IList<LogSegment> li)
		{ if(li != null && li.Count > 0)
			{ var items = new ListViewItem[li.Count];
				LogSegment seg = null;
				for(var k = 0; k < li.Count; k++)
				{ if(!WindowCreated) return;
				  seg = li[k];
					var item = new ListViewItem(new[]
					 { seg.Name, seg.FirstWrite.ToString(), seg.LastWrite.ToString(),
					   FormatOps.FormatMemorySize(seg.Length, 0), string.Empty,
					   Path.GetDirectoryName(seg.FullName)
					 }) { Tag = seg };
					items[k] = item;
				}
			  // All rows are added in one AddRange. The status text then names the last file of
			  // the batch.
			  gridView.Items.AddRange(items);
			  statusLabel.Image = Resources.hourglass;
			  statusLabel.Text  = "[" + statusLabel.Value.ToString() + "%] " + seg.FullName;
			}
			// The count is updated even when the batch is empty.
			panelCount.Text = gridView.Items.Count.ToString("N00");
		}
		/// <summary>
		/// A string UserState replaces the status text, and any other UserState is treated as a
		/// batch of segments for Add.
		/// </summary>
		private void  bgScan_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{ statusLabel.Value    = e.ProgressPercentage;
			statusLabel.BarColor = ColorOps.PctLightColor(100 - statusLabel.Value);
			var txt = e.UserState as string;
		  if(txt != null) statusLabel.Text = txt;
		  else Add(e.UserState as List<LogSegment>);
		}
		/// <summary>
		/// Adds the rows left in e.Result, then shows the elapsed time. A cancelled scan gets a
		/// pink bar.
		/// </summary>
		private void  bgScan_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{ try
			  { var res = e.Result as ScanResult;
			    if(res != null)
			    { Add(res);
			      statusLabel.Text   = "Scan completed, total time: " + (DateTime.UtcNow - res.StartTime).ToString();
			      statusLabel.Image  = Resources.info;
			      statusLabel.BarColor = e.Cancelled ? Color.LightPink : SystemColors.Control;
			    }
			    else
			    { statusLabel.Text        = "Scan failed";
			      statusLabel.Image       = Resources.error;
			      statusLabel.BarColor    = Color.LightPink;
			    }
			  }
			  catch(Exception ex)
			  { ShowException(ex);
			  }
			  finally
			  { UpdateButtons();
			  }
		}
		/// <summary>
		/// Keeps SegScanParams in step with the Smart button between scans.
		/// </summary>
		private void  btnScanFirstEntry_CheckStateChanged(object sender, EventArgs e)
		{ SegScanParams.ScanFirstEntry = btnScanFirstEntry.Checked;
		}
		/// <summary>
		/// CancelAsync sets CancellationPending, which bgScan_DoWork checks once per file through
		/// CanContinuteSearch.
		/// </summary>
		private void  btnStop_Click(object sender, EventArgs e)
		{ try
			  { if(bgScan.IsBusy && !bgScan.CancellationPending) bgScan.CancelAsync();
			  }
			  catch(Exception ex)
			  { ShowException(ex);
			  }
			  finally
			  { UpdateButtons();
			  }
		}
		/// <summary>
		/// Drops are refused while a scan runs, because the drop would start bgScan again.
		/// </summary>
		private bool  CanDragDrop(IDataObject dataObject)
		{ return !bgScan.IsBusy && dataObject.GetDataPresent(DataFormats.FileDrop, true);
		}
		/// <summary>
		/// Dropped folders are expanded by GetFiles through Collect. Unlike Get Files, the existing
		/// rows stay and the new ones are appended.
		/// </summary>
		private void  LogSegmentsBox_DragDrop(object sender, DragEventArgs e)
		{ try
			  { if(!CanDragDrop(e.Data)) return;
			    var files = e.Data.GetData(DataFormats.FileDrop, true) as string[];
			    if(files == null || files.Length == 0) return;
			    SegScanParams.ScanFirstEntry = btnScanFirstEntry.Checked;
			    SegScanParams.Targets        = new List<string>(files);
			    bgScan.RunWorkerAsync(SegScanParams);
			  }
			  catch(Exception ex)
			  { ShowException(ex);
			  }
			  finally
			  { UpdateButtons();
			  }
		}
		private void  LogSegmentsBox_DragEnter(object sender, DragEventArgs e)
		{ if(CanDragDrop(e.Data)) e.Effect = DragDropEffects.Copy;
			else e.Effect = DragDropEffects.None;
		}
		/// <summary>
		/// The sorting itself happens in _viewComparer, and this handler only routes the click.
		/// </summary>
		private void  gridView_ColumnClick(object sender, ColumnClickEventArgs e)
		{ try
			  { _viewComparer.Click(gridView, e.Column);
			  }
			  catch(Exception ex)
			  { ShowException(ex);
			  }
			  finally
			  { UpdateButtons();
			  }
		}
		private void  edFind_TextChanged(object sender, EventArgs e)
		{ UpdateButtons();
		}
		#region Search
		/// <summary>
		/// e.Result is set before Init, so the completion handler gets the params and their
		/// StartTime even when the search returns early.
		/// </summary>
		private void  bgSearch_DoWork(object sender, DoWorkEventArgs e)
		{ e.Result = e.Argument;
		  if(!_searchProgress.Init(e.Result as SegmentSearchParams)) return;
		  Search(_searchProgress.Params);
		}
		/// <summary>
		/// SearchProgress(null) clears the recorded file, and this refresh runs before the final
		/// status text is set.
		/// </summary>
		private void  bgSearch_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{ SearchProgress(null);
		  statusLabel.Text = "Search completed";
		  var par = e.Result as SegmentSearchParams;
		  if(par != null) statusLabel.Text += ", total time: " + (DateTime.UtcNow - par.StartTime).ToString();
			statusLabel.Image  = Resources.info;
			statusLabel.BarColor = e.Cancelled ? Color.LightPink : SystemColors.Control;
		  UpdateButtons();
		}
		#endregion
		/// <summary>
		/// Around is 0 when lookaround is off, which disables context in SegmentSearchBag. An
		/// invalid regex pattern throws in the Regex constructor, the error is shown and no search
		/// starts.
		/// </summary>
		private void  btnFind_Click(object sender, EventArgs e)
		{ try
			  { if(bgScan.IsBusy || bgSearch.IsBusy || string.IsNullOrEmpty(edFind.Text)) return;
			    var par = new SegmentSearchParams
			              { Text           = edFind.Text,
			                Around         = chkAround.Checked ? (int) numAround.Value : 0,
			                Sense          = chkSense.Checked,
			                PreScan        = chkPreScan.Checked,
			                Regex          = !chkRegex.Checked ? null : new Regex(edFind.Text, RegexOptions.Compiled | RegexOptions.Multiline | (chkSense.Checked ? RegexOptions.None : RegexOptions.IgnoreCase))
			              };
			    try
			    { Win32.BeginUpdate(gridView);
			      // Resets only rows coloured by a previous search, together with their Fetched
			      // column and Found count.
			      foreach(ListViewItem item in gridView.Items)
			        if(item.BackColor != gridView.BackColor)
			        { item.BackColor         = gridView.BackColor;
			          var seg = item.Tag as LogSegment;
			          if(seg != null && seg.Found != 0)
			          { item.SubItems[4].Text  = string.Empty;
			            seg.Found              = 0;
			          }
			        }
			    }
			    catch
			    { }
			    finally
			    { Win32.EndUpdate(gridView);
			      gridView.Update();
			    }
			    // The rows are copied into a list, so the pool threads walk this snapshot instead
			    // of the ListView collections.
			    if(chkOnlySelected.Checked)
			    { var li = new List<ListViewItem>(gridView.SelectedItems.OfType<ListViewItem>());
			      par.Items = li;
			    }
			    else
			    { var li = new List<ListViewItem>(gridView.Items.OfType<ListViewItem>());
			      par.Items = li;
			    }
			    if(par.Items.Count == 0) { MainForm.ShowBalloonTip("No more segments to search in."); return; }
			    // The main view can be cleared and its temporary filters are removed before the
			    // search, and SetSearch passes the same text and flags to the main window.
			    if(btnAutoClearMain.Checked) MainForm.Instance.Clear(EClear.Full);
			    MainForm.Instance.SetTempFilters(null);
			    MainForm.Instance.SetSearch(par.Text, chkSense.Checked, chkRegex.Checked);
			    bgSearch.RunWorkerAsync(par);
			  }
			  catch(Exception ex)
			  { ShowException(ex);
			  }
			  finally
			  { UpdateButtons();
			  }
		}
		/// <summary>
		/// Panel2 holds the find controls, and collapsing it leaves only the grid.
		/// </summary>
		private void  btnSearchPanel_CheckStateChanged(object sender, EventArgs e)
		{ try
			  { splitSearch.Panel2Collapsed = !btnSearchPanel.Checked;
			  }
			  catch(Exception ex)
			  { ShowException(ex);
			  }
			  finally
			  { UpdateButtons();
			  }
		}
		/// <summary>
		/// Pool threads see the cancel through CanContinuteSearch(bgSearch), within a file only at
		/// every 1000th entry.
		/// </summary>
		private void  btnStopFind_Click(object sender, EventArgs e)
		{ try
			  { if(bgSearch.IsBusy && !bgSearch.CancellationPending) bgSearch.CancelAsync();
			  }
			  catch(Exception ex)
			  { ShowException(ex);
			  }
			  finally
			  { UpdateButtons();
			  }
		}
		/// <summary>
		/// Shared by the search checkboxes, so toggling lookaround enables or disables numAround.
		/// </summary>
		private void  UpdateButtonsHandler(object sender, EventArgs e)
		{ UpdateButtons();
		}
		private void btnAddFolders_Click(object sender, EventArgs e)
		{ try
			  { if(bgScan.IsBusy || bgSearch.IsBusy) return;
			    using(var dlg = new FolderBrowserDialog())
			    { dlg.Description = "Choose folder to add logs from";
			      dlg.SelectedPath  = RecentDirectory;
			      if(dlg.ShowDialog(this) != DialogResult.OK) return;
			      RecentDirectory = dlg.SelectedPath;
			      // A separate params object, so the shared SegScanParams and its Targets stay
			      // untouched.
			      var sp = new LogSegmentScanParams();
			      sp.ScanFirstEntry = btnScanFirstEntry.Checked;
			      sp.Targets        = new List<string> { RecentDirectory };
			      bgScan.RunWorkerAsync(sp);
			    }
			  }
			  catch(Exception ex)
			  { ShowException(ex);
			  }
			  finally
			  { UpdateButtons();
			  }
		}
		/// <summary>
		/// Every selected file name becomes a target, and Collect then drops any that are not .log
		/// or .zip.
		/// </summary>
		private void btnAddFiles_Click(object sender, EventArgs e)
		{ try
			  { if(bgScan.IsBusy || bgSearch.IsBusy) return;
			    using(var dlg = new OpenFileDialog())
			    { dlg.InitialDirectory   = RecentDirectory;
			      dlg.Multiselect        = true;
			      if(dlg.ShowDialog(this) != DialogResult.OK) return;
			      RecentDirectory = dlg.InitialDirectory;
			      var sp = new LogSegmentScanParams
			               { ScanFirstEntry = btnScanFirstEntry.Checked,
			                 Targets        = new List<string>(dlg.FileNames.Length + 1) };
			      sp.Targets.AddRange(dlg.FileNames);
			      bgScan.RunWorkerAsync(sp);
			    }
			  }
			  catch(Exception ex)
			  { ShowException(ex);
			  }
			  finally
			  { UpdateButtons();
			  }
		}
		#region Designer
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ToolStrip toolBar;
    private Brareza.LogViewer.Constructs.UnleakedStatusStrip statusBar;
    private System.Windows.Forms.ToolStripButton btnGetFiles;
    private System.Windows.Forms.ToolStripButton btnSetFiles;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripButton btnClear;
    /// <summary>
    /// Column order must match the cell array built in Add and the SubItems[4] index used for
    /// Fetched.
    /// </summary>
    private Brareza.LogViewer.UI.Controls.DataListView gridView;
    private System.Windows.Forms.ColumnHeader colFirstTime;
    private System.Windows.Forms.ColumnHeader colName;
    private System.Windows.Forms.ColumnHeader colFolder;
    /// <summary>
    /// Reports progress and supports cancellation. Batches reach the grid through SyncReport.
    /// </summary>
    private System.ComponentModel.BackgroundWorker bgScan;
    private Brareza.LogViewer.UI.Controls.ToolStripStatusLabelWithBar statusLabel;
    private System.Windows.Forms.ToolStripButton btnScanFirstEntry;
    private System.Windows.Forms.ToolStripButton btnStop;
    private System.Windows.Forms.ToolStripStatusLabel panelCount;
    private System.Windows.Forms.ColumnHeader colLastTime;
    private System.Windows.Forms.ColumnHeader colSize;
    private System.Windows.Forms.ToolStripButton btnAutoClearMain;
    private System.Windows.Forms.TableLayoutPanel layFind;
    private System.Windows.Forms.TextBox edFind;
    private System.Windows.Forms.Button btnFind;
    private System.Windows.Forms.Label findLabel;
    private System.Windows.Forms.Button btnStopFind;
    /// <summary>
    /// Supports cancellation only. Search progress comes from WaitSearchCompletion polling instead
    /// of ReportProgress.
    /// </summary>
    private System.ComponentModel.BackgroundWorker bgSearch;
    private System.Windows.Forms.SplitContainer splitSearch;
    private System.Windows.Forms.Panel panelSearchOps;
    private System.Windows.Forms.Label label1;
    /// <summary>
    /// Limited to 0 to 256 entries, and LoadSettings clamps stored values to the minimum.
    /// </summary>
    private System.Windows.Forms.NumericUpDown numAround;
    private System.Windows.Forms.CheckBox chkAround;
    private System.Windows.Forms.CheckBox chkSense;
    private System.Windows.Forms.CheckBox chkRegex;
    private System.Windows.Forms.ToolStripButton btnSearchPanel;
    private System.Windows.Forms.CheckBox chkOnlySelected;
    private System.Windows.Forms.ColumnHeader colFetched;
    private System.Windows.Forms.ToolStripButton btnAddFolders;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    private System.Windows.Forms.ToolStripButton btnAddFiles;
    private System.Windows.Forms.CheckBox chkPreScan;

    /// <summary>
    /// Disposes the designer components before the base form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the toolbar, status strip, grid and the find panel inside splitSearch, and wires the
    /// handlers used above.
    /// </summary>
    private void InitializeComponent()
    {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogSegmentsBox));
			this.toolBar = new System.Windows.Forms.ToolStrip();
			this.btnGetFiles = new System.Windows.Forms.ToolStripButton();
			this.btnStop = new System.Windows.Forms.ToolStripButton();
			this.btnSetFiles = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.btnAddFolders = new System.Windows.Forms.ToolStripButton();
			this.btnAddFiles = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.btnClear = new System.Windows.Forms.ToolStripButton();
			this.btnSearchPanel = new System.Windows.Forms.ToolStripButton();
			this.btnAutoClearMain = new System.Windows.Forms.ToolStripButton();
			this.btnScanFirstEntry = new System.Windows.Forms.ToolStripButton();
			this.statusBar = new Brareza.LogViewer.Constructs.UnleakedStatusStrip();
			this.statusLabel = new Brareza.LogViewer.UI.Controls.ToolStripStatusLabelWithBar();
			this.panelCount = new System.Windows.Forms.ToolStripStatusLabel();
			this.gridView = new Brareza.LogViewer.UI.Controls.DataListView();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colFirstTime = new System.Windows.Forms.ColumnHeader();
			this.colLastTime = new System.Windows.Forms.ColumnHeader();
			this.colSize = new System.Windows.Forms.ColumnHeader();
			this.colFetched = new System.Windows.Forms.ColumnHeader();
			this.colFolder = new System.Windows.Forms.ColumnHeader();
			this.bgScan = new System.ComponentModel.BackgroundWorker();
			this.layFind = new System.Windows.Forms.TableLayoutPanel();
			this.edFind = new System.Windows.Forms.TextBox();
			this.findLabel = new System.Windows.Forms.Label();
			this.btnFind = new System.Windows.Forms.Button();
			this.btnStopFind = new System.Windows.Forms.Button();
			this.panelSearchOps = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.numAround = new System.Windows.Forms.NumericUpDown();
			this.chkAround = new System.Windows.Forms.CheckBox();
			this.chkRegex = new System.Windows.Forms.CheckBox();
			this.chkOnlySelected = new System.Windows.Forms.CheckBox();
			this.chkSense = new System.Windows.Forms.CheckBox();
			this.bgSearch = new System.ComponentModel.BackgroundWorker();
			this.splitSearch = new System.Windows.Forms.SplitContainer();
			this.chkPreScan = new System.Windows.Forms.CheckBox();
			this.toolBar.SuspendLayout();
			this.statusBar.SuspendLayout();
			this.layFind.SuspendLayout();
			this.panelSearchOps.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numAround)).BeginInit();
			this.splitSearch.Panel1.SuspendLayout();
			this.splitSearch.Panel2.SuspendLayout();
			this.splitSearch.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolBar
			// 
			this.toolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnGetFiles,
            this.btnStop,
            this.btnSetFiles,
            this.toolStripSeparator1,
            this.btnAddFolders,
            this.btnAddFiles,
            this.toolStripSeparator2,
            this.btnClear,
            this.btnSearchPanel,
            this.btnAutoClearMain,
            this.btnScanFirstEntry});
			this.toolBar.Location = new System.Drawing.Point(0, 0);
			this.toolBar.Name = "toolBar";
			this.toolBar.Size = new System.Drawing.Size(784, 25);
			this.toolBar.TabIndex = 0;
			this.toolBar.Text = "toolStrip1";
			// 
			// btnGetFiles
			// 
			this.btnGetFiles.Image = global::Brareza.LogViewer.Properties.Resources.import;
			this.btnGetFiles.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnGetFiles.Name = "btnGetFiles";
			this.btnGetFiles.Size = new System.Drawing.Size(71, 22);
			this.btnGetFiles.Text = "Get Files";
			this.btnGetFiles.ToolTipText = "Get file list from Log Monitor";
			this.btnGetFiles.Click += new System.EventHandler(this.btnGetFiles_Click);
			// 
			// btnStop
			// 
			this.btnStop.Image = global::Brareza.LogViewer.Properties.Resources.stop;
			this.btnStop.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(51, 22);
			this.btnStop.Text = "Stop";
			this.btnStop.ToolTipText = "Stop scan";
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			// 
			// btnSetFiles
			// 
			this.btnSetFiles.Image = global::Brareza.LogViewer.Properties.Resources.export;
			this.btnSetFiles.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnSetFiles.Name = "btnSetFiles";
			this.btnSetFiles.Size = new System.Drawing.Size(69, 22);
			this.btnSetFiles.Text = "Set Files";
			this.btnSetFiles.ToolTipText = "Set selected files to main window";
			this.btnSetFiles.Click += new System.EventHandler(this.btnSetFiles_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// btnAddFolders
			// 
			this.btnAddFolders.Image = global::Brareza.LogViewer.Properties.Resources.open;
			this.btnAddFolders.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnAddFolders.Name = "btnAddFolders";
			this.btnAddFolders.Size = new System.Drawing.Size(73, 22);
			this.btnAddFolders.Text = "+Folders";
			this.btnAddFolders.ToolTipText = "Add folders to the list";
			this.btnAddFolders.Click += new System.EventHandler(this.btnAddFolders_Click);
			// 
			// btnAddFiles
			// 
			this.btnAddFiles.Image = global::Brareza.LogViewer.Properties.Resources.open;
			this.btnAddFiles.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnAddFiles.Name = "btnAddFiles";
			this.btnAddFiles.Size = new System.Drawing.Size(58, 22);
			this.btnAddFiles.Text = "+Files";
			this.btnAddFiles.ToolTipText = "Add files to the list";
			this.btnAddFiles.Click += new System.EventHandler(this.btnAddFiles_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			// 
			// btnClear
			// 
			this.btnClear.Image = global::Brareza.LogViewer.Properties.Resources.clear;
			this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnClear.Name = "btnClear";
			this.btnClear.Size = new System.Drawing.Size(54, 22);
			this.btnClear.Text = "Clear";
			this.btnClear.ToolTipText = "Clear files (hold CTRL to clear main log view)";
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			// 
			// btnSearchPanel
			// 
			this.btnSearchPanel.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.btnSearchPanel.Checked = true;
			this.btnSearchPanel.CheckOnClick = true;
			this.btnSearchPanel.CheckState = System.Windows.Forms.CheckState.Checked;
			this.btnSearchPanel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnSearchPanel.Image = global::Brareza.LogViewer.Properties.Resources.search_member;
			this.btnSearchPanel.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnSearchPanel.Name = "btnSearchPanel";
			this.btnSearchPanel.Size = new System.Drawing.Size(23, 22);
			this.btnSearchPanel.Text = "Search Panel";
			this.btnSearchPanel.ToolTipText = "Toggle search panel";
			this.btnSearchPanel.CheckStateChanged += new System.EventHandler(this.btnSearchPanel_CheckStateChanged);
			// 
			// btnAutoClearMain
			// 
			this.btnAutoClearMain.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.btnAutoClearMain.Checked = true;
			this.btnAutoClearMain.CheckOnClick = true;
			this.btnAutoClearMain.CheckState = System.Windows.Forms.CheckState.Checked;
			this.btnAutoClearMain.Image = global::Brareza.LogViewer.Properties.Resources.clear;
			this.btnAutoClearMain.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnAutoClearMain.Name = "btnAutoClearMain";
			this.btnAutoClearMain.Size = new System.Drawing.Size(53, 22);
			this.btnAutoClearMain.Text = "Auto";
			this.btnAutoClearMain.ToolTipText = "Clear main view before set selected files (hold CTRL to not)";
			this.btnAutoClearMain.CheckStateChanged += new System.EventHandler(this.btnScanFirstEntry_CheckStateChanged);
			// 
			// btnScanFirstEntry
			// 
			this.btnScanFirstEntry.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.btnScanFirstEntry.Checked = true;
			this.btnScanFirstEntry.CheckOnClick = true;
			this.btnScanFirstEntry.CheckState = System.Windows.Forms.CheckState.Checked;
			this.btnScanFirstEntry.Image = global::Brareza.LogViewer.Properties.Resources.zoom;
			this.btnScanFirstEntry.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnScanFirstEntry.Name = "btnScanFirstEntry";
			this.btnScanFirstEntry.Size = new System.Drawing.Size(58, 22);
			this.btnScanFirstEntry.Text = "Smart";
			this.btnScanFirstEntry.ToolTipText = "Try to find out first and last event in log file for datetimes";
			this.btnScanFirstEntry.CheckStateChanged += new System.EventHandler(this.btnScanFirstEntry_CheckStateChanged);
			// 
			// statusBar
			// 
			this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel,
            this.panelCount});
			this.statusBar.Location = new System.Drawing.Point(0, 338);
			this.statusBar.Name = "statusBar";
			this.statusBar.ShowItemToolTips = true;
			this.statusBar.Size = new System.Drawing.Size(784, 24);
			this.statusBar.TabIndex = 1;
			this.statusBar.Text = "statusStrip1";
			// 
			// statusLabel
			// 
			this.statusLabel.BackColor = System.Drawing.Color.Transparent;
			this.statusLabel.BarColor = System.Drawing.Color.MediumSeaGreen;
			this.statusLabel.Image = global::Brareza.LogViewer.Properties.Resources.info;
			this.statusLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(749, 19);
			this.statusLabel.Spring = true;
			this.statusLabel.Text = "Ready";
			this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.statusLabel.Value = 0;
			// 
			// panelCount
			// 
			this.panelCount.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.All | System.Windows.Forms.ToolStripStatusLabelBorderSides.None)));
			this.panelCount.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
			this.panelCount.Name = "panelCount";
			this.panelCount.Size = new System.Drawing.Size(20, 19);
			this.panelCount.Text = "...";
			this.panelCount.ToolTipText = "Total number of found files";
			// 
			// gridView
			// 
			this.gridView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colFirstTime,
            this.colLastTime,
            this.colSize,
            this.colFetched,
            this.colFolder});
			this.gridView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridView.FullRowSelect = true;
			this.gridView.GridLines = true;
			this.gridView.HideSelection = false;
			this.gridView.Location = new System.Drawing.Point(0, 0);
			this.gridView.Name = "gridView";
			this.gridView.ShowGroups = false;
			this.gridView.ShowItemToolTips = true;
			this.gridView.Size = new System.Drawing.Size(784, 219);
			this.gridView.TabIndex = 2;
			this.gridView.UseCompatibleStateImageBehavior = false;
			this.gridView.View = System.Windows.Forms.View.Details;
			this.gridView.DoubleClick += new System.EventHandler(this.btnSetFiles_Click);
			this.gridView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.gridView_ColumnClick);
			// 
			// colName
			// 
			this.colName.Text = "Name";
			this.colName.Width = 88;
			// 
			// colFirstTime
			// 
			this.colFirstTime.Text = "First Write";
			this.colFirstTime.Width = 133;
			// 
			// colLastTime
			// 
			this.colLastTime.Text = "Last Write";
			this.colLastTime.Width = 121;
			// 
			// colSize
			// 
			this.colSize.Text = "Size";
			this.colSize.Width = 79;
			// 
			// colFetched
			// 
			this.colFetched.Text = "Fetched";
			this.colFetched.Width = 64;
			// 
			// colFolder
			// 
			this.colFolder.Text = "Folder";
			this.colFolder.Width = 274;
			// 
			// bgScan
			// 
			this.bgScan.WorkerReportsProgress = true;
			this.bgScan.WorkerSupportsCancellation = true;
			this.bgScan.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgScan_DoWork);
			this.bgScan.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgScan_RunWorkerCompleted);
			this.bgScan.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgScan_ProgressChanged);
			// 
			// layFind
			// 
			this.layFind.ColumnCount = 4;
			this.layFind.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layFind.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layFind.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layFind.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layFind.Controls.Add(this.edFind, 1, 0);
			this.layFind.Controls.Add(this.findLabel, 0, 0);
			this.layFind.Controls.Add(this.btnFind, 2, 0);
			this.layFind.Controls.Add(this.btnStopFind, 3, 0);
			this.layFind.Controls.Add(this.panelSearchOps, 1, 1);
			this.layFind.Dock = System.Windows.Forms.DockStyle.Top;
			this.layFind.Location = new System.Drawing.Point(0, 0);
			this.layFind.Margin = new System.Windows.Forms.Padding(0);
			this.layFind.Name = "layFind";
			this.layFind.RowCount = 2;
			this.layFind.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layFind.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layFind.Size = new System.Drawing.Size(784, 90);
			this.layFind.TabIndex = 3;
			// 
			// edFind
			// 
			this.edFind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.edFind.Location = new System.Drawing.Point(36, 4);
			this.edFind.Margin = new System.Windows.Forms.Padding(2);
			this.edFind.Name = "edFind";
			this.edFind.Size = new System.Drawing.Size(690, 20);
			this.edFind.TabIndex = 1;
			this.edFind.TextChanged += new System.EventHandler(this.edFind_TextChanged);
			// 
			// findLabel
			// 
			this.findLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.findLabel.AutoSize = true;
			this.findLabel.Location = new System.Drawing.Point(2, 7);
			this.findLabel.Margin = new System.Windows.Forms.Padding(2);
			this.findLabel.Name = "findLabel";
			this.findLabel.Size = new System.Drawing.Size(30, 13);
			this.findLabel.TabIndex = 0;
			this.findLabel.Text = "Find:";
			this.findLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnFind
			// 
			this.btnFind.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.btnFind.Font = new System.Drawing.Font("Wingdings", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
			this.btnFind.Image = global::Brareza.LogViewer.Properties.Resources.find_next;
			this.btnFind.Location = new System.Drawing.Point(730, 2);
			this.btnFind.Margin = new System.Windows.Forms.Padding(2);
			this.btnFind.Name = "btnFind";
			this.btnFind.Size = new System.Drawing.Size(24, 24);
			this.btnFind.TabIndex = 3;
			this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
			// 
			// btnStopFind
			// 
			this.btnStopFind.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.btnStopFind.Font = new System.Drawing.Font("Wingdings", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
			this.btnStopFind.Image = global::Brareza.LogViewer.Properties.Resources.stop;
			this.btnStopFind.Location = new System.Drawing.Point(758, 2);
			this.btnStopFind.Margin = new System.Windows.Forms.Padding(2);
			this.btnStopFind.Name = "btnStopFind";
			this.btnStopFind.Size = new System.Drawing.Size(24, 24);
			this.btnStopFind.TabIndex = 3;
			this.btnStopFind.Click += new System.EventHandler(this.btnStopFind_Click);
			// 
			// panelSearchOps
			// 
			this.panelSearchOps.AutoSize = true;
			this.panelSearchOps.Controls.Add(this.label1);
			this.panelSearchOps.Controls.Add(this.numAround);
			this.panelSearchOps.Controls.Add(this.chkAround);
			this.panelSearchOps.Controls.Add(this.chkPreScan);
			this.panelSearchOps.Controls.Add(this.chkRegex);
			this.panelSearchOps.Controls.Add(this.chkOnlySelected);
			this.panelSearchOps.Controls.Add(this.chkSense);
			this.panelSearchOps.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelSearchOps.Location = new System.Drawing.Point(37, 31);
			this.panelSearchOps.Name = "panelSearchOps";
			this.panelSearchOps.Size = new System.Drawing.Size(688, 48);
			this.panelSearchOps.TabIndex = 4;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(164, 27);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(94, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "+/- entries to fetch";
			// 
			// numAround
			// 
			this.numAround.Location = new System.Drawing.Point(95, 25);
			this.numAround.Maximum = new decimal(new int[] {
            256,
            0,
            0,
            0});
			this.numAround.Name = "numAround";
			this.numAround.Size = new System.Drawing.Size(63, 20);
			this.numAround.TabIndex = 2;
			this.numAround.Value = new decimal(new int[] {
            16,
            0,
            0,
            0});
			// 
			// chkAround
			// 
			this.chkAround.AutoSize = true;
			this.chkAround.Location = new System.Drawing.Point(3, 26);
			this.chkAround.Name = "chkAround";
			this.chkAround.Size = new System.Drawing.Size(86, 17);
			this.chkAround.TabIndex = 1;
			this.chkAround.Text = "Lookaround:";
			this.chkAround.UseVisualStyleBackColor = true;
			this.chkAround.CheckStateChanged += new System.EventHandler(this.UpdateButtonsHandler);
			// 
			// chkRegex
			// 
			this.chkRegex.AutoSize = true;
			this.chkRegex.Location = new System.Drawing.Point(208, 3);
			this.chkRegex.Name = "chkRegex";
			this.chkRegex.Size = new System.Drawing.Size(57, 17);
			this.chkRegex.TabIndex = 0;
			this.chkRegex.Text = "Regex";
			this.chkRegex.UseVisualStyleBackColor = true;
			this.chkRegex.CheckStateChanged += new System.EventHandler(this.UpdateButtonsHandler);
			// 
			// chkOnlySelected
			// 
			this.chkOnlySelected.AutoSize = true;
			this.chkOnlySelected.Location = new System.Drawing.Point(3, 3);
			this.chkOnlySelected.Name = "chkOnlySelected";
			this.chkOnlySelected.Size = new System.Drawing.Size(111, 17);
			this.chkOnlySelected.TabIndex = 0;
			this.chkOnlySelected.Text = "Only selected files";
			this.chkOnlySelected.UseVisualStyleBackColor = true;
			this.chkOnlySelected.CheckStateChanged += new System.EventHandler(this.UpdateButtonsHandler);
			// 
			// chkSense
			// 
			this.chkSense.AutoSize = true;
			this.chkSense.Location = new System.Drawing.Point(120, 3);
			this.chkSense.Name = "chkSense";
			this.chkSense.Size = new System.Drawing.Size(82, 17);
			this.chkSense.TabIndex = 0;
			this.chkSense.Text = "Match case";
			this.chkSense.UseVisualStyleBackColor = true;
			this.chkSense.CheckStateChanged += new System.EventHandler(this.UpdateButtonsHandler);
			// 
			// bgSearch
			// 
			this.bgSearch.WorkerSupportsCancellation = true;
			this.bgSearch.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgSearch_DoWork);
			this.bgSearch.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgSearch_RunWorkerCompleted);
			// 
			// splitSearch
			// 
			this.splitSearch.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitSearch.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.splitSearch.Location = new System.Drawing.Point(0, 25);
			this.splitSearch.Name = "splitSearch";
			this.splitSearch.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitSearch.Panel1
			// 
			this.splitSearch.Panel1.Controls.Add(this.gridView);
			this.splitSearch.Panel1MinSize = 0;
			// 
			// splitSearch.Panel2
			// 
			this.splitSearch.Panel2.Controls.Add(this.layFind);
			this.splitSearch.Panel2MinSize = 90;
			this.splitSearch.Size = new System.Drawing.Size(784, 313);
			this.splitSearch.SplitterDistance = 219;
			this.splitSearch.TabIndex = 4;
			// 
			// chkPreScan
			// 
			this.chkPreScan.AutoSize = true;
			this.chkPreScan.Location = new System.Drawing.Point(271, 3);
			this.chkPreScan.Name = "chkPreScan";
			this.chkPreScan.Size = new System.Drawing.Size(65, 17);
			this.chkPreScan.TabIndex = 0;
			this.chkPreScan.Text = "Prescan";
			this.chkPreScan.UseVisualStyleBackColor = true;
			this.chkPreScan.CheckStateChanged += new System.EventHandler(this.UpdateButtonsHandler);
			// 
			// LogSegmentsBox
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(784, 362);
			this.Controls.Add(this.splitSearch);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.toolBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.LastNormalPosition = new System.Drawing.Rectangle(15, 15, 800, 400);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "LogSegmentsBox";
			this.Text = "Walk Log Files";
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.LogSegmentsBox_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.LogSegmentsBox_DragEnter);
			this.toolBar.ResumeLayout(false);
			this.toolBar.PerformLayout();
			this.statusBar.ResumeLayout(false);
			this.statusBar.PerformLayout();
			this.layFind.ResumeLayout(false);
			this.layFind.PerformLayout();
			this.panelSearchOps.ResumeLayout(false);
			this.panelSearchOps.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numAround)).EndInit();
			this.splitSearch.Panel1.ResumeLayout(false);
			this.splitSearch.Panel2.ResumeLayout(false);
			this.splitSearch.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

    }
    #endregion
	}
}
