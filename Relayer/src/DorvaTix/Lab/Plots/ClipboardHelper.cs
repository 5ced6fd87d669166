using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace DorvaTix.Lab.Plots
{
	/// <summary>
	/// Puts an enhanced metafile on the Windows clipboard (CF_ENHMETAFILE), which the managed
	/// Clipboard class cannot do. The clipboard gets a copy of the metafile's handle.
	/// </summary>
	internal static class ClipboardHelper
	{
		private const uint CF_ENHMETAFILE = 14;

		/// <summary>
		/// False where metafiles are not recorded (Mono's GDI+ keeps them empty); copy a bitmap
		/// there instead.
		/// </summary>
		internal static bool IsEmfAvailable
		{
			get {return !WeifenLuo.WinFormsUI.Docking.Win32Helper.IsRunningOnMono;}
		}

		internal static bool PutEnhMetafile(IntPtr hwnd, Metafile mf)
		{
			bool result = false;
			if(mf == null)
			{
				return false;
			}
			try
			{
				IntPtr hemf = mf.GetHenhmetafile();
				if(hemf != IntPtr.Zero)
				{
					IntPtr hcopy = CopyEnhMetaFile(hemf, null);
					if(hcopy != IntPtr.Zero && OpenClipboard(hwnd))
					{
						if(EmptyClipboard())
						{
							result = SetClipboardData(CF_ENHMETAFILE, hcopy) == hcopy;
						}
						CloseClipboard();
					}
					DeleteEnhMetaFile(hemf);
				}
			}
			catch(DllNotFoundException)
			{
			}
			catch(EntryPointNotFoundException)
			{
			}
			mf.Dispose();
			return result;
		}

		[DllImport("user32.dll")]
		private static extern bool OpenClipboard(IntPtr hWndNewOwner);

		[DllImport("user32.dll")]
		private static extern bool EmptyClipboard();

		[DllImport("user32.dll")]
		private static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

		[DllImport("user32.dll")]
		private static extern bool CloseClipboard();

		[DllImport("gdi32.dll")]
		private static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, string lpszFile);

		[DllImport("gdi32.dll")]
		private static extern bool DeleteEnhMetaFile(IntPtr hemf);
	}
}
