using System;

internal unsafe partial class Module1
{
	static AFX_MSGMAP* messageBoxMap, appMap, mainDialogMap, archiveDataMap, enumerateServersMap, importDataMap, importDatabaseMap;
	static CRuntimeClass* visualManagerClass = RuntimeClass("CSysazoVisualManager", 1232, (delegate*<CObject*>)&CreateVisualManager);

	internal static AFX_MSGMAP* MessageBoxMessageMap()
	{
		return MessageMap(ref messageBoxMap, (delegate*<AFX_MSGMAP*>)&DialogMessageMap);
	}

	internal static AFX_MSGMAP* AppMessageMap()
	{
		return MessageMap(ref appMap, (delegate*<AFX_MSGMAP*>)&AppExMessageMap);
	}

	internal static AFX_MSGMAP* MainDialogMessageMap()
	{
		return MessageMap(ref mainDialogMap, (delegate*<AFX_MSGMAP*>)&DialogMessageMap);
	}

	// BN_CLICKED (WM_COMMAND 273, code 0) from the period radios 1000/1001 and the scope radios 1008/1009.
	internal static AFX_MSGMAP* ArchiveDataDialogMessageMap()
	{
		return MessageMap(ref archiveDataMap, (delegate*<AFX_MSGMAP*>)&DialogMessageMap,
			273u, 0u, 1000u, 1000u, 0u, (uint)(delegate*<CDlgArchiveData*, void>)&ArchiveDataDialogOnFirstPeriodOption,
			273u, 0u, 1001u, 1001u, 0u, (uint)(delegate*<CDlgArchiveData*, void>)&ArchiveDataDialogOnSecondPeriodOption,
			273u, 0u, 1008u, 1008u, 0u, (uint)(delegate*<CDlgArchiveData*, void>)&ArchiveDataDialogOnFirstScopeOption,
			273u, 0u, 1009u, 1009u, 0u, (uint)(delegate*<CDlgArchiveData*, void>)&ArchiveDataDialogOnSecondScopeOption);
	}

	// BN_CLICKED from the options 1002/1003; TVN_ITEMEXPANDINGW (-454, 65082 as a WORD) in WM_NOTIFY (78) from the tree 1001.
	internal static AFX_MSGMAP* EnumerateServersDialogMessageMap()
	{
		return MessageMap(ref enumerateServersMap, (delegate*<AFX_MSGMAP*>)&DialogMessageMap,
			273u, 0u, 1002u, 1002u, 0u, (uint)(delegate*<CDlgEnumerateServers*, void>)&EnumerateServersDialogOnFirstOption,
			273u, 0u, 1003u, 1003u, 0u, (uint)(delegate*<CDlgEnumerateServers*, void>)&EnumerateServersDialogOnSecondOption,
			78u, 65082u, 1001u, 1001u, 0u, (uint)(delegate*<CDlgEnumerateServers*, tagNMHDR*, int*, void>)&EnumerateServersDialogOnItemExpanding);
	}

	// BN_CLICKED from the options 1021/1022; WM_USER + 1 (1025), posted when the import ends.
	internal static AFX_MSGMAP* ImportDataDialogMessageMap()
	{
		return MessageMap(ref importDataMap, (delegate*<AFX_MSGMAP*>)&DialogMessageMap,
			273u, 0u, 1021u, 1021u, 0u, (uint)(delegate*<CDlgImportData*, void>)&ImportDataDialogOnFirstOption,
			273u, 0u, 1022u, 1022u, 0u, (uint)(delegate*<CDlgImportData*, void>)&ImportDataDialogOnSecondOption,
			1025u, 0u, 0u, 0u, 0u, (uint)(delegate*<CDlgImportData*, uint, int, int>)&ImportDataDialogOnCloseProgress);
	}

	internal static AFX_MSGMAP* ImportDatabaseDialogMessageMap()
	{
		return MessageMap(ref importDatabaseMap, (delegate*<AFX_MSGMAP*>)&DialogMessageMap);
	}

	// The visual manager's runtime class: SetDefaultManager creates it through CreateVisualManager.
	internal static CRuntimeClass* VisualManagerThisClass()
	{
		return visualManagerClass;
	}

	internal static CSysazoVisualManager* VisualManagerConstruct(CSysazoVisualManager* b)
	{
		VisualManager2013Construct((CBCGPVisualManager2013*)b);
		return b;
	}

	internal static void EnumerateServersDialogFillChildren(CDlgEnumerateServers* b, _TREEITEM* item)
	{
		// Under the node kept at +600 go the network's domains (SV_TYPE_DOMAIN_ENUM); under a domain
		// node, the servers of the domain that its text names (SV_TYPE_ALL).
		HWND__* tree = *(HWND__**)((nint)b + 516);
		char* text = stackalloc char[256];
		char* domain = null;
		if (item != *(_TREEITEM**)((nint)b + 600))
		{
			// TVM_GETITEMW with TVIF_TEXT (1): mask +0, item +4, text +16, its length +20.
			int* query = stackalloc int[10];
			query[0] = 1;
			*(_TREEITEM**)(query + 1) = item;
			*(char**)(query + 4) = text;
			query[5] = 256;
			SendMessageW(tree, 4414u, 0u, (int)query);
			domain = text;
		}
		byte* found;
		uint read, total;
		if (NetServerEnum(null, 100u, &found, uint.MaxValue, &read, &total, (domain == null) ? 0x80000000u : 0xFFFFFFFFu, domain, null) == 0u)
		{
			// TVM_INSERTITEMW: parent +0, TVI_LAST +4, then TVIF_TEXT | TVIF_CHILDREN (65), the name
			// (SERVER_INFO_100 +4) at +24, and at +40 whether the new node has children (a domain).
			int* insert = stackalloc int[12];
			for (uint i = 0u; i < read; i++)
			{
				*(_TREEITEM**)insert = item;
				insert[1] = -65534;
				insert[2] = 65;
				insert[6] = *(int*)(found + i * 8u + 4);
				insert[10] = (domain == null) ? 1 : 0;
				SendMessageW(tree, 4402u, 0u, (int)insert);
			}
			NetApiBufferFree(found);
		}
	}

	internal static void ProgressDialogClose(CDlgProgress* b)
	{
		// The progress dialog closes: its window goes.
		DestroyWindow(*(HWND__**)((nint)b + 32));
		*(HWND__**)((nint)b + 32) = null;
	}

	internal static void MessageLoop()
	{
		// Pending messages are removed (PM_REMOVE, 1) and dispatched until none is left.
		tagMSG msg;
		while (PeekMessageW(&msg, null, 0u, 0u, 1u) != 0)
		{
			TranslateMessage(&msg);
			DispatchMessageW(&msg);
		}
	}

	internal static int Main(string[] args)
	{
		CArchiveImportManagerApp* app = (CArchiveImportManagerApp*)@new((uint)sizeof(CArchiveImportManagerApp));
		SetVisualTheme(219u);
		// The command line gives, in order: a number, a text, the parent window's title, a number and
		// a text. Missing ones stay zero or empty.
		string[] field = new string[5];
		Array.Copy(args, field, Math.Min(args.Length, 5));
		SCommandLineInfo* info = (SCommandLineInfo*)@new((uint)sizeof(SCommandLineInfo));
		*(int*)info = int.Parse(field[0] ?? "0");
		StringAssign((ATL.CStringT*)((nint)info + 4), field[1]);
		StringAssign((ATL.CStringT*)((nint)info + 8), field[2]);
		*(int*)((nint)info + 12) = int.Parse(field[3] ?? "0");
		StringAssign((ATL.CStringT*)((nint)info + 16), field[4]);
		CArchiveImportManagerDlg* dialog = (CArchiveImportManagerDlg*)@new((uint)sizeof(CArchiveImportManagerDlg));
		MainDialogSetCommandLineInfo(dialog, info);
		DialogCreate((CDialog*)dialog, 102u, *(CWnd**)((nint)dialog + 504));
		MessageLoop();
		return 0;
	}
}
