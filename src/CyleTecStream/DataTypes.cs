/*
 * Holds a byte buffer that is read and written as characters, and a table that maps old integers
 * to new ones. Pairs are appended unsorted. The first lookup after an addition sorts the table by
 * old value, and both lookups then binary-search that order. A second Dispose on either type does
 * nothing.
 */
namespace CyleTecStream;

using System;

public struct TEKkwAction {
	public string n;
	public EKkwActionMethod a;
	public ushort proc;
	public TEKkwAction (string n,EKkwActionMethod a,ushort proc) {
		this.n = n;
		this.a = a;
		this.proc = proc;
	}
}

public class EkGetMem : IDisposable {
	internal byte[] FMem;
	protected internal bool Disposed_;

	public byte[] Mem => FMem;

	public char this[int index] {
		get => GetItem(index);
		set => SetItem(index , value);
	}

	/// <summary>
	/// Resizing the null field allocates a zero-filled array of Size bytes.
	/// </summary>
	public EkGetMem (int Size) => Array.Resize<byte>(ref FMem , Size);

	protected internal char GetItem (int index) => Convert.ToChar(FMem[index]);

	/// <summary>
	/// Only the low byte of the character is stored, so U+0141 is written as 0x41 and reads back as
	/// 'A'.
	/// </summary>
	protected internal void SetItem (int index,char Value) => FMem[index] = (byte)Value;

	public void Dispose () {
		if (Disposed_) {
			return;
		}
		// After this, Mem is an empty array rather than null.
		Array.Resize<byte>(ref FMem , 0);
		Disposed_ = true;
	}
}

public class EKReplTable : IDisposable {
	internal EKReplCell[] FRepl;
	internal int FReplCount;
	internal bool FReplSorted;
	protected internal bool Disposed_;

	public EKReplTable () {
		FRepl = null;
		FReplCount = 0;
		FReplSorted = false;
	}

	/// <summary>
	/// This is a quicksort on the old value with the middle element as pivot. Equal keys may be
	/// swapped, so the order among duplicates is not kept.
	/// </summary>
	private static void SortReplTable_Sort (EKReplTable Self,int l,int r) {
		var i = l;
		var j = r;
		var x = Self.FRepl[(l + r) / 2].old;
		do {
			while (Self.FRepl[i].old < x) {
				i++;
			}
			for (; x < Self.FRepl[j].old; j--) {
			}
			if (i <= j) {
				var w = Self.FRepl[i];
				Self.FRepl[i] = Self.FRepl[j];
				Self.FRepl[j] = w;
				i++;
				j--;
			}
		} while (i <= j);
		if (l < j) {
			SortReplTable_Sort(Self , l , j);
		}
		if (i >= r) {
			return;
		}
		SortReplTable_Sort(Self , i , r);
	}

	protected internal void SortReplTable () {
		SortReplTable_Sort(this , 0 , FReplCount - 1);
		FReplSorted = true;
	}

	/// <summary>
	/// Duplicate old values are accepted, and a lookup returns whichever copy the search reaches.
	/// </summary>
	protected internal void AddRepl (int vrepl,int vnew) {
		FReplCount++;
		Array.Resize<EKReplCell>(ref FRepl , FReplCount);
		FRepl[FReplCount - 1].old = vrepl;
		FRepl[FReplCount - 1].new_ = vnew;
		FReplSorted = false;
	}

	protected internal int Old2New (int n) {
		var Result = n;
		if (FReplCount != 0) {
			if (!FReplSorted) {
				SortReplTable();
			}
			var Low = 0;
			var High = (FRepl != null ? FRepl.Length : 0) - 1;
			do {
				// The range shrinks until Low and High are adjacent, and then both ends are
				// checked. For example, with olds 2, 5, 9 and n of 9: Mid is 1, Low becomes 1, the
				// loop stops, and High's entry supplies new_. A missing n is returned unchanged.
				var Mid = Low + (int)Math.Round((High - Low) / 2d);
				if (n == FRepl[Mid].old) {
					Low = Mid;
					break;
				}
				if (n < FRepl[Mid].old) {
					High = Mid;
				} else {
					Low = Mid;
				}
			} while (High - Low >= 2);
			if (n == FRepl[Low].old) {
				Result = FRepl[Low].new_;
			} else if (n == FRepl[High].old) {
				Result = FRepl[High].new_;
			}
		}
		return Result;
	}

	/// <summary>
	/// This uses the same search as Old2New but reports only whether n is present.
	/// </summary>
	protected internal bool Exists (int n) {
		int h;
		int i, j;
		var Result = false;
		if (FReplCount != 0) {
			if (!FReplSorted) {
				SortReplTable();
			}
			i = 0;
			j = (FRepl != null ? FRepl.Length : 0) - 1;
			do {
				h = i + (int)Math.Round((j - i) / 2d);
				if (n == FRepl[h].old) {
					i = h;
					break;
				}
				if (n < FRepl[h].old) {
					j = h;
				} else {
					i = h;
				}
			} while (j - i >= 2);
			if (n == FRepl[i].old) {
				Result = true;
			} else if (n == FRepl[j].old) {
				Result = true;
			}
		}
		return Result;
	}

	public virtual void Dispose () {
		if (Disposed_) {
			return;
		}
		FRepl = null;
		Disposed_ = true;
	}
}
