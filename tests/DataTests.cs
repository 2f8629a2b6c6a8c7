/*
 * Unit tests that lay out MFC-shaped blocks by hand with @new and raw offsets (arrays, list nodes,
 * dates, BSTR data) and check Module1's element access, archive round trips, list clean-up,
 * _bstr_t handling, HRESULT-to-exception mapping, date comparison and span setting. Storing and
 * loading in one test share a MemoryStream; the test rewinds it through Position between
 * MakeArchive calls.
 */
using System;
using System.IO;
using Xunit;
using static Module1;

public unsafe class DataTests
{
	// a CArray of n pointers 1..n: data +4, size +8, max +12
	static CWindowArray* Array(int n)
	{
		int* array = (int*)@new(20u);
		int* data = (int*)@new((uint)n * 4u);
		for (int i = 0; i < n; i++)
		{
			data[i] = i + 1;
		}
		*(int**)(array + 1) = data;
		// Size and max are both n, so the buffer is full, and grow-by at +16 stays zero.
		array[2] = array[3] = n;
		return (CWindowArray*)array;
	}

	[Fact]
	public void WindowArrayElementAtAndRoundTrip()
	{
		CWindowArray* array = Array(3);
		// Element 2 is the third pointer, value 3; -1 and 3 fall outside 0..size-1 and throw.
		Assert.Equal(3, (int)*WindowArrayElementAt(array, 2));
		Assert.Throws<CInvalidArgException>(() => WindowArrayElementAt(array, -1));
		Assert.Throws<CInvalidArgException>(() => WindowArrayElementAt(array, 3));
		MemoryStream stream = new MemoryStream();
		SerializeWindowArray(array, MakeArchive(stream, false));
		stream.Position = 0;
		// Starting from one element forces the load to resize the array to the three stored ones,
		// so size +8 then reads 3.
		CWindowArray* loaded = Array(1);
		SerializeWindowArray(loaded, MakeArchive(stream, true));
		Assert.Equal(3, *(int*)((nint)loaded + 8));
		Assert.Equal(new[] { 1, 2, 3 }, new[] { (int)*WindowArrayElementAt(loaded, 0), (int)*WindowArrayElementAt(loaded, 1), (int)*WindowArrayElementAt(loaded, 2) });
	}

	[Fact]
	public void ElementSerializationChecksBufferAndLength()
	{
		MemoryStream stream = new MemoryStream();
		CArchive* storing = MakeArchive(stream, false);
		// A null buffer is accepted with a count of 0 but throws for a count of 1, whatever the
		// element type.
		SerializeButtonElements(storing, (CBCGPButton**)*(int**)((nint)Array(2) + 4), 2);
		SerializeHandleElements(storing, (HWND__**)*(int**)((nint)Array(1) + 4), 1);
		SerializeWindowElements(storing, null, 0);
		Assert.Throws<CInvalidArgException>(() => SerializeWindowElements(storing, null, 1));
		Assert.Throws<CInvalidArgException>(() => SerializeHandleElements(storing, null, 1));
		Assert.Throws<CInvalidArgException>(() => SerializeButtonElements(storing, null, 1));
		stream.Position = 0;
		CArchive* loading = MakeArchive(stream, true);
		int* buttons = stackalloc int[2];
		int* handle = stackalloc int[1];
		SerializeButtonElements(loading, (CBCGPButton**)buttons, 2);
		SerializeHandleElements(loading, (HWND__**)handle, 1);
		Assert.True(buttons[0] == 1 && buttons[1] == 2 && handle[0] == 1);
		// Position 8 leaves fewer bytes than two elements ask for, so the short read throws cause
		// 3, CArchiveException::endOfFile.
		stream.Position = 8;
		Assert.Equal(3, Assert.Throws<CArchiveException>(() => SerializeWindowElements(loading, (CWnd**)buttons, 2)).m_cause);
		stream.Position = 8;
		Assert.Equal(3, Assert.Throws<CArchiveException>(() => SerializeHandleElements(loading, (HWND__**)buttons, 2)).m_cause);
		stream.Position = 8;
		Assert.Equal(3, Assert.Throws<CArchiveException>(() => SerializeButtonElements(loading, (CBCGPButton**)buttons, 2)).m_cause);
	}

	[Fact]
	public void ListsRemoveAllTailAndNext()
	{
		foreach (bool handles in new[] { false, true })
		{
			int* list = (int*)@new(24u);
			int* node = (int*)@new(12u);
			node[2] = 42;
			// One node (next +0, prev +4, data +8 = 42) is head +4, tail +8 and free-list entry
			// +16; the count at +12 is 1, and +20 holds a plex block whose zero first word ends
			// the chain.
			list[1] = list[2] = list[4] = (int)node;
			list[3] = 1;
			list[5] = (int)@new(8u);
			if (handles)
			{
				Assert.Equal(42, (int)*HandleListGetTail((CHandleList*)list));
				HandleListRemoveAll((CHandleList*)list);
				Assert.Throws<CInvalidArgException>(() => HandleListGetTail((CHandleList*)list));
			}
			else
			{
				PointerListRemoveAll((CPointerList*)list);
			}
			// Whichever list type is used, RemoveAll must zero head, tail, count, free list and
			// block chain.
			Assert.Equal(new[] { 0, 0, 0, 0, 0 }, new[] { list[1], list[2], list[3], list[4], list[5] });
		}
		int* second = (int*)@new(12u);
		int* first = (int*)@new(12u);
		*(int**)first = second;
		StringAssign((ATL.CStringT*)(second + 2), "second");
		__POSITION** position = (__POSITION**)@new(4u);
		*position = (__POSITION*)first;
		// The first call returns first's data and moves the position to second. The second call
		// returns "second" and nulls the position, so a third call throws.
		StringListGetNext(null, position);
		Assert.Equal("second", new string(*(char**)StringListGetNext(null, position)));
		Assert.True(*position == null);
		Assert.Throws<CInvalidArgException>(() => StringListGetNext(null, position));
	}

	[Fact]
	public void BstrConstructAppendAndRelease()
	{
		_bstr_t text, empty;
		fixed (byte* ansi = new byte[] { 97, 98, 0 })
		{
			BstrConstruct(&text, (sbyte*)ansi);
		}
		BstrConstruct(&empty, (char*)null);
		Assert.True(*(char**)*(_bstr_t.Data_t**)&empty == null);
		// Appending the text to itself joins "ab" and "ab" into "abab" in a Data_t that the test
		// expects to have 0 at +4 and a reference count of 1 at +8.
		BstrAppend(&text, &text);
		Assert.Equal("abab", BstrText(&text));
		_bstr_t.Data_t* data = *(_bstr_t.Data_t**)&text;
		Assert.True(*(int*)((nint)data + 4) == 0 && *(int*)((nint)data + 8) == 1);
		*(int*)((nint)data + 8) = 2;
		// Raising the count to 2 makes the release leave 1 and keep the text; BstrFree then clears
		// the _bstr_t, and freeing the empty one must not throw.
		Assert.Equal(1u, BstrDataRelease(data));
		Assert.Equal("abab", new string(*(char**)data));
		BstrFree(&text);
		Assert.True(*(void**)&text == null);
		BstrFree(&empty);
	}

	[Fact]
	public void ThrowOleErrorChoosesTheException()
	{
		// E_OUTOFMEMORY (0x8007000E) becomes CMemoryException; E_FAIL (0x80004005) becomes
		// COleException carrying the code.
		Assert.Throws<CMemoryException>(() => ThrowOleError(-2147024882));
		Assert.Equal(-2147467259, Assert.Throws<COleException>(() => ThrowOleError(-2147467259)).m_sc);
	}

	static ATL.COleDateTime* Date(double value, int status)
	{
		// COleDateTime is a 16-byte block: the date as a double at +0 and the status at +8 (0
		// valid, 1 invalid).
		double* date = (double*)@new(16u);
		*date = value;
		*(int*)(date + 1) = status;
		return (ATL.COleDateTime*)date;
	}

	[Fact]
	public void DatesCompareAndSpansSet()
	{
		Assert.True(DateIsEarlier(Date(1.0, 0), Date(2.0, 0)) && DateIsLater(Date(2.0, 0), Date(1.0, 0)));
		Assert.False(DateIsEarlier(Date(1.0, 1), Date(2.0, 0)) || DateIsLater(Date(2.0, 0), Date(1.0, 1)));
		// Negative OLE dates count the fraction forward from the day, so -1.25 (06:00) comes
		// before -1.5 (12:00) even though it is numerically larger.
		Assert.True(DateIsEarlier(Date(-1.25, 0), Date(-1.5, 0)) && DateIsLater(Date(-1.5, 0), Date(-1.25, 0)));
		Assert.False(DateIsEarlier(Date(-1.5, 0), Date(-1.25, 0)) || DateIsLater(Date(-1.25, 0), Date(-1.5, 0)));
		double* span = stackalloc double[2];
		// 1 day and 12 hours gives 1.5 days with status 0, while -3615898 days is expected to set
		// status 1.
		DateTimeSpanSet((ATL.COleDateTimeSpan*)span, 1, 12, 0, 0);
		Assert.True(span[0] == 1.5 && *(int*)(span + 1) == 0);
		DateTimeSpanSet((ATL.COleDateTimeSpan*)span, -3615898, 0, 0, 0);
		Assert.Equal(1, *(int*)(span + 1));
	}

	[Fact]
	public void ObjectBaseWritesNothing()
	{
		CObject* obj = (CObject*)@new(4u);
		MemoryStream stream = new MemoryStream();
		ObjectSerialize(obj, MakeArchive(stream, false));
		ObjectAssertValid(obj);
		ObjectDump(obj, null);
		ObjectDestruct(obj);
		DeleteAllocation(obj);
		// The base CObject serialization writes no bytes at all.
		Assert.Equal(0, stream.Length);
	}
}
