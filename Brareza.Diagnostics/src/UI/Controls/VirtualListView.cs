/*
 * A ListView that runs the native control in owner-data mode and fetches rows on demand. Its item
 * collection is replaced by reflection with a caching collection that keeps a bounded,
 * first-in-first-out map of index to item. The native control asks for text, image and state
 * through WM_NOTIFY display-info notifications, which read that cache. A miss returns a blank
 * placeholder and schedules a refill, which a background thread performs by raising
 * GetListViewItemRange for uncached blocks around the visible rows and invalidating the refreshed
 * area. Painting is double-buffered through a bitmap that mirrors what the control last drew.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Brareza.Diagnostics.UI.Controls
{
	public class VirtualListView : ListView
	{
		#region Imports

		[DllImport( "Gdi32.dll", CharSet=CharSet.Auto )]
		extern static bool BitBlt(IntPtr hdcDest,int nXDest,int nYDest,int nWidth,int nHeight,IntPtr hdcSrc,int nXSrc,int nYSrc,uint dwRop);

		[DllImport( "Gdi32.dll", CharSet=CharSet.Auto )]
		extern static IntPtr CreateCompatibleBitmap(IntPtr hDC,int nWidth,int nHeight);

		[DllImport( "Gdi32.dll", CharSet=CharSet.Auto )]
		extern static IntPtr CreateCompatibleDC(IntPtr hDC);

		[DllImport( "Gdi32.dll", CharSet=CharSet.Auto )]
		extern static bool DeleteDC(IntPtr hDC);

		[DllImport( "Gdi32.dll", CharSet=CharSet.Auto )]
		extern static bool DeleteObject(IntPtr hObject);

		[DllImport( "Gdi32.dll", CharSet=CharSet.Auto )]
		extern static IntPtr SelectObject(IntPtr hDC,IntPtr hObject);

		[DllImport( "Gdi32.dll", CharSet=CharSet.Auto )]
		extern static IntPtr CreateSolidBrush(uint crColor);

		[DllImport("Gdi32.dll", CharSet=CharSet.Auto)]
		extern static int SelectClipRgn(IntPtr hdc,IntPtr hrgn);

		[DllImport( "User32.dll", CharSet=CharSet.Auto )]
		extern static bool GetUpdateRect(IntPtr hWnd,out Rect lpRect,bool bErase);

		[DllImport( "User32.dll", CharSet=CharSet.Auto )]
		extern static IntPtr GetDC(IntPtr hWnd);

		[DllImport( "User32.dll", CharSet=CharSet.Auto )]
		extern static IntPtr ReleaseDC(IntPtr hWnd,IntPtr hDC);

		[DllImport( "User32.dll", CharSet=CharSet.Auto )]
		extern static int FillRect(IntPtr hDC,[System.Runtime.InteropServices.In] ref Rect lprc,IntPtr hbr);

		[DllImport( "User32.dll", CharSet=CharSet.Auto )]
		extern static IntPtr SendMessage(HandleRef windowHandle,int message,int wParam,int lParam);

		[DllImport( "User32.dll", CharSet=CharSet.Auto )]
		extern static IntPtr SendMessage(HandleRef windowHandle,int message,int wParam,IntPtr lParam);

		#endregion

		#region Constants

		// Blit flags
		private const int	SrcCopy = 0x00CC0020; /* dest = source                   */

		// ListView styles
		private const int	LvsOwnerData = 0x1000;

		// ListView messages
		private const int	LvmFirst = 0x1000;
		/// <summary>
		/// Message ids are offsets from 0x1000; LvmSetItemCount, for example, is 0x1000 + 47 =
		/// 0x102F.
		/// </summary>
		private const int	LvmSetExtendedListViewStyle = LvmFirst + 54;
		private const int	LvmSetItem = (LvmFirst + 6);
		private const int	LvmSetItemCount = LvmFirst + 47;
		private const int	LvmSetItemState = (LvmFirst + 43);
		private const int LvmGetTopIndex = LvmFirst + 39;
		private const int LvmGetCountPerPage = LvmFirst + 40;

		// Custom messages
		private const int	WmUser = 0x0400;

		// Windows messages
		private const int	WmReflect = 0x2000;
		private const int	WmNotify = 0x004E;

		// ListView notifications
		private const uint	LvnFirst = unchecked((uint)-100);
		private const uint	LvnLast = unchecked((uint)-199);
		/// <summary>
		/// Notification codes are negative ints; the unchecked casts give the same bit patterns as
		/// the uint NMHdr.Code that HandleWmNotify switches on, so -177 becomes 0xFFFFFF4F.
		/// </summary>
		private const uint	LvnGetDispInfoW = unchecked((uint)-177);
		private const uint	LvnGetDispInfoA = unchecked((uint)-150);
		private const uint	LvnSetDispInfoW = unchecked((uint)-178);
		private const uint	LvnSetDispInfoA = unchecked((uint)-151);
		private const uint	LvnODCacheHint = unchecked((uint)-113);
		private const uint	LvnODFindItemW = unchecked((uint)-179);
		private const uint	LvnODFindItemA = unchecked((uint)-152);

		// LV_ITEM mask flags
		private const short LvifText = 0x00000001;
		/// <summary>
		/// These mask bits are tested in GetDispInfo to learn which LVITEM fields the control wants
		/// filled; only text, image and state are answered.
		/// </summary>
		private const short LvifImage = 0x00000002;
		private const short LvifParam = 0x00000004;
		private const short LvifState = 0x00000008;
		private const short LvifIndent = 0x00000010;
		private const short LvifNoRecompute = unchecked((short)0x00000800);
		private const short LvifGroupID = 0x00000100;
		private const short LvifColumns = 0x00000200;

		#endregion

		#region Fields

		/// <summary>
		/// Device context taken from _backgroundGraphics.GetHdc and held while the buffer exists;
		/// PaintForeground copies fresh screen pixels into it with BitBlt, and it is released
		/// before that Graphics is disposed.
		/// </summary>
		private IntPtr _backgroundHdc;
		/// <summary>
		/// Back buffer the size of the control, holding the last painted pixels; _backgroundWidth
		/// and _backgroundHeight record the size it was built for, so a resize triggers a rebuild.
		/// </summary>
		private Bitmap _backgroundImage;
		private Graphics _backgroundGraphics;
		private int _backgroundWidth;
		private int _backgroundHeight;
		private IntPtr _backBrush = IntPtr.Zero;
		/// <summary>
		/// Milliseconds between a cache miss and the refill: negative refills synchronously on the
		/// calling thread, zero wakes the cache thread at once, positive waits this long after the
		/// last miss.
		/// </summary>
		private int _recacheDelay = 100;

		private GetListViewItemRangeEventHandler _getListViewItemRange;
		/// <summary>
		/// Row count given to the native control; CacheAsync also uses it to clamp the overscan
		/// range at the last row.
		/// </summary>
		private int _virtualItemCount;

		static private Type listViewType = typeof(ListView);
		/// <summary>
		/// Private ListView field found by reflection in the static constructor; when it is null,
		/// every constructor call throws.
		/// </summary>
		static private FieldInfo listViewItemsField;
		
		#endregion

		#region Public Class: CachingListViewItemCollection

		/// <summary>
		/// Replacement for ListView's item collection that serves rows by index from a cache filled
		/// through the owner's GetListViewItemRange event; the collection API cannot add or remove
		/// rows, and a miss returns EmptyItem while a refill is scheduled.
		/// </summary>
		protected class CachingListViewItemCollection : ListView.ListViewItemCollection
		{
			#region Fields
	
			/// <summary>
			/// Shared blank row returned for every cache miss and for indexes no handler supplied.
			/// </summary>
			internal static readonly ListViewItem EmptyItem = new ListViewItem(string.Empty);

			/// <summary>
			/// Maximum number of cached rows; volatile because CacheAsync may enlarge it on the
			/// cache thread while other threads read it.
			/// </summary>
			private volatile int _cacheSize;

			private VirtualListView _owner;
			/// <summary>
			/// Map of row index to item; _indexQueue holds the indexes in first-insertion order for
			/// eviction, and both, with _invalidateData, are touched only under _syncRoot.
			/// </summary>
			private Hashtable _cachedItems = new Hashtable();
			private object _syncRoot = new object();
			private bool _invalidateData;
			private Queue _indexQueue = new Queue();

			/// <summary>
			/// Last visible row range, -1 until a range has been read on the handle's thread; the
			/// cache thread reuses these captured values because GetVisibleRange skips the read off
			/// that thread.
			/// </summary>
			private int _visibleStart = -1;
			private int _visibleEnd = -1;
			private Rectangle _visibleBounds = Rectangle.Empty;

			/// <summary>
			/// Wake-up flag for CacheLoop, set and cleared under the monitor on this collection so
			/// a signal given before the thread waits is not lost.
			/// </summary>
			private volatile bool _signalled;
			private System.Threading.Timer _timer;
			private Thread _cacheThread;
	
			#endregion

			#region Constructors

			/// <summary>
			/// Uses a default cache of 200 rows.
			/// </summary>
			public CachingListViewItemCollection(VirtualListView owner) : this(owner, 200)
			{
			}

			public CachingListViewItemCollection(VirtualListView owner, int cacheSize) : base(owner)
			{
				if (owner == null)
				{
					throw new ArgumentNullException();
				}

				_owner = owner;
				_cacheSize = cacheSize;

				// The timer is created disarmed; ScheduleRecache arms it as a one-shot for each
				// delayed refill.
				_timer = new System.Threading.Timer(new TimerCallback(this.CacheCallback), null, Timeout.Infinite, Timeout.Infinite);
				// Background thread so it never keeps the process alive; it runs until the owner
				// is disposed.
				_cacheThread = new Thread(new ThreadStart(this.CacheLoop));
				_cacheThread.IsBackground = true;
				_cacheThread.Start();
			}

			#endregion
			#region Properties

			public int CacheSize
			{
				get { return _cacheSize;  }
			}

			private VirtualListView Owner
			{
				get { return _owner; }
			}

			#endregion

			#region Overrides

			public override ListViewItem Add(string text, int imageIndex)
			{
				throw new NotSupportedException();
			}

			public override ListViewItem Add(ListViewItem value)
			{
				throw new NotSupportedException();
			}

			public override ListViewItem Add(string text)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Does nothing, so calls that clear the list leave the cache intact; InvalidateData is
			/// the way to drop cached rows.
			/// </summary>
			public override void Clear()
			{
			}

			public override void Remove(ListViewItem item)
			{
				throw new NotSupportedException();
			}

			public override void RemoveAt(int index)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Every read, including those from GetDispInfo, goes through the cache and never
			/// returns null.
			/// </summary>
			public override ListViewItem this[int index]
			{
				get
				{
					return RetrieveCachedItem(index);
				}
				set
				{
					throw new NotSupportedException();
				}
			}

			#endregion

			public virtual void InvalidateData()
			{
				ScheduleRecache(true);
			}

			/// <summary>
			/// Fetches rows fromIndex..toIndex from the owner's event and stores item i at
			/// fromIndex + i, returning how many arrived; a handler may return fewer rows than
			/// asked, and 0 makes CacheAsync stop scanning.
			/// </summary>
			public virtual int CacheRange(int fromIndex, int toIndex)
			{
				ListViewItem[] items;
				_owner.OnGetListViewItemRange(fromIndex, toIndex, out items);
				if (items != null)
				{
					lock (_syncRoot)
					{
						for (int i = 0; i < items.Length; i++)
						{
							InsertCachedItem(fromIndex + i, items[i]);
						}

						return items.Length;
					}
				}

				return 0;
			}

			/// <summary>
			/// Replacing an existing index keeps its old queue position; a new index is queued and
			/// the oldest entries are evicted until the count is within _cacheSize, so with 200
			/// rows the 201st new index drops the first one stored.
			/// </summary>
			protected virtual void InsertCachedItem(int index, ListViewItem item)
			{
				lock (_syncRoot)
				{
					ListViewItem oldItem = (ListViewItem)_cachedItems[index];
					if (oldItem != null)
					{
						_cachedItems[index] = item;
					}
					else
					{
						_cachedItems[index] = item;
						_indexQueue.Enqueue(index);

						// Ensure cache is within maximum size
						while (_cachedItems.Count > _cacheSize && _indexQueue.Count > 0)
						{
							int removeIndex = (int)_indexQueue.Dequeue();
							_cachedItems.Remove(removeIndex);
						}
					}
				}
			}

			/// <summary>
			/// On a miss it schedules a refill and looks again; only with a negative RecacheDelay
			/// has the refill already run on this thread by then, otherwise EmptyItem is returned
			/// and the row is redrawn once the cache thread invalidates it.
			/// </summary>
			protected virtual ListViewItem RetrieveCachedItem(int index)
			{
				lock (_syncRoot)
				{
					ListViewItem item = (ListViewItem)_cachedItems[index];
					if (item == null)
					{
						ScheduleRecache();

						item = (ListViewItem)_cachedItems[index];
					}

					return (item != null ? item : EmptyItem);
				}
			}

			/// <summary>
			/// The visible range is captured here, on the caller's thread, before the cache thread
			/// is woken; with a positive delay each call restarts the one-shot timer, so during a
			/// scroll at the default 100 ms the refill runs once, 100 ms after the last miss.
			/// </summary>
			public virtual void ScheduleRecache(bool invalidateData)
			{
				if (invalidateData)
				{
					lock (_syncRoot)
					{
						_invalidateData = true;
					}
				}

				if (_owner._recacheDelay < 0)
				{
					CacheAsync();
				}
				else if (_owner._recacheDelay == 0)
				{
					GetVisibleRange();
					CacheCallback(null);
				}
				else
				{
					GetVisibleRange();
					_timer.Change(_owner._recacheDelay, Timeout.Infinite);
				}
			}

			public virtual void ScheduleRecache()
			{
				ScheduleRecache(false);
			}

			/// <summary>
			/// Reads the top row and rows per page through list view messages; does nothing before
			/// the handle exists or off the handle's thread, leaving the last values. For top row
			/// 40 and 25 rows per page the range is 40..64.
			/// </summary>
			private void GetVisibleRange()
			{
				if (!_owner.IsHandleCreated)
				{
					return;
				}

				if (!_owner.InvokeRequired)
				{
					_visibleStart = (int)_owner.SendMessage(LvmGetTopIndex, 0, 0);
					_visibleEnd = _visibleStart + (int)_owner.SendMessage(LvmGetCountPerPage, 0, 0) - 1;
					_visibleBounds = _owner.ClientRectangle;
				}
			}

			private void GetVisibleRange(out int fromIndex, out int toIndex)
			{
				GetVisibleRange();
				fromIndex = _visibleStart;
				toIndex = _visibleEnd;
			}

			/// <summary>
			/// Clamps the range to the visible rows and splits the client height evenly among them:
			/// height 500 over rows 40..64 gives 20 px each, so rows 45..47 map to y 100 with
			/// height 61. Returns Rectangle.Empty when none of the range is visible.
			/// </summary>
			private Rectangle RangeToRectangle(int fromIndex, int toIndex)
			{
				GetVisibleRange();

				fromIndex = Math.Max(_visibleStart, fromIndex);
				toIndex = Math.Min(_visibleEnd, toIndex);
				if (toIndex < fromIndex)
				{
					return Rectangle.Empty;
				}
				int fromOffset = fromIndex - _visibleStart;
				float itemHeight = (float)_visibleBounds.Height / (_visibleEnd - _visibleStart + 1);
				int yTop = (int)Math.Floor(fromOffset * itemHeight);
				int yBottom = (int)Math.Ceiling((fromOffset + toIndex - fromIndex + 1) * itemHeight);

				return new Rectangle(_visibleBounds.X, yTop, _visibleBounds.Width, yBottom - yTop + 1);
			}

			/// <summary>
			/// Refills the cache around the visible rows; runs on the cache thread, or on the
			/// caller when RecacheDelay is negative, and returns early while no valid visible range
			/// has been read.
			/// </summary>
			private void CacheAsync()
			{
				int fromIndex;
				int toIndex;
				GetVisibleRange(out fromIndex, out toIndex);

				int actualFromIndex = fromIndex;
				int actualToIndex = toIndex;

				if (actualFromIndex < 0 || actualToIndex < 0 || actualFromIndex > actualToIndex)
				{
					return;
				}

				// Try to fill the cache on each size of the viewable area
				int visibleCount = actualToIndex - actualFromIndex + 1;
				// Half the spare cache goes above the visible rows and the rest below: a 200-row
				// cache with rows 40..64 visible leaves 175 spare, so rows 0..152 are scanned,
				// clamped at 0 and at the last row.
				int overscanArea = _cacheSize - visibleCount;
				// When spare room is under twice the visible count, the range is not widened this
				// pass and the cache grows to exactly three times the visible count: 80 visible
				// rows in a 200-row cache make it 240.
				if (overscanArea >= (visibleCount * 2))
				{
					actualFromIndex = Math.Max(0, actualFromIndex - overscanArea / 2);
					actualToIndex = Math.Min(_owner._virtualItemCount - 1, actualToIndex + (overscanArea - overscanArea / 2));
				}
				else
				{
					// Extend the cache size to allow at least twice the visible area in the cache
					_cacheSize = _cacheSize + (-overscanArea) + (visibleCount * 2);
				}

				// After invalidation the cache is emptied under the lock, the whole widened range
				// is requested in one call, and the full control is repainted, skipping the block
				// scan.
				bool invalidateData = false;
				lock (_syncRoot)
				{
					if (_invalidateData)
					{
						_invalidateData = false;
						_cachedItems.Clear();
						_indexQueue.Clear();
						invalidateData = true;
					}
				}

				if (invalidateData)
				{
					CacheRange(actualFromIndex, actualToIndex);
					_owner.Invalidate();
					return;
				}

				// Find any ranges that need to be cached
				Rectangle refresh = Rectangle.Empty;
				int blockStart = 0;
				int blockEnd = 0;
				// Scan states: 0 looks for an uncached row, 1 extends an uncached block, 3 means a
				// block is ready. The block end includes the first cached row found, so for rows
				// 0..9 with only 3..5 cached it fetches 0..3, then 6..9.
				int state = 0;
				for (int i = actualFromIndex; i <= actualToIndex; i++)
				{
					// The lock covers each lookup only, so CacheRange is not called under it from
					// this loop.
					lock (_syncRoot)
					{
						switch (state)
						{
							case 0:
								// Searching for index that needs to be cached
								if (_cachedItems[i] == null)
								{
									blockStart = i;
									blockEnd = i;
									state = (i == actualToIndex ? 3 : 1);
								}
								break;
							case 1:
								// Found block that is not cached, look for end
								if (_cachedItems[i] != null || i == actualToIndex)
								{
									blockEnd = i;
									state = 3;
								}
								break;
						}
					}

					if (state == 3)
					{
						// Found a block that needs caching
						if (CacheRange(blockStart, blockEnd) <= 0)
						{
							// No more items found
							break;
						}
						// Only the visible part of a fetched block joins the repaint area;
						// off-screen overscan rows add nothing.
						Rectangle r = RangeToRectangle(blockStart, blockEnd);
						if (r != Rectangle.Empty)
						{
							if (refresh == Rectangle.Empty)
							{
								refresh = r;
							}
							else
							{
								refresh = Rectangle.Union(refresh, r);
							}
						}

						// Go back to start
						state = 0;
					}
				}

				// One invalidation covers the union of all refreshed visible blocks.
				_owner.Invalidate(refresh);
			}

			/// <summary>
			/// Serves both as the timer callback and as a direct call; it only sets the flag and
			/// wakes CacheLoop, so the refill itself never runs on the timer or caller thread.
			/// </summary>
			private void CacheCallback(object state)
			{
				lock (this)
				{
					_signalled = true;
					Monitor.PulseAll(this);
				}
			}

			/// <summary>
			/// Loops until the owner is disposed: waits for a signal, clears it and refills;
			/// exceptions from a refill are swallowed so the thread keeps running. The timer is
			/// disposed on exit.
			/// </summary>
			private void CacheLoop()
			{
				while (!_owner.IsDisposed)
				{
					try
					{
						lock (this)
						{
							while (!_signalled && !_owner.IsDisposed)
							{
								Monitor.Wait(this);
							}

							_signalled = false;
						}

						if (_owner.IsDisposed)
						{
							break;
						}

						CacheAsync();
					}
					catch
					{
						Thread.Sleep(0);
					}
				}

				_timer.Dispose();
			}
		}

		#endregion

		#region Native Structs

		/// <summary>
		/// LVITEM layout filled by GetDispInfo and SetSelectedState; it is marshaled sequentially,
		/// so its field order must match the native struct.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet=CharSet.Auto )]
		private struct LVItem
		{
			public uint		Mask;
			public int		ItemIndex;
			public int		SubItemIndex;
			public uint		State;
			public uint		StateMask;
			public IntPtr	Text;
			public int		TextMax;
			public int		ImageIndex;
			public IntPtr	LParam;
			public int		Indent;
			public int		GroupID;
			public uint		ColumnCount;
			public IntPtr		ColumnIndices;
		}
		/// <summary>
		/// NMHDR header at the start of every notification; HandleWmNotify reads its Code first to
		/// pick the full struct type.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet=CharSet.Auto )]
		private struct NMHdr
		{
			public IntPtr	WindowHandleFrom;
			public IntPtr	IDFrom;
			public uint		Code;
		}

		[StructLayout( LayoutKind.Sequential, CharSet=CharSet.Auto )]
		private struct NmlvCacheHint
		{
			public NMHdr	NMHdr;
			public int		FromIndex;
			public int		ToIndex;
		}

		[StructLayout( LayoutKind.Sequential, CharSet=CharSet.Auto )]
		private struct NmlvDispInfo
		{
			public NMHdr	NMHdr;
			public LVItem	LVItem;
		}

		[StructLayout( LayoutKind.Sequential, Pack=1 )]
		private struct Rect
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Swaps in the caching item collection before any items can be used; throws
		/// InvalidOperationException if the private field was not found.
		/// </summary>
		public VirtualListView()
		{
			UpgradeItemCollection();
		}

		/// <summary>
		/// Re-sends the stored row count once the handle exists, because a count set earlier was
		/// only stored.
		/// </summary>
		protected override void CreateHandle()
		{
			base.CreateHandle();
			InitializeVirtualStore();
		}

		protected virtual void InitializeVirtualStore()
		{
			// Force a complete redraw
			VirtualItemCount = _virtualItemCount;
		}

		/// <summary>
		/// Items is captured before base.Dispose, and the pulse comes after it, so the woken cache
		/// thread already sees IsDisposed and leaves its loop.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			CachingListViewItemCollection items = this.Items as CachingListViewItemCollection;
			base.Dispose( disposing );
			if (items != null)
			{
				lock (items)
				{
					Monitor.PulseAll(items);
				}
			}
		}

		/// <summary>
		/// Frees the brush and the buffer's DC, Graphics and bitmap before the window goes away;
		/// errors during cleanup are ignored so base.DestroyHandle always runs.
		/// </summary>
		protected override void DestroyHandle()
		{
			if (IsHandleCreated)
			{
				try
				{
					if (_backBrush != IntPtr.Zero)
					{
						DeleteObject(_backBrush);
					}
					if (_backgroundGraphics != null)
					{
						if (_backgroundHdc != IntPtr.Zero)
						{
							_backgroundGraphics.ReleaseHdc(_backgroundHdc);
							_backgroundHdc = IntPtr.Zero;
						}
						_backgroundGraphics.Dispose();
					}
					if (_backgroundImage != null)
					{
						_backgroundImage.Dispose();
					}
				}
				catch { }
			}

			base.DestroyHandle();
		}

		#endregion

		#region Overrides

		/// <summary>
		/// The owner-data style makes the native list keep only a count and ask for each row's data
		/// through LVN_GETDISPINFO notifications.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cParams = base.CreateParams;
				cParams.Style |= LvsOwnerData;
				return cParams;
			}
		}

		/// <summary>
		/// Keeps one solid brush for BackColor, deleting the previous one first so each change
		/// leaves only one such GDI brush alive.
		/// </summary>
		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged (e);
			if (_backBrush != IntPtr.Zero)
			{
				DeleteObject(_backBrush);
			}
			_backBrush = CreateSolidBrush((uint) BackColor.ToArgb ());
		}

		/// <summary>
		/// Builds the back buffer when there is none or the control was resized, copies the old
		/// image to the top-left of the new one and paints the buffer to the screen. If any step
		/// throws, it frees the new objects and returns false, so the caller falls back to default
		/// painting; the old buffer is disposed either way.
		/// </summary>
		private bool EnsureBackgroundBuffer(ref Message m)
		{
			int w = Width;
			int h = Height;
			
			if (_backgroundHdc == IntPtr.Zero || _backgroundWidth != w || _backgroundHeight != h)
			{
				IntPtr hOldDC;
				Bitmap oldBitmap;
				Graphics oldGraphics;

				if (_backgroundHdc != IntPtr.Zero)
				{
					hOldDC = _backgroundHdc;
					oldBitmap = _backgroundImage;
					oldGraphics = _backgroundGraphics;
				}
				else
				{
					hOldDC = IntPtr.Zero;
					oldBitmap = null;
					oldGraphics = null;
				}

				Graphics myControlGraphics = null;
				IntPtr hMyControlDC = IntPtr.Zero;

				try
				{
					// Uses the DC passed in wParam when the message carries one; otherwise a
					// temporary Graphics supplies one, released in finally.
					if (m.WParam != IntPtr.Zero)
					{
						hMyControlDC = m.WParam;
					}
					else
					{
						myControlGraphics = CreateGraphics();
						hMyControlDC = myControlGraphics.GetHdc();
					}
					_backgroundImage = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
					_backgroundGraphics = Graphics.FromImage(_backgroundImage);
					_backgroundGraphics.Clear(BackColor);
					if (oldBitmap != null)
					{
						_backgroundGraphics.DrawImageUnscaled(oldBitmap, 0, 0);
					}

					_backgroundHdc = _backgroundGraphics.GetHdc();

					_backgroundWidth = w;
					_backgroundHeight = h;
					PaintBackground(ref m);
				}
				catch
				{
					if (_backgroundGraphics != null)
					{
						if (_backgroundHdc != IntPtr.Zero)
						{
							_backgroundGraphics.ReleaseHdc(_backgroundHdc);
							_backgroundHdc = IntPtr.Zero;
						}
						_backgroundGraphics.Dispose();
					}
					if (_backgroundImage != null)
					{
						_backgroundImage.Dispose();
					}
					return false;
				}
				finally
				{
					if (oldGraphics != null)
					{
						if (hOldDC != IntPtr.Zero)
						{
							oldGraphics.ReleaseHdc(hOldDC);
							hOldDC = IntPtr.Zero;
						}

						oldGraphics.Dispose();
					}
					if (oldBitmap != null)
					{
						oldBitmap.Dispose();
					}
					if (myControlGraphics != null)
					{
						myControlGraphics.ReleaseHdc(hMyControlDC);
						myControlGraphics.Dispose();
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Copies the whole buffer to the wParam DC or to a new Graphics and sets the message
		/// result to 1; without a buffer it passes the message to the default handler instead.
		/// </summary>
		private void PaintBackground(ref Message m)
		{
			if (_backgroundHdc == IntPtr.Zero)
			{
				base.WndProc(ref m);
				return;
			}

			Graphics graphics = null;

			if(m.WParam!=IntPtr.Zero)
			{
				try
				{
					IntPtr dc=m.WParam;
					graphics=Graphics.FromHdcInternal(dc);
					graphics.DrawImageUnscaled(_backgroundImage,0,0);
				}
				catch{}
			}
			else
			{
				try
				{
					graphics=CreateGraphics();
					graphics.DrawImageUnscaled(_backgroundImage,0,0);
				}
				catch{}
				finally
				{
					if(graphics!=null)
					{
						graphics.Dispose();
					}
				}
			}

			m.Result=(IntPtr)1;
		}

		/// <summary>
		/// Restores the damaged area from the buffer, lets the native control paint over it, then
		/// copies the painted pixels back into the buffer so it mirrors the screen for the next
		/// paint. Returns without painting when there is no update region, and falls back to the
		/// default handler when the buffer cannot be built.
		/// </summary>
		private void PaintForeground(ref Message m)
		{
			if (EnsureBackgroundBuffer(ref m))
			{
				// Find damaged region and copy from backbuffer to front buffer
				Rect dmg;
				if (!GetUpdateRect(Handle, out dmg, false))
				{
					return;
				}

				Graphics g = null;
				try
				{
					g = CreateGraphics();
					g.DrawImage(_backgroundImage, Rectangle.FromLTRB(dmg.Left, dmg.Top, dmg.Right, dmg.Bottom), dmg.Left, dmg.Top, dmg.Right - dmg.Left, dmg.Bottom - dmg.Top, GraphicsUnit.Pixel);
				}
				catch { }
				finally
				{
					if (g != null)
					{
						g.Dispose();
					}
				}

				// Render out the front buffer
				base.WndProc(ref m);

				IntPtr dc = IntPtr.Zero;

				// Grab the updated pixels
				try
				{
					dc = GetDC(Handle);
					BitBlt(_backgroundHdc, dmg.Left, dmg.Top, dmg.Right - dmg.Left, dmg.Bottom - dmg.Top, dc, dmg.Left, dmg.Top, SrcCopy);
				}
				catch { }
				finally
				{
					ReleaseDC(Handle, dc);
				}
			}
			else
			{
				base.WndProc(ref m);
			}
		}

		protected override void WndProc(ref Message m)
		{
			// Erase is swallowed because the background is restored from the buffer in
			// PaintForeground.
			if (m.Msg == 0x14)
			{
				// WM_ERASEBKGND:
				return;
			}
			else if (m.Msg == 15)
			{
				// WM_PAINT:
				PaintForeground(ref m);
				return;
			}
			else if ((m.Msg == WmReflect + WmNotify) || (m.Msg == WmNotify))
			{
				// Notifications arrive either reflected back from the parent or directly;
				// unhandled codes fall through to base.WndProc.
				if (HandleWmNotify (ref m))
				{
					return;
				}
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// Reads the header, re-reads lParam as the matching struct, fills it and writes it back
		/// with StructureToPtr so the native control sees the answers; returns true only for the
		/// codes handled here.
		/// </summary>
		protected virtual bool HandleWmNotify(ref Message m)
		{
			NMHdr nmhdr = (NMHdr)Marshal.PtrToStructure(m.LParam, typeof(NMHdr));
			switch (nmhdr.Code)
			{
				case LvnGetDispInfoW:
				{
					NmlvDispInfo dispInfo = (NmlvDispInfo)m.GetLParam(typeof(NmlvDispInfo));
					GetDispInfo(ref dispInfo, false);
					Marshal.StructureToPtr(dispInfo, m.LParam, false);
					return true;
				}
				case LvnGetDispInfoA:
				{
					NmlvDispInfo dispInfo = (NmlvDispInfo)m.GetLParam(typeof(NmlvDispInfo));
					GetDispInfo(ref dispInfo, true);
					Marshal.StructureToPtr(dispInfo, m.LParam, false);
					return true;
				}
				case LvnODCacheHint:
				{
					NmlvCacheHint cacheHint = (NmlvCacheHint)m.GetLParam(typeof (NmlvCacheHint));
					CacheHint(ref cacheHint);
					Marshal.StructureToPtr(cacheHint, m.LParam, false);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Answers a display-info request from the cached row, and the Items lookup may schedule a
		/// refill and return the blank row. Text is truncated to TextMax - 1 characters plus a zero
		/// terminator: with TextMax 260, a 300-character string yields 259 characters, 260 bytes
		/// ANSI or 520 bytes Unicode.
		/// </summary>
		private void GetDispInfo(ref NmlvDispInfo dispInfo, bool isAnsi)
		{
			int itemIndex = dispInfo.LVItem.ItemIndex;
			int subítemIndex = dispInfo.LVItem.SubItemIndex;
			ListViewItem item = Items[itemIndex];
			if (item == null)
			{
				item = CachingListViewItemCollection.EmptyItem;
			}

			if ((dispInfo.LVItem.Mask & LvifImage) != 0)
			{
				dispInfo.LVItem.ImageIndex = item.ImageIndex;
			}

			if ((dispInfo.LVItem.Mask & LvifState) != 0)
			{
				// Object state
				GetItemState(item, out dispInfo.LVItem.StateMask, out dispInfo.LVItem.State);
			}

			if ((dispInfo.LVItem.Mask & LvifText) != 0)
			{
				string text;
				if (item != null && subítemIndex >= 0 && subítemIndex < item.SubItems.Count)
				{
					ListViewItem.ListViewSubItem subItem = item.SubItems[subítemIndex];
					text = subItem.Text;
				}
				else
				{
					text = string.Empty;
				}
				if (dispInfo.LVItem.Text != IntPtr.Zero && dispInfo.LVItem.TextMax > 0)
				{
					if (text == null)
					{
						text = string.Empty;
					}
					int count = Math.Min(dispInfo.LVItem.TextMax - 1, text.Length);
					byte[] bytes;
					if (isAnsi)
					{
						bytes = new byte[count+1];
						// ASCII encoding turns any non-ASCII character into '?', and the extra
						// zero byte left in the array is the terminator.
						System.Text.Encoding.ASCII.GetBytes(text, 0, count, bytes, 0);
					}
					else
					{
						bytes = new byte[count*2+2];
						System.Text.Encoding.Unicode.GetBytes(text, 0, count, bytes, 0);
					}
					Marshal.Copy(bytes, 0, dispInfo.LVItem.Text, bytes.Length);
				}
			}
		}

		/// <summary>
		/// Always hands back a non-null array: empty when no handler is attached, the range is
		/// reversed, or the handler leaves Range null.
		/// </summary>
		protected virtual void OnGetListViewItemRange(int fromIndex, int toIndex, out ListViewItem[] items)
		{
			if (_getListViewItemRange != null && fromIndex <= toIndex)
			{
				GetListViewItemRangeEventArgs e = new GetListViewItemRangeEventArgs(fromIndex, toIndex);
				_getListViewItemRange(this, e);
				items = e.Range;
				if (items == null)
				{
					items = new ListViewItem[0];
				}
			}
			else
			{
				items = new ListViewItem[0];
			}
		}

		/// <summary>
		/// Selected maps to state bit 2; a state image index is stored in bits 12–15 as index + 1
		/// under mask 0xF000, so index 0 becomes 0x1000 and only indexes 0–14 fit.
		/// </summary>
		private void GetItemState(ListViewItem item, out uint mask, out uint state)
		{
			state = 0;
			mask = 0;
			if (item.Selected)
			{
				state |= 2;
				mask |= 2;
			}
			if (item.StateImageIndex > -1)
			{
				state |= (uint)((item.StateImageIndex + 1) << 12);
				mask |= 0xF000;
			}
		}

		private void CacheHint(ref NmlvCacheHint cacheHint)
		{
		}

		#endregion

		#region Public Events

		/// <summary>
		/// Handlers are raised from CacheAsync, which runs on the background cache thread unless
		/// RecacheDelay is negative; Range position 0 is stored as row FromIndex.
		/// </summary>
		public event GetListViewItemRangeEventHandler GetListViewItemRange
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _getListViewItemRange += value; }

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _getListViewItemRange -= value; }
		}

		#endregion

		#region Public Properties

		public int VirtualItemCount
		{
			get { return _virtualItemCount;  }
			set { SetVirtualItemCount(value);  }
		}

		public int RecacheDelay
		{
			get { return _recacheDelay; }
			set { _recacheDelay = value; }
		}

		#endregion

		#region Public Association

		/// <summary>
		/// Stores the count and sends it with LVM_SETITEMCOUNT only when the handle exists;
		/// otherwise InitializeVirtualStore sends it on handle creation.
		/// </summary>
		virtual protected void SetVirtualItemCount(int count)
		{
			_virtualItemCount = count;
			
			if (IsHandleCreated)
			{
				SendMessage(LvmSetItemCount, count, 0);
			}
		}

		/// <summary>
		/// Only flags the cache; rows are dropped and refetched on the refill this call schedules.
		/// </summary>
		public virtual void InvalidateData()
		{
			CachingListViewItemCollection items = (CachingListViewItemCollection)this.Items;
			items.InvalidateData();
		}

		#endregion

		#region Association

		/// <summary>
		/// Sets or clears only the selected bit of one row with LVM_SETITEMSTATE; the struct is
		/// copied to unmanaged memory for the synchronous send and freed afterwards.
		/// </summary>
		public virtual void SetSelectedState(int index, bool selected)
		{
			LVItem item = new LVItem();
			item.ItemIndex = index;
			item.SubItemIndex = 0;
			item.StateMask = 0x0002; // LVIS_SELECTED
			item.State = (uint)(selected ? 0x002 : 0);

			IntPtr lvItem = IntPtr.Zero;
			try
			{
				lvItem = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LVItem)));
				Marshal.StructureToPtr(item, lvItem, false);
				SendMessage(new HandleRef(this, Handle), LvmSetItemState, index, lvItem);
			}
			finally
			{
				if (lvItem != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(lvItem);
				}
			}
		}

		/// <summary>
		/// Throws instead of letting Handle create the window; GetVisibleRange checks
		/// IsHandleCreated before calling it.
		/// </summary>
		protected IntPtr SendMessage(int message, int wParam, int lParam)
		{
			if (!IsHandleCreated)
			{
				throw new InvalidOperationException("Handle not created.");
			}
			return SendMessage(new HandleRef(this, Handle), message, wParam, lParam);
		}

		#endregion

		#region List View Item Collection Integration

		/// <summary>
		/// Replaces the base class's private item collection by reflection; the code later reads it
		/// back through Items in GetDispInfo, InvalidateData and Dispose.
		/// </summary>
		protected virtual void UpgradeItemCollection()
		{
			if (listViewItemsField == null)
			{
				throw new InvalidOperationException("Unable to integrate with ListViewItemCollection.");
			}

			listViewItemsField.SetValue(this, new CachingListViewItemCollection(this));
		}

		/// <summary>
		/// Looks up the private field once per type; UpgradeItemCollection checks it for null.
		/// </summary>
		static VirtualListView()
		{
			listViewItemsField = listViewType.GetField("listItemCollection", BindingFlags.Instance | BindingFlags.NonPublic);
		}

		#endregion
	}

	/// <summary>
	/// Carries the requested row range to GetListViewItemRange handlers and their rows back; Range
	/// starts null, and element i is taken as row FromIndex + i.
	/// </summary>
	public class GetListViewItemRangeEventArgs
	{
		#region Fields

		private int _fromIndex;
		private int _toIndex;
		private ListViewItem[] _range;

		#endregion

		#region Construction and Destruction
		public GetListViewItemRangeEventArgs(int fromIndex, int toIndex)
		{
			_fromIndex = fromIndex;
			_toIndex = toIndex;
			_range = null;
		}

		#endregion

		#region Properties

		public int FromIndex
		{
			get { return _fromIndex; }
		}

		public int ToIndex
		{
			get { return _toIndex; }
		}

		public ListViewItem[] Range
		{
			get { return _range; }
			set { _range = value; }
		}

		#endregion
	}
}
