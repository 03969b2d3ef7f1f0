/*
 * Wraps Windows CE shell and kernel calls in static helpers, most of which act on whichever window
 * is in the foreground. The screen helpers get the foreground handle on each call, show or hide
 * the taskbar, SIP button and Start icon through SHFullScreen, and resize the window to fit.
 * ScreenManager calls them in a fixed order. The other helpers build a hex device ID from a kernel
 * IOCTL, open a document through ShellExecuteEx using an unmanaged path buffer, and minimize the
 * foreground window.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;

namespace SMathStudio
{
	public class Utility
	{
		[DllImport("coredll.dll", SetLastError=true)]
		extern internal static IntPtr GetForegroundWindow();

		[DllImport("coredll.dll", SetLastError=true)]
		extern internal static bool GetWindowRect(IntPtr hWnd,out Rectangle rect);

		[DllImport("aygshell.dll", SetLastError=true)]
		extern internal static bool SHFullScreen(IntPtr hwndRequester,int dwState);

		[DllImport("coredll.dll", SetLastError=true)]
		extern internal static bool SetWindowPos(
			IntPtr hwnd,
			IntPtr hWndInsertAfter,
			int X,
			int Y,
			int cx,
			int cy,
			int uFlags
			);

		/// <summary>
		/// Height in pixels kept free at the top of the screen while the taskbar is shown.
		/// </summary>
		private const int HHTASKBARHEIGHT = 26;
		private const int SHFS_HIDETASKBAR = 0x0002;
		private const int SHFS_SHOWTASKBAR = 0x0001;
		private const int SWP_NOZORDER = 0x0004;
		private const int SHFS_HIDESIPBUTTON = 0x0008;
		private const int SHFS_SHOWSIPBUTTON = 0x0004;
		private const int SHFS_HIDESTARTICON = 0x0020;
		private const int SHFS_SHOWSTARTICON = 0x0010;
		private const int SW_MINIMIZE = 6;
		private static int METHOD_BUFFERED = 0;
		private static int FILE_ANY_ACCESS = 0;
		private static int FILE_DEVICE_HAL = 0x00000101;
		/// <summary>
		/// Control code built from the device type in the high 16 bits, the access bits at bit 14,
		/// function 21 shifted left by 2, and the transfer method in the low bits.
		/// </summary>
		private static int IOCTL_HAL_GET_DEVICEID = ((FILE_DEVICE_HAL) << 16) | ((FILE_ANY_ACCESS) << 14) | ((21) << 2) | (METHOD_BUFFERED);

		[DllImport("coredll.dll", SetLastError = true)]
		static extern bool KernelIoControl(
					int dwIoControlCode,
					IntPtr lpInBuf, int nInBufSize,
					byte[] lpOutBuf, int nOutBufSize,
					ref int lpBytesReturned);
		
		/// <summary>
		/// Sizes the window from the foreground window's own current rectangle, not the screen's.
		/// For example, leaving full screen with a 320x480 window places it at y=26 with height
		/// 454.
		/// </summary>
		public static void SetFullScreen(bool isFullScreen)
		{
			
			Rectangle windowRect;
	
			IntPtr hWnd = GetForegroundWindow();
			GetWindowRect(hWnd, out windowRect);
	
			int width = windowRect.Right - windowRect.Left;
			int height = windowRect.Bottom - windowRect.Top;
	
			if (isFullScreen)
			{
				SHFullScreen(hWnd, SHFS_HIDESIPBUTTON|SHFS_HIDETASKBAR);
				// The window keeps its width and height but moves to the top-left corner, covering
				// the area the taskbar used.
				SetWindowPos(hWnd, IntPtr.Zero, 0, 0, width, height, SWP_NOZORDER);
			}
			else
			{
				// this will restore the shell and the sip button too
				SHFullScreen(hWnd, SHFS_SHOWTASKBAR|SHFS_SHOWSIPBUTTON);
				// now we must resize our window for not to overlap the taskbar
				SetWindowPos(hWnd, IntPtr.Zero, 0, HHTASKBARHEIGHT, width, height - HHTASKBARHEIGHT, SWP_NOZORDER);
			}
		}


		public static void SetStartIconVisible(bool IsVisible)
		{
			IntPtr hWnd = GetForegroundWindow();
			if(IsVisible)
				SHFullScreen(hWnd, SHFS_SHOWSTARTICON);
			else
				SHFullScreen(hWnd, SHFS_HIDESTARTICON);
		}
		public static void SetSIPIconVisible(bool IsVisible)
		{
			IntPtr hWnd = GetForegroundWindow();
			if(IsVisible)
				SHFullScreen(hWnd, SHFS_SHOWSIPBUTTON);
			else
				SHFullScreen(hWnd, SHFS_HIDESIPBUTTON);
		}

		public static void ScreenManager(bool IsStartIconShow, bool IsSIPIconShow, bool IsFullScreen)
		{
			// Full screen is applied first because SetFullScreen already shows or hides the SIP
			// button. The separate SIP setting is applied only outside full screen, so in full
			// screen the button stays hidden.
			SetFullScreen(IsFullScreen);
			SetStartIconVisible(IsStartIconShow);
			if(!IsFullScreen) SetSIPIconVisible(IsSIPIconShow);
		}

		public static string GetDeviceID() 
		{
			int OutSize = 256;
			int nBytesReturned = 0;
			byte [] pOutBuf = new Byte[OutSize];
			StringBuilder sb = new StringBuilder();

			pOutBuf[0] = 0;
			pOutBuf[1] = 1;

			KernelIoControl(
				IOCTL_HAL_GET_DEVICEID, 
				IntPtr.Zero, 
				0, 
				pOutBuf, 
				OutSize, 
				ref nBytesReturned);

			// These header fields are read from the returned buffer at byte offsets 4, 12 and 16.
			// The first is the offset of the preset ID; the other two are the sizes of the preset
			// and platform ID parts.
			int dwPresetIDOffset = BitConverter.ToInt32(pOutBuf, 4);
			int dwPresetIDSize = BitConverter.ToInt32(pOutBuf, 12);
			int dwPlatformIDSize = BitConverter.ToInt32(pOutBuf, 16);

			// Get the unique Device ID from first 16 bytes
			sb.Append(String.Format("{0:X8}{1:X4}{2:X4}{3:X4}",
										BitConverter.ToInt32(pOutBuf, dwPresetIDOffset),
										BitConverter.ToInt16(pOutBuf, dwPresetIDOffset + 4),
										BitConverter.ToInt16(pOutBuf, dwPresetIDOffset + 6),              
										BitConverter.ToInt16(pOutBuf, dwPresetIDOffset + 8)));

			// Append the platform ID bytes
			for (int idx = dwPresetIDSize; idx < (dwPresetIDSize + dwPlatformIDSize); idx++)
				sb.Append(String.Format("{0:X2}", pOutBuf[idx]));

			// The preset part gives 20 hex digits: an Int32 as 8 digits and three Int16 values as
			// 4 each. Each platform byte then adds 2 digits, so 16 platform bytes give a
			// 52-character result.
			return sb.ToString();
		}

		/// <summary>
		/// Managed mirror of the native SHELLEXECUTEEX, passed to the native call as a class, so
		/// the field order must match the native layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		private class SHELLEXECUTEEX 
		{
			public UInt32 cbSize;
			public UInt32 fMask;
			public IntPtr hwnd;
			public IntPtr lpVerb;
			public IntPtr lpFile;
			public IntPtr lpParameters;
			public IntPtr lpDirectory;
			public Int32 nShow;
			public IntPtr hInstApp;
			public IntPtr lpIDList;
			public IntPtr lpClass;
			public IntPtr hkeyClass;
			public UInt32 dwHotKey;
			public IntPtr hIcon;
			public IntPtr hProcess;
		}

		[DllImport("coredll")]
		private static extern int ShellExecuteEx(SHELLEXECUTEEX ex);

		[DllImport("coredll")]
		private static extern IntPtr LocalAlloc(int flags, int size);

		[DllImport("coredll")]
		private static extern void LocalFree(IntPtr ptr);

		
		public static void StartFile(string docname)
		{
			// Two bytes per UTF-16 character plus two for the terminator. For "a.txt" that is 12
			// bytes; 10 are copied and the last 2 are left as the string end.
			int byteCount = (docname.Length*2)+2;
			IntPtr chrs = LocalAlloc(0x0040, byteCount);
			System.Runtime.InteropServices.Marshal.Copy(Encoding.Unicode.GetBytes(docname), 0, chrs, byteCount-2);
			SHELLEXECUTEEX  ex = new SHELLEXECUTEEX();
			// 60 is the size of the struct's 15 fields at 4 bytes each on a 32-bit device.
			ex.cbSize = 60;
			ex.dwHotKey = 0;
			ex.fMask = 0;
			ex.hIcon = IntPtr.Zero;
			ex.hInstApp = IntPtr.Zero;
			ex.hProcess= IntPtr.Zero;
			ex.lpClass = IntPtr.Zero;
			ex.lpDirectory = IntPtr.Zero;
			ex.lpIDList = IntPtr.Zero;
			ex.lpParameters = IntPtr.Zero;
			ex.lpVerb = IntPtr.Zero;
			ex.nShow = 0; 
			ex.lpFile = chrs;
			// The path buffer is freed only after ShellExecuteEx returns, because lpFile points
			// into it during the call.
			ShellExecuteEx(ex);
			LocalFree(chrs);	
		}
		
		[DllImport("CoreDll")]
		public static extern bool ShowWindow(IntPtr hwnd,int nCmdShow);
		
		/// <summary>
		/// Minimizes whatever window is in the foreground when this is called.
		/// </summary>
		public static void Minimize()
		{
			IntPtr hWnd = GetForegroundWindow();                
			ShowWindow(hWnd, SW_MINIMIZE);
		}
	}
}
