/*
 * Shows a sort indicator on a WinForms ListView column header through Win32 messages: it gets the
 * header control with LVM_GETHEADER, reads a column's format flags with HDM_GETITEM, changes them
 * and writes them back with HDM_SETITEM. When visual styles are available it uses the header's
 * built-in up and down arrows; otherwise it turns on a header image placed right of the text.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Brareza.LogViewer.Constructs
	{
	internal class ListViewNativeMethods
		{
		private const int LVM_FIRST = 0x1000;

		private const int LVM_GETHEADER = LVM_FIRST + 31;

		private const int HDM_FIRST = 0x1200;

		private const int HDM_GETITEM = (HDM_FIRST + 11);

		private const int HDM_SETITEM = (HDM_FIRST + 12);

		private const int HDI_FORMAT = 0x0004;

		private const int HDI_IMAGE = 0x0020;

		private const int HDF_BITMAP_ON_RIGHT = 0x1000;

		private const int HDF_IMAGE = 0x0800;

		private const int HDF_SORTUP = 0x0400;

		private const int HDF_SORTDOWN = 0x0200;

		[DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

		/// <summary>
		/// Same SendMessage entry point, passing HDITEM by reference so the header can fill or read
		/// the struct.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessageHDItem(IntPtr hWnd, int msg, int wParam, ref HDITEM hdi);

		public static void SetColumnImage(ListView lvc, int columnIndex, SortOrder order, int imageIndex)
			{
			IntPtr columnHeader = GetHeaderControl(lvc);

			// A zero handle means no header was returned, so nothing is changed.
			if (columnHeader.ToInt32() == 0)
				{
				return;
				}

			// Only the format field is requested, so HDM_GETITEM fills fmt.
			var hdi = new HDITEM {mask = HDI_FORMAT};

			SendMessageHDItem(columnHeader, HDM_GETITEM, columnIndex, ref hdi);

			bool builtInSortIndicators = HasBuiltinSortIndicators();

			if (builtInSortIndicators)
				{
				hdi.fmt &= ~(HDF_IMAGE | HDF_BITMAP_ON_RIGHT);
				}
			else
				{
				hdi.mask |= HDI_IMAGE;
				hdi.fmt &= ~(HDF_SORTUP | HDF_SORTDOWN);
				hdi.fmt |= (HDF_IMAGE | HDF_BITMAP_ON_RIGHT);
				}

			for (int i = 0; i <= lvc.Columns.Count - 1; i++)
				{
				if (builtInSortIndicators)
					{
					// Each column's flags are reread into the same struct before editing, so one
					// column's flags don't carry into the next; unless order is None the target
					// column gets exactly one arrow, and every other column has both cleared.
					SendMessageHDItem(columnHeader, HDM_GETITEM, i, ref hdi);

					if (order != SortOrder.None && i == columnIndex)
						{
						switch (order)
							{
							case SortOrder.Ascending:
								hdi.fmt &= ~HDF_SORTDOWN;
								hdi.fmt |= HDF_SORTUP;
								break;
							case SortOrder.Descending:
								hdi.fmt &= ~HDF_SORTUP;
								hdi.fmt |= HDF_SORTDOWN;
								break;
							}
						}
					else
						{
						hdi.fmt &= ~(HDF_SORTUP | HDF_SORTDOWN);
						}

					SendMessageHDItem(columnHeader, HDM_SETITEM, i, ref hdi);
					}
				else
					{
					hdi.iImage = order == SortOrder.None || i != columnIndex ? (imageIndex = -1) : imageIndex;
					SendMessageHDItem(columnHeader, HDM_SETITEM, columnIndex, ref hdi);
					}
				}
			}

		public static bool HasBuiltinSortIndicators()
			{
			return OSFeature.Feature.GetVersionPresent(OSFeature.Themes) != null;
			}

		public static IntPtr GetHeaderControl(ListView lvc)
			{
			return SendMessage(lvc.Handle, LVM_GETHEADER, 0, 0);
			}

		/// <summary>
		/// Field order and types follow the native HDITEM layout; mask says which fields are valid.
		/// </summary>
		public struct HDITEM
			{
			public int mask;

			public int cxy;

			public IntPtr pszText;

			public IntPtr hbm;

			public int cchTextMax;

			public int fmt;

			public IntPtr lParam;

			public int iImage;

			public int iOrder;

			public int type;

			public IntPtr pvFilter;
			}
		}
	}
