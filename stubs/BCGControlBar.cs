// Stand-in for BCGControlBar, a renderer: the visual managers draw nothing and their drawing calls
// are recorded in Module1.Drawn; the default manager, styles and dock mode are kept as set.
internal struct CBCGPButton { }
internal struct CBCGPHeaderCtrl { }
internal struct CBCGPGridCtrl { }
internal struct CBCGPToolTipParams { }
internal struct CBCGPVisualManagerVS2012 { }
internal struct CBCGPVisualManager2007 { internal enum Style { VS2007_LunaBlue, VS2007_ObsidianBlack, VS2007_Aqua, VS2007_Silver } }
internal struct CBCGPVisualManager2013 { internal enum Style { Office2013_White, Office2013_Gray, Office2013_DarkGray } }
internal enum BCGP_DOCK_TYPE { BCGP_DT_SMART = 0x80 }
internal enum BCGP_SMARTDOCK_THEME { BCGP_SDT_DEFAULT }

internal unsafe partial class Module1
{
	internal static CRuntimeClass* DefaultManagerClass;
	internal static CObject* DefaultManager;
	internal static CBCGPVisualManager2007.Style Style2007;
	internal static CBCGPVisualManager2013.Style Style2013;
	internal static BCGP_DOCK_TYPE DockType;
	internal static BCGP_SMARTDOCK_THEME SmartDockTheme;
	static CRuntimeClass*[] managerClasses = new CRuntimeClass*[5];

	// the five managers' CreateObject
	internal static CObject* CreateManager()
	{
		// A zeroed 4-byte block, not a constructed manager, unlike BCGControlBar, whose
		// CreateObject builds a full object of the registered class.
		return (CObject*)@new(4u);
	}

	static CRuntimeClass* ManagerClass(int index)
	{
		if (managerClasses[index] == null)
		{
			managerClasses[index] = RuntimeClass("CBCGPVisualManager" + index, 4, (delegate*<CObject*>)&CreateManager);
		}
		return managerClasses[index];
	}

	internal static CRuntimeClass* ManagerClassOfTheme210()
	{
		return ManagerClass(0);
	}

	internal static CRuntimeClass* ManagerClassOfTheme211()
	{
		return ManagerClass(1);
	}

	internal static CRuntimeClass* ManagerClassOfTheme212()
	{
		return ManagerClass(2);
	}

	internal static CRuntimeClass* ManagerClassOfTheme213()
	{
		return ManagerClass(3);
	}

	internal static CRuntimeClass* ManagerClassOfTheme214()
	{
		return ManagerClass(4);
	}

	// CBCGPVisualManager::SetDefaultManager: keeps the class and creates the manager through it
	internal static void VisualManagerSetDefaultManager(CRuntimeClass* pRTI)
	{
		DefaultManagerClass = pRTI;
		DefaultManager = ((delegate*<CObject*>)*(void**)((nint)pRTI + 12))();
	}

	// CBCGPVisualManager2007::SetStyle
	internal static void VisualManager2007SetStyle(CBCGPVisualManager2007.Style style, int hinstRes)
	{
		// hinstRes is ignored here; BCGControlBar uses it as the instance to load the style's
		// resources from.
		Style2007 = style;
	}

	// CBCGPVisualManager2013::SetStyle
	internal static void VisualManager2013SetStyle(CBCGPVisualManager2013.Style style)
	{
		Style2013 = style;
	}

	// CBCGPDockManager::SetDockMode
	internal static void DockManagerSetDockMode(BCGP_DOCK_TYPE dockMode, BCGP_SMARTDOCK_THEME theme)
	{
		DockType = dockMode;
		SmartDockTheme = theme;
	}

	// CBCGPVisualManager2013::CBCGPVisualManager2013
	internal static CBCGPVisualManager2013* VisualManager2013Construct(CBCGPVisualManager2013* b)
	{
		// Leaves the block as it is, whereas the real constructor initializes the manager's
		// members.
		return b;
	}

	// CBCGPVisualManagerVS2012::OnDrawHeaderCtrlBorder
	internal static void VisualManagerVS2012DrawHeaderCtrlBorder(CBCGPVisualManagerVS2012* b, CBCGPHeaderCtrl* pCtrl, CDC* pDC, CRect* rect, int bIsPressed, int bIsHighlighted)
	{
		Draw(pDC, "header border", rect, bIsPressed, bIsHighlighted);
	}

	// CBCGPVisualManager2013::OnDrawGridHeaderItem: drawn
	internal static int VisualManager2013DrawGridHeaderItem(CBCGPVisualManager2013* b, CBCGPGridCtrl* pCtrl, CDC* pDC, CRect rect, int bPressed)
	{
		Draw(pDC, "grid header item", &rect, bPressed);
		return 1;
	}
}
