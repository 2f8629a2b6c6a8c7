// Stand-in for MFC, ATL and the C runtime: objects are unmanaged blocks laid out for 32 bits (CWnd's
// HWND at +32, CArray data +4 and size +8, CArchive mode +24, CString a pointer to its text);
// dialogs and controls live in the Win32 stand-in's window table, and nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace ATL
{
	internal struct CStringT { }
	internal struct CSimpleStringT { }
	internal struct COleDateTime { }
	internal struct COleDateTimeSpan { }
}

internal struct CObject { }
internal struct CWnd { }
internal struct CDialog { }
internal struct CButton { }
internal struct CFont { }
internal struct CDC { }
internal struct CWinApp { }
internal struct CWinAppEx { }
internal struct CDataExchange { }
internal struct CArchive { }
internal struct CDumpContext { }
internal struct CRuntimeClass { }
internal struct AFX_MSGMAP { }
internal struct CPlex { }
internal struct __POSITION { }
internal struct CWindowArray { }
internal struct CPointerList { internal struct CNode { } }
internal struct CHandleList { internal struct CNode { } }
internal struct CStringList { internal struct CNode { } }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct CRect { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CSize { }

internal class CInvalidArgException : Exception { }
internal class CMemoryException : Exception { }
internal class CArchiveException : Exception { internal int m_cause; }
internal class COleException : Exception { internal int m_sc; }

internal unsafe partial class Module1
{
	internal static Dictionary<nint, Stream> ArchiveStreams = new Dictionary<nint, Stream>();
	internal static List<string> Drawn = new List<string>();
	static CRuntimeClass* dialogClass = RuntimeClass("CDialog", 0, null);
	static AFX_MSGMAP* dialogMap, appExMap;

	// operator new: zeroed memory
	internal static void* @new(uint size)
	{
		byte* block = (byte*)Marshal.AllocHGlobal((int)Math.Max(size, 1u));
		for (uint i = 0; i < size; i++)
		{
			block[i] = 0;
		}
		return block;
	}

	// operator delete
	internal static void @delete(void* block)
	{
		Marshal.FreeHGlobal((IntPtr)block);
	}

	internal static void free(void* block)
	{
		@delete(block);
	}

	// the unwind callback that frees a block whose constructor threw
	internal static void ___CxxCallUnwindDelDtor(delegate*<void*, void> pDtor, void* pThis)
	{
		pDtor(pThis);
	}

	// CRuntimeClass: class name +0, object size +4, schema +8, CreateObject +12
	internal static CRuntimeClass* RuntimeClass(string name, int size, void* create)
	{
		byte* record = (byte*)@new(28u);
		*(IntPtr*)record = Marshal.StringToHGlobalAnsi(name);
		*(int*)(record + 4) = size;
		*(int*)(record + 8) = 0xFFFF;
		*(void**)(record + 12) = create;
		return (CRuntimeClass*)record;
	}

	// CDialog's runtime class
	internal static CRuntimeClass* DialogThisClass()
	{
		return dialogClass;
	}

	// BEGIN_MESSAGE_MAP … END_MESSAGE_MAP, made once: the base map getter +0, the entries +4 (message,
	// code, first id, last id, signature, handler) ended by a zero entry
	internal static AFX_MSGMAP* MessageMap(ref AFX_MSGMAP* map, void* getBaseMap, params uint[] entries)
	{
		if (map == null)
		{
			uint* block = (uint*)@new((uint)(entries.Length + 8) * 4u);
			*(void**)block = getBaseMap;
			*(uint**)(block + 1) = block + 2;
			Marshal.Copy((int[])(object)entries, 0, (IntPtr)(block + 2), entries.Length);
			map = (AFX_MSGMAP*)block;
		}
		return map;
	}

	// CDialog::GetThisMessageMap
	internal static AFX_MSGMAP* DialogMessageMap()
	{
		return MessageMap(ref dialogMap, null);
	}

	// CWinAppEx::GetThisMessageMap
	internal static AFX_MSGMAP* AppExMessageMap()
	{
		return MessageMap(ref appExMap, null);
	}

	// AfxFindMessageEntry through the base maps, as CWnd::OnWndMsg uses it: the handler or null
	internal static void* FindMessageHandler(AFX_MSGMAP* map, uint message, uint code, uint id)
	{
		while (map != null)
		{
			for (uint* entry = *(uint**)((nint)map + 4); entry[5] != 0u; entry += 6)
			{
				if (entry[0] == message && entry[1] == code && entry[2] <= id && id <= entry[3])
				{
					return (void*)entry[5];
				}
			}
			void* getBaseMap = *(void**)map;
			map = getBaseMap == null ? null : ((delegate*<AFX_MSGMAP*>)getBaseMap)();
		}
		return null;
	}

	// CWnd::PreSubclassWindow: no default processing
	internal static void WindowPreSubclassWindow(CWnd* b)
	{
	}

	internal static void AfxThrowInvalidArgException()
	{
		throw new CInvalidArgException();
	}

	internal static void AfxThrowMemoryException()
	{
		throw new CMemoryException();
	}

	internal static void AfxThrowArchiveException(int cause, char* lpszArchiveName)
	{
		throw new CArchiveException { m_cause = cause };
	}

	internal static void AfxThrowOleException(int sc)
	{
		throw new COleException { m_sc = sc };
	}

	// CArchive over a stream; bit 0 of the mode at +24 is set when loading
	internal static CArchive* MakeArchive(Stream stream, bool loading)
	{
		CArchive* ar = (CArchive*)@new(28u);
		*(int*)((nint)ar + 24) = loading ? 1 : 0;
		ArchiveStreams[(nint)ar] = stream;
		return ar;
	}

	// CArchive::WriteCount: a WORD, or 0xFFFF and a DWORD
	internal static void ArchiveWriteCount(CArchive* b, uint dwCount)
	{
		BinaryWriter writer = new BinaryWriter(ArchiveStreams[(nint)b]);
		writer.Write((ushort)Math.Min(dwCount, 0xFFFFu));
		if (dwCount >= 0xFFFFu)
		{
			writer.Write(dwCount);
		}
	}

	// CArchive::ReadCount
	internal static uint ArchiveReadCount(CArchive* b)
	{
		BinaryReader reader = new BinaryReader(ArchiveStreams[(nint)b]);
		uint count = reader.ReadUInt16();
		return count == 0xFFFFu ? reader.ReadUInt32() : count;
	}

	// CArchive::Write
	internal static void ArchiveWrite(CArchive* b, void* lpBuf, uint nMax)
	{
		byte[] bytes = new byte[nMax];
		Marshal.Copy((IntPtr)lpBuf, bytes, 0, (int)nMax);
		ArchiveStreams[(nint)b].Write(bytes, 0, (int)nMax);
	}

	// CArchive::Read: the number of bytes read, short at the end of the stream
	internal static uint ArchiveRead(CArchive* b, void* lpBuf, uint nMax)
	{
		byte[] bytes = new byte[nMax];
		int read = ArchiveStreams[(nint)b].Read(bytes, 0, (int)nMax);
		Marshal.Copy(bytes, 0, (IntPtr)lpBuf, read);
		return (uint)read;
	}

	// CArray<CWnd*>::SetSize: a larger size than the buffer holds gets a new buffer; new elements are zero
	internal static void WindowArraySetSize(CWindowArray* b, int nNewSize, int nGrowBy)
	{
		if (nNewSize < 0)
		{
			AfxThrowInvalidArgException();
		}
		if (nGrowBy >= 0)
		{
			*(int*)((nint)b + 16) = nGrowBy;
		}
		int* data = *(int**)((nint)b + 4);
		int size = *(int*)((nint)b + 8);
		if (nNewSize > *(int*)((nint)b + 12))
		{
			int* grown = (int*)@new((uint)nNewSize * 4u);
			Buffer.MemoryCopy(data, grown, nNewSize * 4L, size * 4L);
			@delete(data);
			*(int**)((nint)b + 4) = data = grown;
			*(int*)((nint)b + 12) = nNewSize;
		}
		for (int i = size; i < nNewSize; i++)
		{
			data[i] = 0;
		}
		*(int*)((nint)b + 8) = nNewSize;
	}

	// CPlex::FreeDataChain
	internal static void PlexFreeDataChain(CPlex* b)
	{
		while (b != null)
		{
			CPlex* next = *(CPlex**)b;
			@delete(b);
			b = next;
		}
	}

	// CDC::FillSolidRect
	internal static void FillSolidRect(CDC* b, CRect rect, uint clr)
	{
		Draw(b, "fill", &rect, (int)clr);
	}

	// what a drawing call would put on the DC
	internal static void Draw(CDC* dc, string what, CRect* rect, params int[] values)
	{
		int* r = (int*)rect;
		Drawn.Add($"{(nint)dc} {what} {r[0]},{r[1]},{r[2]},{r[3]} {string.Join(",", values)}");
	}

	// CDialog::~CDialog
	internal static void DialogDestruct(CDialog* b)
	{
		DestroyWindow(*(HWND__**)((nint)b + 32));
		*(HWND__**)((nint)b + 32) = null;
	}

	// CWnd::FromHandle: the attached CWnd, or a new one attached to the handle
	internal static CWnd* WindowFromHandle(HWND__* hWnd)
	{
		if (hWnd == null)
		{
			return null;
		}
		Wnd window = Windows[(int)hWnd];
		if (window.Attached == null)
		{
			window.Attached = (CWnd*)@new(36u);
			*(HWND__**)((nint)window.Attached + 32) = hWnd;
		}
		return window.Attached;
	}

	// CDialog::Create: the dialog's window, on the one line that stands for the screen
	internal static int DialogCreate(CDialog* b, char* lpszTemplateName, CWnd* pParentWnd)
	{
		int parent = pParentWnd == null ? 0 : *(int*)((nint)pParentWnd + 32);
		HWND__* hWnd = MakeWindow(parent, 0, null);
		*(HWND__**)((nint)b + 32) = hWnd;
		Windows[(int)hWnd].Attached = (CWnd*)b;
		Console.WriteLine($"dialog {(int)lpszTemplateName} created, parent: {(parent == 0 ? "none" : Windows[parent].Title)}");
		return 1;
	}

	// CWnd::EnableWindow
	internal static int EnableWindow(CWnd* b, int bEnable)
	{
		return EnableWindow(*(HWND__**)((nint)b + 32), bEnable);
	}

	// the dialog's child control of this id (CDataExchange: saving +0, dialog +4), made on first use
	static int Control(CDataExchange* pDX, int nIDC)
	{
		int dialog = *(int*)(*(byte**)((nint)pDX + 4) + 32);
		int control = Windows.FirstOrDefault(p => p.Value.Parent == dialog && p.Value.Id == nIDC).Key;
		return control != 0 ? control : (int)MakeWindow(dialog, nIDC, null);
	}

	// the exchange: loading writes the value to the control, saving reads it back
	static string Exchange(CDataExchange* pDX, int nIDC, string value)
	{
		Wnd control = Windows[Control(pDX, nIDC)];
		if (*(int*)pDX == 0)
		{
			control.Value = value;
		}
		return control.Value;
	}

	internal static void DDX_Text(CDataExchange* pDX, int nIDC, uint* value)
	{
		*value = uint.Parse(Exchange(pDX, nIDC, (*value).ToString()));
	}

	internal static void DDX_Text(CDataExchange* pDX, int nIDC, ATL.CStringT* value)
	{
		StringAssign(value, Exchange(pDX, nIDC, new string(StringGetString((ATL.CSimpleStringT*)value))));
	}

	internal static void DDX_CBString(CDataExchange* pDX, int nIDC, ATL.CStringT* value)
	{
		DDX_Text(pDX, nIDC, value);
	}

	internal static void DDX_CBIndex(CDataExchange* pDX, int nIDC, int* index)
	{
		*index = int.Parse(Exchange(pDX, nIDC, (*index).ToString()));
	}

	// DDX_Radio: the group's choice is kept on its first button
	internal static void DDX_Radio(CDataExchange* pDX, int nIDC, int* value)
	{
		DDX_CBIndex(pDX, nIDC, value);
	}

	internal static void DDX_Check(CDataExchange* pDX, int nIDC, int* value)
	{
		Wnd control = Windows[Control(pDX, nIDC)];
		if (*(int*)pDX == 0)
		{
			control.Check = *value;
		}
		*value = control.Check;
	}

	// DDX_DateTimeCtrl: saving gives a valid date (status +8 is 0)
	internal static void DDX_DateTimeCtrl(CDataExchange* pDX, int nIDC, ATL.COleDateTime* value)
	{
		*(double*)value = double.Parse(Exchange(pDX, nIDC, (*(double*)value).ToString("R")));
		*(int*)((nint)value + 8) = 0;
	}

	// DDX_Control: attaches the CWnd to the control
	internal static void DDX_Control(CDataExchange* pDX, int nIDC, CWnd* rControl)
	{
		int control = Control(pDX, nIDC);
		*(int*)((nint)rControl + 32) = control;
		Windows[control].Attached = rControl;
	}

	// CString::operator=(LPCWSTR): a copy of the text, null when empty
	internal static void StringAssign(ATL.CStringT* b, string text)
	{
		@delete(*(void**)b);
		*(char**)b = null;
		if (!string.IsNullOrEmpty(text))
		{
			*(char**)b = (char*)@new((uint)text.Length * 2u + 2u);
			Marshal.Copy(text.ToCharArray(), 0, *(IntPtr*)b, text.Length);
		}
	}

	// CString::operator=(const CString&)
	internal static void StringAssign(ATL.CStringT* b, ATL.CStringT* src)
	{
		StringAssign(b, new string(*(char**)src));
	}

	// CString::IsEmpty
	internal static bool StringIsEmpty(ATL.CSimpleStringT* b)
	{
		return *(char**)b == null;
	}

	// CString::GetString
	internal static char* StringGetString(ATL.CSimpleStringT* b)
	{
		return *(char**)b;
	}
}
