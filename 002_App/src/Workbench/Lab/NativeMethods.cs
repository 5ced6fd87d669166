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
		internal struct a0
		{
			public uint A37;		// cbSize
			public uint B37;		// fMask
			public uint C37;		// fType
			public uint D37;		// fState
			public uint E37;		// wID
			public IntPtr F37;		// hSubMenu
			public IntPtr G37;		// hbmpChecked
			public IntPtr H37;		// hbmpUnchecked
			public IntPtr I37;		// dwItemData
			public IntPtr J37;		// dwTypeData
			public uint K37;		// cch
			public int L37;			// hbmpItem
		}

		/// <summary>MENUINFO.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct b0
		{
			public int A38;			// cbSize
			public int B38;			// fMask
			public int C38;			// dwStyle
			public int D38;			// cyMax
			public IntPtr E38;		// hbrBack
			public int F38;			// dwContextHelpID
			public IntPtr G38;		// dwMenuData
		}

		/// <summary>TBBUTTONINFO.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct Z0
		{
			public int A36;			// cbSize
			public int B36;			// dwMask
			public int C36;			// idCommand
			public int D36;			// iImage
			public byte E36;		// fsState
			public byte F36;		// fsStyle
			public short G36;		// cx
			public IntPtr H36;		// lParam
			public IntPtr I36;		// pszText
			public int J36;			// cchText
		}

		[DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
		static extern IntPtr FindWindowW(string className, string windowName);
		[DllImport("kernel32.dll", EntryPoint = "SetConsoleTitle", CharSet = CharSet.Auto)]
		static extern bool SetConsoleTitleW(string title);
		[DllImport("user32.dll", EntryPoint = "ShowWindow")]
		static extern bool ShowWindowW(IntPtr hWnd, int cmd);
		[DllImport("user32.dll", EntryPoint = "SetMenuItemInfo")]
		static extern bool SetMenuItemInfoW(IntPtr hMenu, uint pos, bool byPosition, ref a0 info);
		[DllImport("user32.dll", EntryPoint = "SetMenuInfo")]
		static extern bool SetMenuInfoW(IntPtr hMenu, ref b0 info);
		[DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
		static extern bool DeleteObjectW(IntPtr hObject);
		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		static extern IntPtr SendMessageW(IntPtr hWnd, int msg, int wParam, ref Z0 lParam);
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

		internal static bool SetMenuItemInfo(IntPtr hMenu, uint pos, bool byPosition, ref a0 info)
		{
			return isWindows && SetMenuItemInfoW(hMenu, pos, byPosition, ref info);
		}

		internal static bool SetMenuInfo(IntPtr hMenu, ref b0 info)
		{
			return isWindows && SetMenuInfoW(hMenu, ref info);
		}

		/// <summary>Frees a GDI handle (off Windows the handle belongs to libgdiplus, which
		/// frees it itself).</summary>
		internal static bool DeleteObject(IntPtr hObject)
		{
			return isWindows && DeleteObjectW(hObject);
		}

		internal static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref Z0 lParam)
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
		internal static void C35(Control control)
		{
			if (isWindows && Environment.OSVersion.Version.Major >= 6)
				SetWindowThemeW(control.Handle, "explorer", null);
		}

		internal static void ApplyTreeViewStyle(TreeView treeView)
		{
			C35(treeView);
		}

		internal static void RefreshListView(ReorderableListView listView)
		{
			C35(listView);
		}
	}
}
