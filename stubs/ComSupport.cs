// Stand-in for the compiler's COM support (comutil): _bstr_t's data block, its conversions and errors.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct _bstr_t { internal struct Data_t { } }

internal class _com_error : System.Exception
{
	internal _com_error(int hr)
	{
		HResult = hr;
	}
}

internal unsafe partial class Module1
{
	internal static void _com_issue_error(int hr)
	{
		throw new _com_error(hr);
	}

	// _com_util::ConvertStringToBSTR
	internal static char* ConvertStringToBSTR(sbyte* pSrc)
	{
		fixed (char* text = Marshal.PtrToStringAnsi((System.IntPtr)pSrc))
		{
			return SysAllocString(text);
		}
	}

	// _bstr_t::Data_t::Data_t(const _bstr_t&, const _bstr_t&): the two texts joined, one reference
	internal static _bstr_t.Data_t* BstrDataConstruct(_bstr_t.Data_t* b, _bstr_t* s1, _bstr_t* s2)
	{
		fixed (char* text = BstrText(s1) + BstrText(s2))
		{
			*(char**)b = SysAllocString(text);
		}
		*(int*)((nint)b + 4) = 0;
		*(int*)((nint)b + 8) = 1;
		return b;
	}

	// _bstr_t's wide text, empty when it has no data
	internal static string BstrText(_bstr_t* b)
	{
		_bstr_t.Data_t* data = *(_bstr_t.Data_t**)b;
		return data == null ? "" : new string(*(char**)data);
	}
}
