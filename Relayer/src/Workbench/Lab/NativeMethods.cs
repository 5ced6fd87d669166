using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MenuReaders.Lab.Forms;

namespace Workbench.Lab
{
	/// <summary>
	/// Win32 calls of the workbench. Off Windows (Mono) the calls are skipped and return 0, as
	/// the callers expect when no native window exists.
	/// </summary>
	internal sealed class NativeMethods
	{
		private NativeMethods() {}

		static readonly bool isWindows = !WeifenLuo.WinFormsUI.Docking.Win32Helper.IsRunningOnMono;

		/// <summary>MENUITEMINFO.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct MENUITEMINFO
		{
			public uint cbSize;
			public uint fMask;
			public uint fType;
			public uint fState;
			public uint wID;
			public IntPtr hSubMenu;
			public IntPtr hbmpChecked;
			public IntPtr hbmpUnchecked;
			public IntPtr dwItemData;
			public IntPtr dwTypeData;
			public uint cch;
			public int hbmpItem;
		}

		/// <summary>MENUINFO.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct MENUINFO
		{
			public int cbSize;
			public int fMask;
			public int dwStyle;
			public int cyMax;
			public IntPtr hbrBack;
			public int dwContextHelpID;
			public IntPtr dwMenuData;
		}

		/// <summary>TBBUTTONINFO.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct TBBUTTONINFO
		{
			public int cbSize;
			public int dwMask;
			public int idCommand;
			public int iImage;
			public byte fsState;
			public byte fsStyle;
			public short cx;
			public IntPtr lParam;
			public IntPtr pszText;
			public int cchText;
		}

		[DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
		static extern IntPtr FindWindowW(string className, string windowName);
		[DllImport("kernel32.dll", EntryPoint = "SetConsoleTitle", CharSet = CharSet.Auto)]
		static extern bool SetConsoleTitleW(string title);
		[DllImport("user32.dll", EntryPoint = "ShowWindow")]
		static extern bool ShowWindowW(IntPtr hWnd, int cmd);
		[DllImport("user32.dll", EntryPoint = "SetMenuItemInfo")]
		static extern bool SetMenuItemInfoW(IntPtr hMenu, uint pos, bool byPosition, ref MENUITEMINFO info);
		[DllImport("user32.dll", EntryPoint = "SetMenuInfo")]
		static extern bool SetMenuInfoW(IntPtr hMenu, ref MENUINFO info);
		[DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
		static extern bool DeleteObjectW(IntPtr hObject);
		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		static extern IntPtr SendMessageW(IntPtr hWnd, int msg, int wParam, ref TBBUTTONINFO lParam);
		[DllImport("uxtheme.dll", EntryPoint = "SetWindowTheme", CharSet = CharSet.Unicode)]
		static extern int SetWindowThemeW(IntPtr hWnd, string appName, string idList);

		internal static IntPtr FindWindow(string className, string windowName)
		{
			return isWindows ? FindWindowW(className, windowName) : IntPtr.Zero;
		}

		internal static bool SetConsoleTitle(string title)
		{
			return isWindows && SetConsoleTitleW(title);
		}

		internal static bool ShowWindow(IntPtr hWnd, int cmd)
		{
			return isWindows && ShowWindowW(hWnd, cmd);
		}

		internal static bool SetMenuItemInfo(IntPtr hMenu, uint pos, bool byPosition, ref MENUITEMINFO info)
		{
			return isWindows && SetMenuItemInfoW(hMenu, pos, byPosition, ref info);
		}

		internal static bool SetMenuInfo(IntPtr hMenu, ref MENUINFO info)
		{
			return isWindows && SetMenuInfoW(hMenu, ref info);
		}

		/// <summary>Frees a GDI handle (off Windows the handle belongs to libgdiplus, which
		/// frees it itself).</summary>
		internal static bool DeleteObject(IntPtr hObject)
		{
			return isWindows && DeleteObjectW(hObject);
		}

		internal static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref TBBUTTONINFO lParam)
		{
			return isWindows ? SendMessageW(hWnd, msg, wParam, ref lParam) : IntPtr.Zero;
		}

		/// <summary>
		/// Lets the last column fill the rest of the list's width; the others keep theirs.
		/// </summary>
		internal static void AutoResizeColumnWidths(ListView listView)
		{
			// -2 is LVSCW_AUTOSIZE_USEHEADER, which for the last column fills the remaining width.
			if (listView.Columns.Count != 0)
				listView.Columns[listView.Columns.Count - 1].Width = -2;
		}

		/// <summary>
		/// Gives a list or tree control the system's explorer look (Windows Vista and later).
		/// </summary>
		internal static void SetExplorerTheme(Control control)
		{
			if (isWindows && Environment.OSVersion.Version.Major >= 6)
				SetWindowThemeW(control.Handle, "explorer", null);
		}
	}
}
