/*
 * Fixed-size blocks with no declared fields for the program's classes, sized for @new(sizeof(...))
 * as Main uses it. Every member is reached by a byte offset in Module1, so a Size must cover the
 * furthest offset read plus its width; a smaller Size would let that read run past the allocated
 * block.
 */
using System.Runtime.InteropServices;

// The program's own classes, each as large as the offsets that Module1 uses in it.
[StructLayout(LayoutKind.Sequential, Size = 176)]
internal struct CArchiveImportManagerApp { }

[StructLayout(LayoutKind.Sequential, Size = 516)]
internal struct CArchiveImportManagerDlg { }

[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct CAboutDlg { }

[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct CSysazoMessageBox { }

[StructLayout(LayoutKind.Sequential, Size = 1232)]
internal struct CSysazoVisualManager { }

[StructLayout(LayoutKind.Sequential, Size = 10984)]
internal struct CDlgArchiveData { }

/// <summary>
/// The 620 bytes cover the tree handle at +516 and the domain-list root node at +600, which the
/// server enumeration reads.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 620)]
internal struct CDlgEnumerateServers { }

[StructLayout(LayoutKind.Sequential, Size = 8612)]
internal struct CDlgImportData { }

[StructLayout(LayoutKind.Sequential, Size = 5676)]
internal struct CDlgImportDatabase { }

[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct CDlgProgress { }

// number +0, text +4, parent window title +8, number +12, text +16
[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct SCommandLineInfo { }

[StructLayout(LayoutKind.Sequential, Size = 64)]
internal struct SArchiveScheduleData { }
