/*
 * Helpers for an MFC/BCG dialog application, reaching object fields by fixed byte offsets from the
 * object pointer. It covers window, rect and button wrappers, archive serialization of pointer
 * arrays, list clearing, visual-theme selection, restart-manager flag tests and reference-counted
 * _bstr_t data. The rest wires several dialogs' data exchange to their controls. In those dialogs,
 * a radio value set by a click handler drives which controls the matching update method enables.
 * Dates are compared in a form where negative OLE dates order correctly.
 */
using System;

internal unsafe partial class Module1
{
	internal static CRuntimeClass* GetMessageBoxRuntimeClass()
	{
		return DialogThisClass();
	}

	internal static AFX_MSGMAP* GetMessageBoxMessageMap(CSysazoMessageBox* b)
	{
		return MessageBoxMessageMap();
	}

	internal static void MessageBoxPreSubclassWindow(CSysazoMessageBox* b)
	{
		int style = GetWindowLongW(*(HWND__**)((nint)b + 32), -16);
		SetWindowLongW(*(HWND__**)((nint)b + 32), -16, style);
		WindowPreSubclassWindow((CWnd*)b);
	}

	internal static CWnd** WindowArrayElementAt(CWindowArray* b, int nIndex)
	{
		// The element count is read at +8 and the data pointer at +4; elements are 4 bytes wide,
		// so index 3 yields data + 12.
		if (nIndex >= 0 && nIndex < *(int*)((nint)b + 8))
		{
			return (CWnd**)(*(byte**)((nint)b + 4) + nIndex * 4);
		}
		// The throw does not return, so the null after it is never handed to a caller.
		AfxThrowInvalidArgException();
		return null;
	}

	internal static void EnableControl(CWnd* b)
	{
		EnableWindow(*(HWND__**)((nint)b + 32), 1);
	}

	internal static void DisableControl(CWnd* b)
	{
		EnableWindow(*(HWND__**)((nint)b + 32), 0);
	}

	internal static void WindowDoDataExchange(CWnd* b, CDataExchange* pDX)
	{
	}

	/// <summary>
	/// Grows the rect outward: left and top move by minus, right and bottom by plus. For example,
	/// (10,10,50,50) inflated by (2,3,4,5) becomes (8,7,54,55).
	/// </summary>
	internal static void InflateRect(CRect* b, tagRECT* lpRect)
	{
		*(int*)b = *(int*)b - *(int*)lpRect;
		*(int*)((nint)b + 4) = *(int*)((nint)b + 4) - *(int*)((nint)lpRect + 4);
		*(int*)((nint)b + 8) = *(int*)((nint)b + 8) + *(int*)((nint)lpRect + 8);
		*(int*)((nint)b + 12) = *(int*)((nint)b + 12) + *(int*)((nint)lpRect + 12);
	}

	internal static void SetCheck(CButton* b, int nCheck)
	{
		// The check state is passed as wParam of the message sent to the handle at +32.
		SendMessageW(*(HWND__**)((nint)b + 32), 241u, (uint)nCheck, 0);
	}

	internal static void SetFont(CWnd* b, CFont* pFont, int bRedraw)
	{
		// The font handle is read at +4 of the CFont; a null font sends 0, which leaves no font
		// handle in the message.
		uint font = (pFont == null) ? 0u : *(uint*)((nint)pFont + 4);
		SendMessageW(*(HWND__**)((nint)b + 32), 48u, font, bRedraw);
	}

	internal static int RectHeight(CRect* b)
	{
		// Bottom (+12) minus top (+4); for (8,7,54,55) this gives 48, and RectWidth gives 54 - 8 =
		// 46.
		return *(int*)((nint)b + 12) - *(int*)((nint)b + 4);
	}

	internal static int RectWidth(CRect* b)
	{
		return *(int*)((nint)b + 8) - *(int*)b;
	}

	/// <summary>
	/// Mirrors InflateRect: left and top grow and right and bottom shrink, so (8,7,54,55) deflated
	/// by (2,3,4,5) returns to (10,10,50,50).
	/// </summary>
	internal static void DeflateRect(CRect* b, tagRECT* lpRect)
	{
		*(int*)b = *(int*)b + *(int*)lpRect;
		*(int*)((nint)b + 4) = *(int*)((nint)b + 4) + *(int*)((nint)lpRect + 4);
		*(int*)((nint)b + 8) = *(int*)((nint)b + 8) - *(int*)((nint)lpRect + 8);
		*(int*)((nint)b + 12) = *(int*)((nint)b + 12) - *(int*)((nint)lpRect + 12);
	}

	/// <summary>
	/// Fields are laid out left, top, right, bottom at offsets 0, 4, 8 and 12, the layout every
	/// rect helper here relies on.
	/// </summary>
	internal static CRect* RectConstruct(CRect* p, int l, int t, int r, int b)
	{
		*(int*)p = l;
		*(int*)((nint)p + 4) = t;
		*(int*)((nint)p + 8) = r;
		*(int*)((nint)p + 12) = b;
		return p;
	}

	internal static CSize* SizeConstruct(CSize* b, int initCX, int initCY)
	{
		*(int*)b = initCX;
		*(int*)((nint)b + 4) = initCY;
		return b;
	}

	internal static void SerializeWindowElements(CArchive* ar, CWnd** pElements, int nCount)
	{
		// A null buffer is accepted only when there are no elements; with nCount 0 both loops are
		// skipped.
		if (nCount != 0 && pElements == null)
		{
			AfxThrowInvalidArgException();
		}
		// Bit 0 of the archive flags at +24 selects the direction. When it is clear, the elements
		// are written with ArchiveWrite. When it is set, they are read with ArchiveRead.
		if ((*(int*)((nint)ar + 24) & 1) == 0)
		{
			uint remaining = (uint)nCount;
			CWnd** current = pElements;
			while (remaining > 0u)
			{
				// Chunks are capped at 536870911 elements, so chunk * 4 is at most 2147483644.
				// That keeps the byte count in uint and the (int) cast in the pointer advance from
				// overflowing.
				uint chunk = (remaining >= 536870911u) ? 536870911u : remaining;
				ArchiveWrite(ar, current, chunk * 4u);
				remaining -= chunk;
				current = (CWnd**)((nint)current + (int)(chunk * 4u));
			}
		}
		else
		{
			uint remaining = (uint)nCount;
			CWnd** current = pElements;
			while (remaining > 0u)
			{
				uint chunk = (remaining >= 536870911u) ? 536870911u : remaining;
				uint bytes = chunk * 4u;
				// A short read means the archive ended early; the archive exception is raised with
				// code 3 and the loop stops.
				if (ArchiveRead(ar, current, bytes) != bytes)
				{
					AfxThrowArchiveException(3, null);
					break;
				}
				remaining -= chunk;
				current = (CWnd**)((nint)current + (int)(chunk * 4u));
			}
		}
	}

	internal static void SerializeWindowArray(CWindowArray* b, CArchive* ar)
	{
		// When storing, the element count is written first. When loading, the count is read and
		// the array is resized to it (WindowArraySetSize) before the elements are filled in. The loading order
		// must mirror the storing order.
		if ((*(int*)((nint)ar + 24) & 1) == 0)
		{
			ArchiveWriteCount(ar, (uint)*(int*)((nint)b + 8));
		}
		else
		{
			WindowArraySetSize(b, (int)ArchiveReadCount(ar), -1);
		}
		// The data pointer and count are read only after WindowArraySetSize, so on loading the
		// elements are read into the resized buffer.
		SerializeWindowElements(ar, *(CWnd***)((nint)b + 4), *(int*)((nint)b + 8));
	}

	internal static void ObjectDestruct(CObject* b)
	{
	}

	internal static void DeleteAllocation(void* p)
	{
		@delete(p);
	}

	internal static void ObjectSerialize(CObject* b, CArchive* ar)
	{
	}

	internal static void ObjectAssertValid(CObject* b)
	{
	}

	internal static void ObjectDump(CObject* b, CDumpContext* dc)
	{
	}

	internal static uint VisualManagerGetCaptionColor(CSysazoVisualManager* b, int bActive)
	{
		return 0u;
	}

	internal static CObject* CreateVisualManager()
	{
		// 1232 bytes are reserved for the manager before its constructor runs.
		CSysazoVisualManager* memory = (CSysazoVisualManager*)@new(1232u);
		bool constructed = false;
		CSysazoVisualManager* result;
		try
		{
			result = (memory != null) ? VisualManagerConstruct(memory) : null;
			constructed = true;
		}
		finally
		{
			// The allocation is released through the unwind helper only when the constructor
			// threw. A null allocation skips construction and returns null.
			if (!constructed)
			{
				___CxxCallUnwindDelDtor(&DeleteAllocation, memory);
			}
		}
		return (CObject*)result;
	}

	internal static CRuntimeClass* GetVisualManagerRuntimeClass()
	{
		return VisualManagerThisClass();
	}

	internal static int VisualManagerGetToolTipParams(CSysazoVisualManager* b, CBCGPToolTipParams* @params, uint nType)
	{
		*(int*)((nint)@params + 40) = 0;
		return 1;
	}

	internal static void VisualManagerDrawHeaderCtrlBorder(CSysazoVisualManager* b, CBCGPHeaderCtrl* pCtrl, CDC* pDC, CRect* rect, int bIsPressed, int bIsHighlighted)
	{
		// Header borders are drawn by the VS2012 manager, while grid header items just below use
		// the 2013 manager.
		VisualManagerVS2012DrawHeaderCtrlBorder((CBCGPVisualManagerVS2012*)b, pCtrl, pDC, rect, bIsPressed, bIsHighlighted);
	}

	internal static int VisualManagerDrawGridHeaderItem(CSysazoVisualManager* b, CBCGPGridCtrl* pCtrl, CDC* pDC, CRect rect, int bPressed)
	{
		return VisualManager2013DrawGridHeaderItem((CBCGPVisualManager2013*)b, pCtrl, pDC, rect, bPressed);
	}

	internal static int VisualManagerIsOwnerDrawCaption(CSysazoVisualManager* b)
	{
		return 0;
	}

	internal static void SerializeButtonElements(CArchive* ar, CBCGPButton** pElements, int nCount)
	{
		if (nCount != 0 && pElements == null)
		{
			AfxThrowInvalidArgException();
		}
		if ((*(int*)((nint)ar + 24) & 1) == 0)
		{
			uint remaining = (uint)nCount;
			CBCGPButton** current = pElements;
			while (remaining > 0u)
			{
				uint chunk = (remaining >= 536870911u) ? 536870911u : remaining;
				ArchiveWrite(ar, current, chunk * 4u);
				remaining -= chunk;
				current = (CBCGPButton**)((nint)current + (int)(chunk * 4u));
			}
		}
		else
		{
			uint remaining = (uint)nCount;
			CBCGPButton** current = pElements;
			while (remaining > 0u)
			{
				uint chunk = (remaining >= 536870911u) ? 536870911u : remaining;
				uint bytes = chunk * 4u;
				if (ArchiveRead(ar, current, bytes) != bytes)
				{
					AfxThrowArchiveException(3, null);
					break;
				}
				remaining -= chunk;
				current = (CBCGPButton**)((nint)current + (int)(chunk * 4u));
			}
		}
	}

	internal static void PointerListRemoveAll(CPointerList* b)
	{
		CPointerList.CNode* node = *(CPointerList.CNode**)((nint)b + 4);
		while (node != null)
		{
			node = *(CPointerList.CNode**)node;
		}
		*(int*)((nint)b + 12) = 0;
		*(int*)((nint)b + 16) = 0;
		*(int*)((nint)b + 8) = 0;
		*(int*)((nint)b + 4) = 0;
		PlexFreeDataChain(*(CPlex**)((nint)b + 20));
		*(int*)((nint)b + 20) = 0;
	}

	internal static AFX_MSGMAP* GetAppMessageMap(CArchiveImportManagerApp* b)
	{
		return AppMessageMap();
	}

	internal static void AppFillSheetBackground(CArchiveImportManagerApp* b, CDC* pDCSheet, CRect rectSheetClient, uint refColor)
	{
		FillSolidRect(pDCSheet, rectSheetClient, refColor);
	}

	internal static int SetVisualTheme(uint uiThemeId)
	{
		// Ids 210 to 214 each install a fixed manager class and return. For example, 216 picks the
		// Obsidian Black 2007 style and then installs this program's manager.
		switch (uiThemeId)
		{
			case 210u:
				VisualManagerSetDefaultManager(ManagerClassOfTheme210());
				break;
			case 211u:
				VisualManagerSetDefaultManager(ManagerClassOfTheme211());
				break;
			case 212u:
				VisualManagerSetDefaultManager(ManagerClassOfTheme212());
				break;
			case 213u:
				VisualManagerSetDefaultManager(ManagerClassOfTheme213());
				break;
			case 214u:
				VisualManagerSetDefaultManager(ManagerClassOfTheme214());
				break;
			default:
				// The 2007 and 2013 style ids first choose a style. Then every id in the default
				// path, including unknown ones, installs the program's own manager with smart docking.
				switch (uiThemeId)
				{
					case 215u:
						VisualManager2007SetStyle(CBCGPVisualManager2007.Style.VS2007_LunaBlue, 0);
						break;
					case 216u:
						VisualManager2007SetStyle(CBCGPVisualManager2007.Style.VS2007_ObsidianBlack, 0);
						break;
					case 217u:
						VisualManager2007SetStyle(CBCGPVisualManager2007.Style.VS2007_Silver, 0);
						break;
					case 218u:
						VisualManager2007SetStyle(CBCGPVisualManager2007.Style.VS2007_Aqua, 0);
						break;
					case 219u:
						VisualManager2013SetStyle(CBCGPVisualManager2013.Style.Office2013_White);
						break;
					case 220u:
						VisualManager2013SetStyle(CBCGPVisualManager2013.Style.Office2013_Gray);
						break;
					case 221u:
						VisualManager2013SetStyle(CBCGPVisualManager2013.Style.Office2013_DarkGray);
						break;
				}
				VisualManagerSetDefaultManager(VisualManagerThisClass());
				DockManagerSetDockMode(BCGP_DOCK_TYPE.BCGP_DT_SMART, BCGP_SMARTDOCK_THEME.BCGP_SDT_DEFAULT);
				break;
		}
		// Every id, known or not, reports success.
		return 1;
	}

	internal static HWND__** HandleListGetTail(CHandleList* b)
	{
		// The tail node pointer sits at +8; an empty list throws instead of returning.
		byte* tail = *(byte**)((nint)b + 8);
		if (tail == null)
		{
			AfxThrowInvalidArgException();
		}
		// The handle is stored 8 bytes into the node, so the caller gets its address and can
		// change it in place.
		return (HWND__**)(tail + 8);
	}

	internal static void AppPreLoadState(CWinAppEx* b)
	{
	}

	internal static void AppLoadCustomState(CWinAppEx* b)
	{
	}

	internal static void AppSaveCustomState(CWinAppEx* b)
	{
	}

	internal static void AppOnClosingMainFrame(CWinAppEx* b)
	{
	}

	internal static int AppOnWorkspaceIdle(CWinAppEx* b, CWnd* pWnd)
	{
		return 0;
	}

	internal static uint GetApplicationRecoveryPingInterval(CWinApp* b)
	{
		// A fixed ping interval of 5000 is reported, with no recovery parameter and no restart
		// flags.
		return 5000u;
	}

	internal static void* GetApplicationRecoveryParameter(CWinApp* b)
	{
		return null;
	}

	internal static uint GetApplicationRestartFlags(CWinApp* b)
	{
		return 0u;
	}

	internal static int RestoreAutosavedFilesAtRestart(CWinApp* b)
	{
		// These tests return the masked bit, not 1. With flags 0x30 this returns 32 and
		// ReopenPreviousFilesAtRestart returns 16, so callers must test for non-zero.
		return *(int*)((nint)b + 172) & 32;
	}

	internal static int ReopenPreviousFilesAtRestart(CWinApp* b)
	{
		return *(int*)((nint)b + 172) & 16;
	}

	internal static int SupportsAutosaveAtInterval(CWinApp* b)
	{
		return *(int*)((nint)b + 172) & 8;
	}

	internal static int SupportsAutosaveAtRestart(CWinApp* b)
	{
		return *(int*)((nint)b + 172) & 4;
	}

	internal static int SupportsApplicationRecovery(CWinApp* b)
	{
		return *(int*)((nint)b + 172) & 2;
	}

	internal static int SupportsRestartManager(CWinApp* b)
	{
		return *(int*)((nint)b + 172) & 1;
	}

	internal static _bstr_t* BstrConstruct(_bstr_t* b, sbyte* s)
	{
		// Data_t is 12 bytes: the wide BSTR at +0, a narrow copy at +4 (null until needed) and a
		// reference count at +8 that starts at 1.
		_bstr_t.Data_t* data = (_bstr_t.Data_t*)@new(12u);
		bool completed = false;
		_bstr_t.Data_t* result;
		try
		{
			if (data != null)
			{
				*(int*)((nint)data + 4) = 0;
				*(int*)((nint)data + 8) = 1;
				*(void**)data = ConvertStringToBSTR(s);
				result = data;
			}
			else
			{
				result = null;
			}
			completed = true;
		}
		finally
		{
			// If the conversion throws, the half-built block is deleted so the exception leaves
			// nothing allocated.
			if (!completed)
			{
				@delete(data);
			}
		}
		*(_bstr_t.Data_t**)b = result;
		if (result == null)
		{
			// A failed allocation leaves b holding null and raises the same HRESULT that
			// ThrowOleError turns into a memory exception.
			_com_issue_error(-2147024882);
		}
		return b;
	}

	internal static _bstr_t* BstrConstruct(_bstr_t* b, char* s)
	{
		_bstr_t.Data_t* data = (_bstr_t.Data_t*)@new(12u);
		bool completed = false;
		_bstr_t.Data_t* result;
		try
		{
			if (data != null)
			{
				*(int*)((nint)data + 4) = 0;
				*(int*)((nint)data + 8) = 1;
				char* bstr = SysAllocString(s);
				*(char**)data = bstr;
				// A null source legitimately yields a null BSTR; only a null result for a non-null
				// source counts as an allocation failure.
				if (bstr == null && s != null)
				{
					_com_issue_error(-2147024882);
				}
				result = data;
			}
			else
			{
				result = null;
			}
			completed = true;
		}
		finally
		{
			if (!completed)
			{
				@delete(data);
			}
		}
		*(_bstr_t.Data_t**)b = result;
		if (result == null)
		{
			_com_issue_error(-2147024882);
		}
		return b;
	}

	internal static _bstr_t* BstrAppend(_bstr_t* b, _bstr_t* s)
	{
		_bstr_t.Data_t* combined;
		_bstr_t.Data_t* memory = (_bstr_t.Data_t*)@new(12u);
		bool completed = false;
		try
		{
			// The combined data is built from both strings before the old data is released,
			// because the old data is one of its sources.
			combined = (memory != null) ? BstrDataConstruct(memory, b, s) : null;
			completed = true;
		}
		finally
		{
			if (!completed)
			{
				@delete(memory);
			}
		}
		if (combined == null)
		{
			_com_issue_error(-2147024882);
		}
		_bstr_t.Data_t* previous = *(_bstr_t.Data_t**)b;
		if (previous != null)
		{
			// Releasing drops this object's reference; the data is freed only if no other _bstr_t
			// still shares it.
			BstrDataRelease(previous);
			*(_bstr_t.Data_t**)b = null;
		}
		*(_bstr_t.Data_t**)b = combined;
		return b;
	}

	internal static void BstrDataFree(_bstr_t.Data_t* b)
	{
		// Both representations are freed and their slots nulled, so a second free finds nothing to
		// release.
		char* wide = *(char**)b;
		if (wide != null)
		{
			SysFreeString(wide);
			*(char**)b = null;
		}
		sbyte* narrow = *(sbyte**)((nint)b + 4);
		if (narrow != null)
		{
			free(narrow);
			*(sbyte**)((nint)b + 4) = null;
		}
	}

	internal static uint BstrDataRelease(_bstr_t.Data_t* b)
	{
		// The decrement is interlocked so copies sharing the data on other threads cannot both see
		// zero. The returned count is the value after decrementing.
		uint count = (uint)InterlockedDecrement((int*)((nint)b + 8));
		if (count == 0u && b != null)
		{
			BstrDataFree(b);
			@delete(b);
		}
		return count;
	}

	internal static void BstrFree(_bstr_t* b)
	{
		// The slot is nulled after release so a later free or assignment cannot release the same
		// data twice.
		_bstr_t.Data_t* data = *(_bstr_t.Data_t**)b;
		if (data != null)
		{
			BstrDataRelease(data);
			*(_bstr_t.Data_t**)b = null;
		}
	}

	internal static void SerializeHandleElements(CArchive* ar, HWND__** pElements, int nCount)
	{
		// Same chunked scheme as SerializeWindowElements, applied to window handles.
		if (nCount != 0 && pElements == null)
		{
			AfxThrowInvalidArgException();
		}
		if ((*(int*)((nint)ar + 24) & 1) == 0)
		{
			uint remaining = (uint)nCount;
			HWND__** current = pElements;
			while (remaining > 0u)
			{
				uint chunk = (remaining >= 536870911u) ? 536870911u : remaining;
				ArchiveWrite(ar, current, chunk * 4u);
				remaining -= chunk;
				current = (HWND__**)((nint)current + (int)(chunk * 4u));
			}
		}
		else
		{
			uint remaining = (uint)nCount;
			HWND__** current = pElements;
			while (remaining > 0u)
			{
				uint chunk = (remaining >= 536870911u) ? 536870911u : remaining;
				uint bytes = chunk * 4u;
				if (ArchiveRead(ar, current, bytes) != bytes)
				{
					AfxThrowArchiveException(3, null);
					break;
				}
				remaining -= chunk;
				current = (HWND__**)((nint)current + (int)(chunk * 4u));
			}
		}
	}

	internal static void HandleListRemoveAll(CHandleList* b)
	{
		// The node walk does not free anything. The count (+12), free list (+16), tail (+8) and
		// head (+4) are zeroed, then the block chain at +20 is freed in one call.
		CHandleList.CNode* node = *(CHandleList.CNode**)((nint)b + 4);
		while (node != null)
		{
			node = *(CHandleList.CNode**)node;
		}
		*(int*)((nint)b + 12) = 0;
		*(int*)((nint)b + 16) = 0;
		*(int*)((nint)b + 8) = 0;
		*(int*)((nint)b + 4) = 0;
		PlexFreeDataChain(*(CPlex**)((nint)b + 20));
		*(int*)((nint)b + 20) = 0;
	}

	internal static void AboutDialogDestruct(CAboutDlg* b)
	{
		DialogDestruct((CDialog*)b);
	}

	internal static void AboutDialogDoDataExchange(CAboutDlg* b, CDataExchange* pDX)
	{
	}

	internal static void MainDialogDoDataExchange(CArchiveImportManagerDlg* b, CDataExchange* pDX)
	{
	}

	internal static AFX_MSGMAP* MainDialogGetMessageMap(CArchiveImportManagerDlg* b)
	{
		return MainDialogMessageMap();
	}

	internal static HICON__* MainDialogGetIcon(CArchiveImportManagerDlg* b)
	{
		return *(HICON__**)((nint)b + 484);
	}

	internal static void MainDialogSetCommandLineInfo(CArchiveImportManagerDlg* b, SCommandLineInfo* objCommandLineInfo)
	{
		*(int*)((nint)b + 488) = *(int*)objCommandLineInfo;
		// Fields are copied in the layout order of the command-line info: an int at +0, then
		// strings at +4 and +8, an int at +12 and a string at +16.
		StringAssign((ATL.CStringT*)((nint)b + 492), (ATL.CStringT*)((nint)objCommandLineInfo + 4));
		ATL.CStringT* parentTitle = (ATL.CStringT*)((nint)b + 500);
		StringAssign(parentTitle, (ATL.CStringT*)((nint)objCommandLineInfo + 8));
		// The parent window is looked up by exact title with any class. With an empty title the
		// pointer at +504 keeps its earlier value.
		if (!StringIsEmpty((ATL.CSimpleStringT*)parentTitle))
		{
			*(void**)((nint)b + 504) = WindowFromHandle(FindWindowW(null, StringGetString((ATL.CSimpleStringT*)parentTitle)));
		}
		*(int*)((nint)b + 508) = *(int*)((nint)objCommandLineInfo + 12);
		StringAssign((ATL.CStringT*)((nint)b + 512), (ATL.CStringT*)((nint)objCommandLineInfo + 16));
	}

	internal static int DialogCreate(CDialog* b, uint nIDTemplate, CWnd* pParentWnd)
	{
		// The id is cut to 16 bits and passed as a pointer value, the resource-id form of a
		// template name. Id 102 becomes pointer 102, while ids above 65535 lose their high bits.
		return DialogCreate(b, (char*)(ushort)nIDTemplate, pParentWnd);
	}

	internal static ATL.CStringT* StringListGetNext(CStringList* b, __POSITION** rPosition)
	{
		// A null position means iteration has ended, and asking for another element throws.
		CStringList.CNode* node = *(CStringList.CNode**)rPosition;
		if (node == null)
		{
			AfxThrowInvalidArgException();
		}
		*rPosition = *(__POSITION**)node;
		// The position moves to the next node stored at +0, and the string returned is the one
		// held 8 bytes into the current node.
		return (ATL.CStringT*)((nint)node + 8);
	}

	internal static void ThrowOleError(int hr)
	{
		// The out-of-memory HRESULT becomes a memory exception, which does not return; any other
		// code becomes an OLE exception.
		if (hr == -2147024882)
		{
			AfxThrowMemoryException();
		}
		AfxThrowOleException(hr);
	}

	internal static CRuntimeClass* GetArchiveDataDialogRuntimeClass()
	{
		return DialogThisClass();
	}

	internal static void ArchiveDataDialogDoDataExchange(CDlgArchiveData* b, CDataExchange* pDX)
	{
		// The radio groups starting at 1000 and 1008 fill +516 and +520, the values the period and
		// scope update methods read. The control members bound further down are the windows those
		// methods enable.
		DDX_Radio(pDX, 1000, (int*)((nint)b + 516));
		DDX_Radio(pDX, 1008, (int*)((nint)b + 520));
		DDX_DateTimeCtrl(pDX, 1002, (ATL.COleDateTime*)((nint)b + 524));
		DDX_DateTimeCtrl(pDX, 1003, (ATL.COleDateTime*)((nint)b + 536));
		DDX_Text(pDX, 1004, (uint*)((nint)b + 548));
		DDX_CBIndex(pDX, 1005, (int*)((nint)b + 552));
		DDX_Text(pDX, 1006, (ATL.CStringT*)((nint)b + 556));
		DDX_Text(pDX, 1010, (ATL.CStringT*)((nint)b + 560));
		DDX_Text(pDX, 1011, (ATL.CStringT*)((nint)b + 564));
		DDX_CBString(pDX, 1012, (ATL.CStringT*)((nint)b + 568));
		DDX_Check(pDX, 1013, (int*)((nint)b + 572));
		DDX_Control(pDX, 1002, (CWnd*)((nint)b + 576));
		DDX_Control(pDX, 1003, (CWnd*)((nint)b + 692));
		DDX_Control(pDX, 1004, (CWnd*)((nint)b + 808));
		DDX_Control(pDX, 1005, (CWnd*)((nint)b + 1976));
		DDX_Control(pDX, 1006, (CWnd*)((nint)b + 3320));
		DDX_Control(pDX, 1010, (CWnd*)((nint)b + 4488));
		DDX_Control(pDX, 1011, (CWnd*)((nint)b + 5656));
		DDX_Control(pDX, 1012, (CWnd*)((nint)b + 6824));
		DDX_Control(pDX, 4, (CWnd*)((nint)b + 8168));
	}

	internal static AFX_MSGMAP* ArchiveDataDialogGetMessageMap(CDlgArchiveData* b)
	{
		return ArchiveDataDialogMessageMap();
	}

	internal static void ArchiveDataDialogUpdatePeriodControls(CDlgArchiveData* b)
	{
		// Value 0 enables the date controls 1002 and 1003 (+576, +692) and disables controls 1004
		// and 1005 (+808, +1976); any other value swaps them.
		if (*(int*)((nint)b + 516) == 0)
		{
			EnableWindow((CWnd*)((nint)b + 576), 1);
			EnableWindow((CWnd*)((nint)b + 692), 1);
			EnableWindow((CWnd*)((nint)b + 808), 0);
			EnableWindow((CWnd*)((nint)b + 1976), 0);
		}
		else
		{
			EnableWindow((CWnd*)((nint)b + 576), 0);
			EnableWindow((CWnd*)((nint)b + 692), 0);
			EnableWindow((CWnd*)((nint)b + 808), 1);
			EnableWindow((CWnd*)((nint)b + 1976), 1);
		}
	}

	internal static void ArchiveDataDialogUpdateScopeControls(CDlgArchiveData* b)
	{
		// Value 0 disables the edit controls 1010 and 1011 (+4488, +5656); any other value enables
		// them.
		if (*(int*)((nint)b + 520) == 0)
		{
			EnableWindow((CWnd*)((nint)b + 4488), 0);
			EnableWindow((CWnd*)((nint)b + 5656), 0);
		}
		else
		{
			EnableWindow((CWnd*)((nint)b + 4488), 1);
			EnableWindow((CWnd*)((nint)b + 5656), 1);
		}
	}

	internal static void ArchiveDataDialogOnFirstPeriodOption(CDlgArchiveData* b)
	{
		*(int*)((nint)b + 516) = 0;
		ArchiveDataDialogUpdatePeriodControls(b);
	}

	internal static void ArchiveDataDialogOnSecondPeriodOption(CDlgArchiveData* b)
	{
		*(int*)((nint)b + 516) = 1;
		ArchiveDataDialogUpdatePeriodControls(b);
	}

	internal static void ArchiveDataDialogOnFirstScopeOption(CDlgArchiveData* b)
	{
		*(int*)((nint)b + 520) = 0;
		ArchiveDataDialogUpdateScopeControls(b);
	}

	internal static void ArchiveDataDialogOnSecondScopeOption(CDlgArchiveData* b)
	{
		*(int*)((nint)b + 520) = 1;
		ArchiveDataDialogUpdateScopeControls(b);
	}

	internal static void ArchiveDataDialogSetScheduleData(CDlgArchiveData* b, SArchiveScheduleData* pArchiveScheduleData)
	{
		// The eight strings and the int are copied from the schedule data into the dialog before
		// it shows them.
		StringAssign((ATL.CStringT*)((nint)b + 492), (ATL.CStringT*)((nint)pArchiveScheduleData + 16));
		StringAssign((ATL.CStringT*)((nint)b + 496), (ATL.CStringT*)pArchiveScheduleData);
		*(int*)((nint)b + 500) = *(int*)((nint)pArchiveScheduleData + 4);
		StringAssign((ATL.CStringT*)((nint)b + 504), (ATL.CStringT*)((nint)pArchiveScheduleData + 8));
		StringAssign((ATL.CStringT*)((nint)b + 508), (ATL.CStringT*)((nint)pArchiveScheduleData + 12));
		StringAssign((ATL.CStringT*)((nint)b + 512), (ATL.CStringT*)((nint)pArchiveScheduleData + 52));
		StringAssign((ATL.CStringT*)((nint)b + 10964), (ATL.CStringT*)((nint)pArchiveScheduleData + 56));
		StringAssign((ATL.CStringT*)((nint)b + 10968), (ATL.CStringT*)((nint)pArchiveScheduleData + 60));
	}

	internal static bool ArchiveDataDialogHasResult(CDlgArchiveData* b)
	{
		// A non-zero byte at +10980 means the dialog produced a result.
		return *(byte*)((nint)b + 10980) != 0;
	}

	internal static bool DateIsEarlier(ATL.COleDateTime* b, ATL.COleDateTime* date)
	{
		// Both dates must have status 0; if either does not, the result is false, not an ordering.
		if (*(int*)((nint)b + 8) == 0 && *(int*)((nint)date + 8) == 0)
		{
			double left = *(double*)b;
			double leftValue;
			// Values above minus half a second (5.787e-6 of a day) are compared as they are. More
			// negative values are mirrored around their day as 2 * ceiling - value. For example,
			// -1.25 becomes -0.75 and -1.5 becomes -0.5, so the later time of that day still
			// compares as larger.
			if (left > -5.787037037037037e-06)
			{
				leftValue = left;
			}
			else
			{
				double ceiling = Math.Ceiling(left);
				leftValue = ceiling - (left - ceiling);
			}
			double right = *(double*)date;
			double rightValue;
			if (right > -5.787037037037037e-06)
			{
				rightValue = right;
			}
			else
			{
				double ceiling = Math.Ceiling(right);
				rightValue = ceiling - (right - ceiling);
			}
			return leftValue < rightValue;
		}
		return false;
	}

	internal static CRuntimeClass* GetEnumerateServersDialogRuntimeClass()
	{
		return DialogThisClass();
	}

	internal static void EnumerateServersDialogDoDataExchange(CDlgEnumerateServers* b, CDataExchange* pDX)
	{
		DDX_Control(pDX, 1001, (CWnd*)((nint)b + 484));
		DDX_Radio(pDX, 1002, (int*)((nint)b + 608));
	}

	internal static AFX_MSGMAP* EnumerateServersDialogGetMessageMap(CDlgEnumerateServers* b)
	{
		return EnumerateServersDialogMessageMap();
	}

	internal static void EnumerateServersDialogOnFirstOption(CDlgEnumerateServers* b)
	{
		// Both handlers send the same message to the control handle at +516 before storing the
		// chosen option at +608.
		SendMessageW(*(HWND__**)((nint)b + 516), 4353u, 0u, -65536);
		*(int*)((nint)b + 608) = 0;
	}

	internal static void EnumerateServersDialogOnSecondOption(CDlgEnumerateServers* b)
	{
		SendMessageW(*(HWND__**)((nint)b + 516), 4353u, 0u, -65536);
		*(int*)((nint)b + 608) = 1;
	}

	internal static void EnumerateServersDialogOnItemExpanding(CDlgEnumerateServers* b, tagNMHDR* pNMHDR, int* pResult)
	{
		// Pending messages are processed first, so the UI keeps responding while children are
		// filled.
		MessageLoop();
		// Only action 2 in the notification (+12) fills children of the item at +60. The flag at
		// +616 or +617 is cleared depending on whether the item is the root stored at +600.
		if (2 == *(int*)((nint)pNMHDR + 12))
		{
			_TREEITEM* item = *(_TREEITEM**)((nint)pNMHDR + 60);
			EnumerateServersDialogFillChildren(b, item);
			if (item == *(_TREEITEM**)((nint)b + 600))
			{
				*(sbyte*)((nint)b + 616) = 0;
			}
			else
			{
				*(sbyte*)((nint)b + 617) = 0;
			}
		}
		*pResult = 0;
	}

	internal static CRuntimeClass* GetImportDataDialogRuntimeClass()
	{
		return DialogThisClass();
	}

	internal static void ImportDataDialogDoDataExchange(CDlgImportData* b, CDataExchange* pDX)
	{
		// The radio at 1021 fills +484, which ImportDataDialogUpdateControls reads to enable the
		// 1023 and 1024 controls at +1936 and +3104.
		DDX_Radio(pDX, 1021, (int*)((nint)b + 484));
		DDX_DateTimeCtrl(pDX, 1026, (ATL.COleDateTime*)((nint)b + 488));
		DDX_DateTimeCtrl(pDX, 1027, (ATL.COleDateTime*)((nint)b + 500));
		DDX_Text(pDX, 1019, (ATL.CStringT*)((nint)b + 512));
		DDX_Text(pDX, 1023, (ATL.CStringT*)((nint)b + 516));
		DDX_Text(pDX, 1024, (ATL.CStringT*)((nint)b + 520));
		DDX_CBString(pDX, 1025, (ATL.CStringT*)((nint)b + 524));
		DDX_Text(pDX, 1018, (ATL.CStringT*)((nint)b + 528));
		DDX_Control(pDX, 1026, (CWnd*)((nint)b + 532));
		DDX_Control(pDX, 1027, (CWnd*)((nint)b + 648));
		DDX_Control(pDX, 1019, (CWnd*)((nint)b + 768));
		DDX_Control(pDX, 1023, (CWnd*)((nint)b + 1936));
		DDX_Control(pDX, 1024, (CWnd*)((nint)b + 3104));
		DDX_Control(pDX, 1025, (CWnd*)((nint)b + 4272));
		DDX_Control(pDX, 1018, (CWnd*)((nint)b + 5616));
		DDX_Radio(pDX, 1028, (int*)((nint)b + 8608));
		DDX_Control(pDX, 4, (CWnd*)((nint)b + 5804));
	}

	internal static AFX_MSGMAP* ImportDataDialogGetMessageMap(CDlgImportData* b)
	{
		return ImportDataDialogMessageMap();
	}

	internal static void ImportDataDialogUpdateControls(CDlgImportData* b)
	{
		if (*(int*)((nint)b + 484) == 0)
		{
			EnableWindow((CWnd*)((nint)b + 1936), 0);
			EnableWindow((CWnd*)((nint)b + 3104), 0);
		}
		else
		{
			EnableWindow((CWnd*)((nint)b + 1936), 1);
			EnableWindow((CWnd*)((nint)b + 3104), 1);
		}
	}

	internal static void ImportDataDialogOnFirstOption(CDlgImportData* b)
	{
		*(int*)((nint)b + 484) = 0;
		ImportDataDialogUpdateControls(b);
	}

	internal static void ImportDataDialogOnSecondOption(CDlgImportData* b)
	{
		*(int*)((nint)b + 484) = 1;
		ImportDataDialogUpdateControls(b);
	}

	internal static int ImportDataDialogOnCloseProgress(CDlgImportData* b, uint wParam, int lParam)
	{
		// Closes the progress dialog embedded at +7984; returning 0 reports the message as
		// handled.
		ProgressDialogClose((CDlgProgress*)((nint)b + 7984));
		return 0;
	}

	internal static void DateTimeSpanSet(ATL.COleDateTimeSpan* b, int lDays, int nHours, int nMins, int nSecs)
	{
		// The span is kept in days: 1 day, 12 hours and 30 minutes gives 1 + 0.5 + 0.0208333 =
		// 1.5208333.
		double span = nHours / 24d + lDays + nMins / 1440d + nSecs / 86400d;
		*(double*)b = span;
		*(int*)((nint)b + 8) = 0;
		// Spans beyond 3615897 days in either direction set the status at +8 to 1 while keeping
		// the computed value.
		if (span < -3.615897e+06 || span > 3.615897e+06)
		{
			*(int*)((nint)b + 8) = 1;
		}
	}

	internal static bool DateIsLater(ATL.COleDateTime* b, ATL.COleDateTime* date)
	{
		// Same validity check and negative-date mirroring as DateIsEarlier, with the comparison
		// reversed.
		if (*(int*)((nint)b + 8) == 0 && *(int*)((nint)date + 8) == 0)
		{
			double left = *(double*)b;
			double leftValue;
			if (left > -5.787037037037037e-06)
			{
				leftValue = left;
			}
			else
			{
				double ceiling = Math.Ceiling(left);
				leftValue = ceiling - (left - ceiling);
			}
			double right = *(double*)date;
			double rightValue;
			if (right > -5.787037037037037e-06)
			{
				rightValue = right;
			}
			else
			{
				double ceiling = Math.Ceiling(right);
				rightValue = ceiling - (right - ceiling);
			}
			return leftValue > rightValue;
		}
		return false;
	}

	internal static CRuntimeClass* GetImportDatabaseDialogRuntimeClass()
	{
		return DialogThisClass();
	}

	internal static void ImportDatabaseDialogDoDataExchange(CDlgImportDatabase* b, CDataExchange* pDX)
	{
		// The radio at 1008 fills +512, and the date, text and combo values are bound before their
		// control members. The control for id 1019 is bound without a value.
		DDX_Radio(pDX, 1008, (int*)((nint)b + 512));
		DDX_DateTimeCtrl(pDX, 1013, (ATL.COleDateTime*)((nint)b + 516));
		DDX_DateTimeCtrl(pDX, 1014, (ATL.COleDateTime*)((nint)b + 528));
		DDX_Text(pDX, 1006, (ATL.CStringT*)((nint)b + 540));
		DDX_Text(pDX, 1010, (ATL.CStringT*)((nint)b + 544));
		DDX_Text(pDX, 1011, (ATL.CStringT*)((nint)b + 548));
		DDX_CBString(pDX, 1012, (ATL.CStringT*)((nint)b + 552));
		DDX_Control(pDX, 1013, (CWnd*)((nint)b + 556));
		DDX_Control(pDX, 1014, (CWnd*)((nint)b + 672));
		DDX_Control(pDX, 1006, (CWnd*)((nint)b + 792));
		DDX_Control(pDX, 1010, (CWnd*)((nint)b + 1960));
		DDX_Control(pDX, 1011, (CWnd*)((nint)b + 3128));
		DDX_Control(pDX, 1012, (CWnd*)((nint)b + 4296));
		DDX_Control(pDX, 1019, (CWnd*)((nint)b + 5640));
	}

	internal static AFX_MSGMAP* ImportDatabaseDialogGetMessageMap(CDlgImportDatabase* b)
	{
		return ImportDatabaseDialogMessageMap();
	}
}
