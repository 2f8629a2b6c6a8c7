// Stand-in for the Win32 API (user32, kernel32, oleaut32, netapi32): windows are records in a table
// whose keys are the handles, with no screen; the message queue is filled only by PostMessageW.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

internal struct HWND__ { }
internal struct HICON__ { }
internal struct tagNMHDR { }
internal struct _TREEITEM { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct tagRECT { }

[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct tagMSG { }

// A window: what the calls below set on it. Tree items are windows whose parent is their parent item.
internal unsafe class Wnd
{
	internal int Parent, Id, Style, Check;
	internal bool Enabled = true;
	internal uint Font;
	internal string Title, Value;
	internal CWnd* Attached;
}

internal unsafe partial class Module1
{
	internal static Dictionary<int, Wnd> Windows = new Dictionary<int, Wnd>();
	internal static Queue<int[]> Messages = new Queue<int[]>();
	static int lastHandle;

	// CreateWindowExW, reduced to what the table records
	internal static HWND__* MakeWindow(int parent, int id, string title)
	{
		Windows[++lastHandle] = new Wnd { Parent = parent, Id = id, Title = title };
		return (HWND__*)lastHandle;
	}

	// GetWindowLongW: GWL_STYLE (-16), else GWL_ID
	internal static int GetWindowLongW(HWND__* hWnd, int nIndex)
	{
		return nIndex == -16 ? Windows[(int)hWnd].Style : Windows[(int)hWnd].Id;
	}

	// SetWindowLongW: GWL_STYLE; returns the previous style
	internal static int SetWindowLongW(HWND__* hWnd, int nIndex, int dwNewLong)
	{
		int previous = Windows[(int)hWnd].Style;
		Windows[(int)hWnd].Style = dwNewLong;
		return previous;
	}

	// EnableWindow: returns nonzero when the window was disabled
	internal static int EnableWindow(HWND__* hWnd, int bEnable)
	{
		bool wasDisabled = !Windows[(int)hWnd].Enabled;
		Windows[(int)hWnd].Enabled = bEnable != 0;
		return wasDisabled ? 1 : 0;
	}

	// SendMessageW: BM_SETCHECK, WM_SETFONT, TVM_DELETEITEM, TVM_INSERTITEMW, TVM_GETITEMW
	internal static int SendMessageW(HWND__* hWnd, uint Msg, uint wParam, int lParam)
	{
		Wnd window = Windows[(int)hWnd];
		switch (Msg)
		{
			case 241u:
				window.Check = (int)wParam;
				break;
			case 48u:
				window.Font = wParam;
				break;
			case 4353u:
				// TVI_ROOT (-65536) deletes every item of the tree.
				if (lParam == -65536)
				{
					foreach (int item in Windows.Where(p => p.Value.Parent == (int)hWnd).Select(p => p.Key).ToList())
					{
						DestroyWindow((HWND__*)item);
					}
				}
				else
				{
					DestroyWindow((HWND__*)lParam);
				}
				return 1;
			case 4402u:
				// TVINSERTSTRUCTW: parent item +0, TVITEMW +8 with its text at +24.
				int parent = *(int*)lParam == -65536 ? (int)hWnd : *(int*)lParam;
				return (int)MakeWindow(parent, 0, new string(*(char**)((nint)lParam + 24)));
			case 4414u:
				// TVITEMW: item +4, text buffer +16, its length +20.
				string text = Windows[*(int*)((nint)lParam + 4)].Title + "\0";
				Marshal.Copy(text.ToCharArray(), 0, *(IntPtr*)((nint)lParam + 16), Math.Min(text.Length, *(int*)((nint)lParam + 20)));
				return 1;
		}
		return 0;
	}

	// FindWindowW: the top-level window of exactly this title
	internal static HWND__* FindWindowW(char* lpClassName, char* lpWindowName)
	{
		string title = new string(lpWindowName);
		return (HWND__*)Windows.FirstOrDefault(p => p.Value.Parent == 0 && p.Value.Title == title).Key;
	}

	// DestroyWindow: the window and its children go
	internal static int DestroyWindow(HWND__* hWnd)
	{
		if (!Windows.Remove((int)hWnd))
		{
			return 0;
		}
		foreach (int child in Windows.Where(p => p.Value.Parent == (int)hWnd).Select(p => p.Key).ToList())
		{
			DestroyWindow((HWND__*)child);
		}
		return 1;
	}

	// PostMessageW
	internal static int PostMessageW(HWND__* hWnd, uint Msg, uint wParam, int lParam)
	{
		Messages.Enqueue(new[] { (int)hWnd, (int)Msg, (int)wParam, lParam });
		return 1;
	}

	// PeekMessageW over the whole queue; PM_REMOVE (1) takes the message out
	internal static int PeekMessageW(tagMSG* lpMsg, HWND__* hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg)
	{
		if (Messages.Count == 0)
		{
			return 0;
		}
		int[] message = (wRemoveMsg & 1u) != 0 ? Messages.Dequeue() : Messages.Peek();
		Marshal.Copy(message, 0, (IntPtr)lpMsg, 4);
		return 1;
	}

	// TranslateMessage: no keyboard, so nothing is translated
	internal static int TranslateMessage(tagMSG* lpMsg)
	{
		return 0;
	}

	// DispatchMessageW: the windows here have no window procedure
	internal static int DispatchMessageW(tagMSG* lpMsg)
	{
		return 0;
	}

	// InterlockedDecrement
	internal static int InterlockedDecrement(int* lpAddend)
	{
		return Interlocked.Decrement(ref *lpAddend);
	}

	// SysAllocString: the length in bytes at -4, the text, a terminating NUL
	internal static char* SysAllocString(char* psz)
	{
		if (psz == null)
		{
			return null;
		}
		string text = new string(psz);
		byte* block = (byte*)@new((uint)(text.Length * 2 + 6));
		*(int*)block = text.Length * 2;
		Marshal.Copy(text.ToCharArray(), 0, (IntPtr)(block + 4), text.Length);
		return (char*)(block + 4);
	}

	// SysFreeString
	internal static void SysFreeString(char* bstrString)
	{
		if (bstrString != null)
		{
			@delete((byte*)bstrString - 4);
		}
	}

	// NetServerEnum, level 100 (SERVER_INFO_100: platform +0, name +4): with SV_TYPE_DOMAIN_ENUM this
	// machine's own domain, else this host as the one server of that domain
	internal static uint NetServerEnum(char* servername, uint level, byte** bufptr, uint prefmaxlen, uint* entriesread, uint* totalentries, uint servertype, char* domain, uint* resume_handle)
	{
		string name = (servertype & 0x80000000u) != 0 ? Environment.UserDomainName
			: new string(domain) == Environment.UserDomainName ? Environment.MachineName : "";
		*entriesread = *totalentries = name.Length == 0 ? 0u : 1u;
		*bufptr = (byte*)@new(10u + (uint)name.Length * 2);
		*(int*)*bufptr = 500;
		*(char**)(*bufptr + 4) = (char*)(*bufptr + 8);
		Marshal.Copy(name.ToCharArray(), 0, (IntPtr)(*bufptr + 8), name.Length);
		return 0u;
	}

	// NetApiBufferFree
	internal static uint NetApiBufferFree(void* Buffer)
	{
		@delete(Buffer);
		return 0u;
	}
}
