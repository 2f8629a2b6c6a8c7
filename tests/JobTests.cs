/*
 * Exercises Module1's application, dialogs, visual-manager theme switch and small window and
 * rectangle helpers against the in-memory window table (Windows), draw log (Drawn) and message
 * queue (Messages) that Module1 exposes. Objects are raw memory from @new, and tests write fields
 * at fixed byte offsets, call the module's functions, then read the same offsets back. Clicks and
 * notifications go through each dialog's message map via FindMessageHandler, so a test passes only
 * if both the map entry and its handler work. Windows, Drawn, DefaultManager and console output
 * are static and shared between tests.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static Module1;

public unsafe class JobTests
{
	static T* New<T>() where T : unmanaged
	{
		return (T*)@new((uint)sizeof(T));
	}

	/// <summary>
	/// Builds an 8-byte data-exchange record: the int at the start is the direction flag (the tests
	/// pass 0 to push fields into controls and 1 to read control values back), and the slot after
	/// it holds the dialog pointer.
	/// </summary>
	static CDataExchange* Exchange(void* dialog, int saving)
	{
		int* pDX = (int*)@new(8u);
		pDX[0] = saving;
		*(void**)(pDX + 1) = dialog;
		return (CDataExchange*)pDX;
	}

	// a click on a button, through the dialog's message map as CWnd::OnWndMsg finds the handler
	static void Click(AFX_MSGMAP* map, uint id, void* dialog)
	{
		((delegate*<void*, void>)FindMessageHandler(map, 273u, 0u, id))(dialog);
	}

	/// <summary>
	/// Reads the int at byte offset 32 of a window object and uses it as the key into Windows,
	/// which is where MakeWindow's handle ends up in these tests.
	/// </summary>
	static Wnd Control(nint cwnd)
	{
		return Windows[*(int*)((nint)cwnd + 32)];
	}

	/// <summary>
	/// Treats the first pointer-sized word of a string object as a null-terminated UTF-16 buffer;
	/// new string(char*) copies up to the first null.
	/// </summary>
	static string Text(nint cstring)
	{
		return new string(*(char**)cstring);
	}

	[Fact]
	public void StartShowsTheMainDialogUnderTheNamedWindow()
	{
		// Main resolves its third argument by window title, so "Scheduler" must exist; the
		// argument-less second call finds no parent and prints "parent: none".
		MakeWindow(0, 0, "Scheduler");
		StringWriter output = new StringWriter();
		// Console output is redirected so Main's messages can be compared.
		Console.SetOut(output);
		Assert.Equal(0, Main(new[] { "7", "archive", "Scheduler", "3", "import" }));
		Assert.Equal(0, Main(new string[0]));
		// Carriage returns are stripped so the comparison holds with either newline convention.
		Assert.Equal("dialog 102 created, parent: Scheduler\ndialog 102 created, parent: none\n", output.ToString().Replace("\r", ""));
		Assert.Equal(CBCGPVisualManager2013.Style.Office2013_White, Style2013);
	}

	[Fact]
	public void SetVisualThemeInstallsItsManager()
	{
		// DockType is reset because only the fallback themes switch it to smart docking; 210 and
		// 214 must leave it at 0.
		DockType = 0;
		Assert.Equal(1, SetVisualTheme(210u));
		Assert.True(DefaultManagerClass == ManagerClassOfTheme210() && DockType == 0);
		Assert.Equal(1, SetVisualTheme(214u));
		Assert.True(DefaultManagerClass == ManagerClassOfTheme214() && DockType == 0);
		Assert.Equal(1, SetVisualTheme(216u));
		Assert.Equal(CBCGPVisualManager2007.Style.VS2007_ObsidianBlack, Style2007);
		Assert.Equal(1, SetVisualTheme(221u));
		Assert.Equal(CBCGPVisualManager2013.Style.Office2013_DarkGray, Style2013);
		Assert.True(DefaultManagerClass == GetVisualManagerRuntimeClass() && DockType == BCGP_DOCK_TYPE.BCGP_DT_SMART);
		// Switching to 210 first means the smart docking checked next can only have been set by
		// the unknown id 999, which still returns 1 and takes the same fallback as 221.
		SetVisualTheme(210u);
		Assert.Equal(1, SetVisualTheme(999u));
		Assert.True(DefaultManagerClass == GetVisualManagerRuntimeClass() && DockType == BCGP_DOCK_TYPE.BCGP_DT_SMART);
	}

	[Fact]
	public void VisualManagerIsCreatedThroughItsClassAndDraws()
	{
		SetVisualTheme(219u);
		CSysazoVisualManager* manager = (CSysazoVisualManager*)DefaultManager;
		Assert.True(manager != null && *(int*)((nint)GetVisualManagerRuntimeClass() + 4) == 1232);
		Assert.Equal(0u, VisualManagerGetCaptionColor(manager, 1));
		Assert.Equal(0, VisualManagerIsOwnerDrawCaption(manager));
		// Slot 10 of the 12-int tooltip buffer is preset to 5 so the assertion shows the call
		// cleared it to 0.
		int* tip = stackalloc int[12];
		tip[10] = 5;
		Assert.Equal(1, VisualManagerGetToolTipParams(manager, (CBCGPToolTipParams*)tip, 0u));
		Assert.Equal(0, tip[10]);
		CRect rect;
		RectConstruct(&rect, 1, 2, 3, 4);
		CDC* dc = (CDC*)@new(4u);
		VisualManagerDrawHeaderCtrlBorder(manager, null, dc, &rect, 1, 0);
		Assert.Equal(1, VisualManagerDrawGridHeaderItem(manager, null, dc, rect, 1));
		// Drawn is shared across tests, so only entries prefixed with this dc's address are
		// compared, in call order.
		Assert.Equal(new[] { $"{(nint)dc} header border 1,2,3,4 1,0", $"{(nint)dc} grid header item 1,2,3,4 1" }, Drawn.Where(d => d.StartsWith($"{(nint)dc} ")));
	}

	[Fact]
	public void AppMapSheetAndRestartSettings()
	{
		CArchiveImportManagerApp* app = New<CArchiveImportManagerApp>();
		AFX_MSGMAP* map = GetAppMessageMap(app);
		// The map's first word must be AppExMessageMap, and command id 1000 must have no handler
		// at application level.
		Assert.True(*(void**)map == (void*)(delegate*<AFX_MSGMAP*>)&AppExMessageMap && FindMessageHandler(map, 273u, 0u, 1000u) == null);
		CRect rect;
		RectConstruct(&rect, 0, 0, 8, 9);
		AppFillSheetBackground(app, (CDC*)app, rect, 255u);
		Assert.Contains($"{(nint)app} fill 0,0,8,9 255", Drawn);
		AppPreLoadState((CWinAppEx*)app);
		Assert.Equal(0, AppOnWorkspaceIdle((CWinAppEx*)app, null));
		Assert.Equal(5000u, GetApplicationRecoveryPingInterval((CWinApp*)app));
		// 42 is binary 101010 and 21 is 010101, so together they set every one of the six flag
		// bits; for 42 the queries must return 32, 0, 8, 0, 2, 0.
		foreach (int flags in new[] { 42, 21 })
		{
			*(int*)((nint)app + 172) = flags;
			CWinApp* b = (CWinApp*)app;
			Assert.Equal(new[] { flags & 32, flags & 16, flags & 8, flags & 4, flags & 2, flags & 1 },
				new[] { RestoreAutosavedFilesAtRestart(b), ReopenPreviousFilesAtRestart(b), SupportsAutosaveAtInterval(b), SupportsAutosaveAtRestart(b), SupportsApplicationRecovery(b), SupportsRestartManager(b) });
		}
	}

	[Fact]
	public void MainDialogTakesTheCommandLine()
	{
		CArchiveImportManagerDlg* dialog = New<CArchiveImportManagerDlg>();
		MainDialogDoDataExchange(dialog, Exchange(dialog, 0));
		Assert.True(*(void**)MainDialogGetMessageMap(dialog) == (void*)(delegate*<AFX_MSGMAP*>)&DialogMessageMap);
		*(int*)((nint)dialog + 484) = 40;
		Assert.True(MainDialogGetIcon(dialog) == (HICON__*)40);
		SCommandLineInfo* info = New<SCommandLineInfo>();
		*(int*)info = 7;
		StringAssign((ATL.CStringT*)((nint)info + 4), "archive");
		*(int*)((nint)info + 12) = 3;
		StringAssign((ATL.CStringT*)((nint)info + 16), "import");
		*(int*)((nint)dialog + 504) = 99;
		MainDialogSetCommandLineInfo(dialog, info);
		Assert.Equal(99, *(int*)((nint)dialog + 504));
		Assert.True(*(int*)((nint)dialog + 488) == 7 && *(int*)((nint)dialog + 508) == 3);
		Assert.Equal("archive import", Text((nint)dialog + 492) + " " + Text((nint)dialog + 512));
		HWND__* parent = MakeWindow(0, 0, "Archive Console");
		// Once info+8 names an existing window, +504 holds a window object whose +32 field is that
		// window's handle.
		StringAssign((ATL.CStringT*)((nint)info + 8), "Archive Console");
		MainDialogSetCommandLineInfo(dialog, info);
		Assert.Equal((int)parent, *(int*)(*(nint*)((nint)dialog + 504) + 32));
	}

	[Fact]
	public void AboutDialogClosesItsWindow()
	{
		CAboutDlg* about = New<CAboutDlg>();
		AboutDialogDoDataExchange(about, Exchange(about, 0));
		DialogCreate((CDialog*)about, 100u, null);
		// The handle is read before destruction, because the check is that AboutDialogDestruct
		// removes that window from Windows.
		int window = *(int*)((nint)about + 32);
		AboutDialogDestruct(about);
		Assert.False(Windows.ContainsKey(window));
	}

	[Fact]
	public void MessageBoxKeepsItsStyle()
	{
		CSysazoMessageBox* box = New<CSysazoMessageBox>();
		Assert.True(GetMessageBoxRuntimeClass() == DialogThisClass());
		Assert.True(*(void**)GetMessageBoxMessageMap(box) == (void*)(delegate*<AFX_MSGMAP*>)&DialogMessageMap);
		DialogCreate((CDialog*)box, 101u, null);
		Control((nint)box).Style = 0x50010000;
		// PreSubclassWindow must leave the style it finds unchanged.
		MessageBoxPreSubclassWindow(box);
		Assert.Equal(0x50010000, Control((nint)box).Style);
	}

	[Fact]
	public void ArchiveDataDialogExchangesAndEnablesByOption()
	{
		CDlgArchiveData* dialog = New<CDlgArchiveData>();
		Assert.True(GetArchiveDataDialogRuntimeClass() == DialogThisClass());
		DialogCreate((CDialog*)dialog, 130u, null);
		*(uint*)((nint)dialog + 548) = 30u;
		StringAssign((ATL.CStringT*)((nint)dialog + 568), "weekly");
		*(int*)((nint)dialog + 572) = 1;
		// Direction 0 pushes +548 and +568 into their controls; direction 1 reads the edited
		// values back, while +572 has no control and keeps 1.
		ArchiveDataDialogDoDataExchange(dialog, Exchange(dialog, 0));
		Assert.True(Control((nint)dialog + 808).Value == "30" && Control((nint)dialog + 6824).Value == "weekly");
		Control((nint)dialog + 808).Value = "45";
		Control((nint)dialog + 6824).Value = "daily";
		ArchiveDataDialogDoDataExchange(dialog, Exchange(dialog, 1));
		Assert.True(*(uint*)((nint)dialog + 548) == 45u && Text((nint)dialog + 568) == "daily" && *(int*)((nint)dialog + 572) == 1);
		AFX_MSGMAP* map = ArchiveDataDialogGetMessageMap(dialog);
		// Control offsets of the period group and the scope group.
		int[] period = { 576, 692, 808, 1976 }, scope = { 4488, 5656 };
		// Button 1001 disables the first two period controls and enables the last two; 1000 flips
		// them back.
		Click(map, 1001u, dialog);
		Assert.Equal(new[] { false, false, true, true }, period.Select(o => Control((nint)dialog + o).Enabled));
		Click(map, 1000u, dialog);
		Assert.Equal(new[] { true, true, false, false }, period.Select(o => Control((nint)dialog + o).Enabled));
		// Button 1009 enables both scope controls and 1008 disables them.
		Click(map, 1009u, dialog);
		Assert.Equal(new[] { true, true }, scope.Select(o => Control((nint)dialog + o).Enabled));
		Click(map, 1008u, dialog);
		Assert.Equal(new[] { false, false }, scope.Select(o => Control((nint)dialog + o).Enabled));
		Assert.Equal(0, *(int*)((nint)dialog + 520));
		SArchiveScheduleData* data = New<SArchiveScheduleData>();
		// Each string at data+from[i] must be copied to dialog+to[i], e.g. "s0" from +16 to +492;
		// the int at +4 goes to +500.
		int[] from = { 16, 0, 8, 12, 52, 56, 60 }, to = { 492, 496, 504, 508, 512, 10964, 10968 };
		for (int i = 0; i < from.Length; i++)
		{
			StringAssign((ATL.CStringT*)((nint)data + from[i]), "s" + i);
		}
		*(int*)((nint)data + 4) = 6;
		ArchiveDataDialogSetScheduleData(dialog, data);
		Assert.Equal(from.Select((o, i) => "s" + i), to.Select(o => Text((nint)dialog + o)));
		Assert.Equal(6, *(int*)((nint)dialog + 500));
		Assert.False(ArchiveDataDialogHasResult(dialog));
		*(byte*)((nint)dialog + 10980) = 1;
		Assert.True(ArchiveDataDialogHasResult(dialog));
	}

	[Fact]
	public void EnumerateServersDialogFillsTheTreeOnExpanding()
	{
		CDlgEnumerateServers* dialog = New<CDlgEnumerateServers>();
		Assert.True(GetEnumerateServersDialogRuntimeClass() == DialogThisClass());
		DialogCreate((CDialog*)dialog, 140u, null);
		EnumerateServersDialogDoDataExchange(dialog, Exchange(dialog, 0));
		// The exchange places the tree control's handle at +516, and items are modelled as child
		// windows of it.
		int tree = *(int*)((nint)dialog + 516);
		int root = (int)MakeWindow(tree, 0, "Network");
		*(int*)((nint)dialog + 600) = root;
		*(short*)((nint)dialog + 616) = 257;
		AFX_MSGMAP* map = EnumerateServersDialogGetMessageMap(dialog);
		// The expanding handler is looked up by notification code 65082 from control 1001;
		// notify[3] is the action and notify[15] the item.
		var expanding = (delegate*<CDlgEnumerateServers*, tagNMHDR*, int*, void>)FindMessageHandler(map, 78u, 65082u, 1001u);
		int* notify = stackalloc int[20];
		int result = 5;
		// A message is queued on the tree first; after the action-1 call the queue must be empty.
		PostMessageW((HWND__*)tree, 15u, 0u, 0);
		// Action 1 sets result to 0 but adds no children and leaves the flag word at 257.
		notify[3] = 1;
		notify[15] = root;
		expanding(dialog, (tagNMHDR*)notify, &result);
		Assert.True(result == 0 && !Windows.Values.Any(w => w.Parent == root) && *(short*)((nint)dialog + 616) == 257 && Messages.Count == 0);
		// Action 2 on the root adds one child titled with the user's domain; 257 is 0x0101 and
		// drops to 256 (0x0100).
		notify[3] = 2;
		expanding(dialog, (tagNMHDR*)notify, &result);
		int domain = Windows.Single(w => w.Value.Parent == root).Key;
		Assert.True(Windows[domain].Title == Environment.UserDomainName && *(short*)((nint)dialog + 616) == 256);
		// Expanding the domain adds the machine name and clears the flag word to 0.
		notify[15] = domain;
		expanding(dialog, (tagNMHDR*)notify, &result);
		Assert.Equal(Environment.MachineName, Windows.Values.Single(w => w.Parent == domain).Title);
		Assert.Equal(0, *(short*)((nint)dialog + 616));
		// Button 1003 sets +608 to 1 and removes every item under the tree; 1002 sets it back to
		// 0.
		Click(map, 1003u, dialog);
		Assert.True(*(int*)((nint)dialog + 608) == 1 && !Windows.Values.Any(w => w.Parent == tree));
		Click(map, 1002u, dialog);
		Assert.Equal(0, *(int*)((nint)dialog + 608));
	}

	[Fact]
	public void ImportDataDialogOptionsAndProgress()
	{
		CDlgImportData* dialog = New<CDlgImportData>();
		Assert.True(GetImportDataDialogRuntimeClass() == DialogThisClass());
		DialogCreate((CDialog*)dialog, 150u, null);
		*(int*)((nint)dialog + 8608) = 1;
		ImportDataDialogDoDataExchange(dialog, Exchange(dialog, 0));
		Control((nint)dialog + 5616).Value = "archive.db";
		ImportDataDialogDoDataExchange(dialog, Exchange(dialog, 1));
		Assert.True(Text((nint)dialog + 528) == "archive.db" && *(int*)((nint)dialog + 8608) == 1);
		AFX_MSGMAP* map = ImportDataDialogGetMessageMap(dialog);
		Click(map, 1022u, dialog);
		Assert.True(Control((nint)dialog + 1936).Enabled && Control((nint)dialog + 3104).Enabled);
		Click(map, 1021u, dialog);
		Assert.False(Control((nint)dialog + 1936).Enabled || Control((nint)dialog + 3104).Enabled);
		// The progress dialog is embedded at +7984, so its window handle lands at +8016 (7984 +
		// 32).
		DialogCreate((CDialog*)((nint)dialog + 7984), 160u, (CWnd*)dialog);
		int progress = *(int*)((nint)dialog + 8016);
		// The handler for message 1025 returns 0 and destroys the progress window.
		Assert.Equal(0, ((delegate*<CDlgImportData*, uint, int, int>)FindMessageHandler(map, 1025u, 0u, 0u))(dialog, 0u, 0));
		Assert.False(Windows.ContainsKey(progress));
	}

	[Fact]
	public void ImportDatabaseDialogExchanges()
	{
		CDlgImportDatabase* dialog = New<CDlgImportDatabase>();
		Assert.True(GetImportDatabaseDialogRuntimeClass() == DialogThisClass() && FindMessageHandler(ImportDatabaseDialogGetMessageMap(dialog), 273u, 0u, 1008u) == null);
		DialogCreate((CDialog*)dialog, 170u, null);
		*(double*)((nint)dialog + 516) = 45000.5;
		ImportDatabaseDialogDoDataExchange(dialog, Exchange(dialog, 0));
		Control((nint)dialog + 1960).Value = "server";
		Control((nint)dialog + 556).Value = "45001.25";
		*(int*)((nint)dialog + 524) = 1;
		ImportDatabaseDialogDoDataExchange(dialog, Exchange(dialog, 1));
		Assert.True(Text((nint)dialog + 544) == "server" && *(double*)((nint)dialog + 516) == 45001.25 && *(int*)((nint)dialog + 524) == 0);
	}

	[Fact]
	public void ControlHelpersReachTheirWindows()
	{
		// 36 bytes is just enough for the handle written at +32.
		CWnd* control = (CWnd*)@new(36u);
		*(HWND__**)((nint)control + 32) = MakeWindow(0, 5, null);
		DisableControl(control);
		Assert.False(Control((nint)control).Enabled);
		EnableControl(control);
		Assert.True(Control((nint)control).Enabled);
		SetCheck((CButton*)control, 2);
		Assert.Equal(2, Control((nint)control).Check);
		// The font's handle is its second int; a null font clears the handle to 0.
		int* font = stackalloc int[2];
		font[1] = 77;
		SetFont(control, (CFont*)font, 1);
		Assert.Equal(77u, Control((nint)control).Font);
		SetFont(control, null, 1);
		Assert.Equal(0u, Control((nint)control).Font);
		WindowDoDataExchange(control, null);
		Assert.Equal(1, DialogCreate((CDialog*)control, 180u, null));
	}

	[Fact]
	public void RectanglesAndSizes()
	{
		CRect rect;
		tagRECT by;
		RectConstruct(&rect, 10, 10, 20, 20);
		RectConstruct((CRect*)&by, 1, 2, 3, 4);
		// Inflating (10,10,20,20) by (1,2,3,4) gives (9,8,23,24): left-1, top-2, right+3,
		// bottom+4, so width 23-9=14 and height 24-8=16.
		InflateRect(&rect, &by);
		Assert.Equal(new[] { 9, 8, 23, 24 }, new[] { ((int*)&rect)[0], ((int*)&rect)[1], ((int*)&rect)[2], ((int*)&rect)[3] });
		Assert.True(RectWidth(&rect) == 14 && RectHeight(&rect) == 16);
		DeflateRect(&rect, &by);
		Assert.Equal(new[] { 10, 10, 20, 20 }, new[] { ((int*)&rect)[0], ((int*)&rect)[1], ((int*)&rect)[2], ((int*)&rect)[3] });
		CSize size;
		SizeConstruct(&size, 3, 4);
		// The second int of the size holds the second constructor argument.
		Assert.Equal(4, ((int*)&size)[1]);
	}
}
