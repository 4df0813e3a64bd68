/*
 * Keeps an RTF document's list table as paired collections. Each raw list string goes into a
 * string list, and its parsed identifiers go into an object list at the same index, with separate
 * pairs for existing entries, new entries and list overrides. AddListString and
 * AddListOverrideString fill these pairs. The Exists and GetNew methods read the identifier
 * objects from both the existing and the new pair, either to test whether an ID is used or to hand
 * out an unused one. Dispose sets every collection to null, so all other members need an instance
 * that has not been disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace AldaTec
{
	/// <summary>
	/// Structure of list 
	/// </summary>
	public class CyleTecListObject
	{
		/// <summary>
		/// Identifiers are held as strings, but ExistsListID, ExistsListTemplateID and the ID
		/// allocators parse ListID and ListTemplateID with Convert.ToInt32, so those methods need
		/// them to hold decimal integers.
		/// </summary>
		public string ListTemplateID, ListID, ListName, StrForCompare;
		
		public CyleTecListObject(string ListTemplateID, string ListID, string ListName, string StrForCompare)
		{
			this.ListTemplateID = ListTemplateID;
			this.ListID = ListID;
			this.ListName = ListName;
			this.StrForCompare = StrForCompare;
		}
	}
	
	/// <summary>
	/// Structure of list override
	/// </summary>
	public class CyleTecListOverrideObject
	{
		public string ListID, LsID, StrForCompare;
		
		public CyleTecListOverrideObject(string ListID, string LsID, string StrForCompare)
		{
			this.ListID = ListID;
			this.LsID = LsID;
			this.StrForCompare = StrForCompare;
		}
	}

	/// <summary>
	/// Lists table of RTF-files
	/// </summary>
	public class CyleTecListTable : IDisposable
	{		
		/// <summary>
		/// Disposed_ makes a second call return at once. After disposal every collection property
		/// returns null, and the add, exists and ID methods throw on the null collections.
		/// </summary>
		public virtual void Dispose()
		{
			if (Disposed_) return;
			FListPicture = "";
			FListString = "";
			FListOverrideString = "";
			FList = null;
			FListObj = null;
			FListNew = null;
			FListNewObj = null;
			FListOverride = null;
			FListOverrideObj = null;
			FListOverrideNew = null;
			FListOverrideNewObj = null;
			FPictList = null;
			FPictListObj = null;
			FPictListNew = null;
			FPictListNewObj = null;
			Rng = null;
			Disposed_ = true;
		}

		/// <summary>
		/// Every collection starts empty and non-null. Rng is only used to draw an ID once the
		/// largest ID in use has reached Int32.MaxValue.
		/// </summary>
		public CyleTecListTable()
		{
			FListPicture = "";
			FListString = "";
			FListOverrideString = "";
			FList = new List<string>();
			FListObj = new ArrayList();
			FListNew = new List<string>();
			FListNewObj = new ArrayList();
			FListOverride = new List<string>();
			FListOverrideObj = new ArrayList();
			FListOverrideNew = new List<string>();
			FListOverrideNewObj = new ArrayList();
			FPictList = new List<string>();
			FPictListObj = new ArrayList();
			FPictListNew = new List<string>();
			FPictListNewObj = new ArrayList();
			Rng = new Random();
		}
		
		public System.Collections.Generic.List<string> List { get { return FList; } }
		public System.Collections.ArrayList ListObj { get { return FListObj; } }
		public System.Collections.Generic.List<string> ListNew { get { return FListNew; } }
		public System.Collections.ArrayList ListNewObj { get { return FListNewObj; } }
		public System.Collections.Generic.List<string> ListOverride { get { return FListOverride; } }
		public System.Collections.ArrayList ListOverrideObj { get { return FListOverrideObj; } }
		
		public System.Collections.Generic.List<string> ListOverrideNew { get { return FListOverrideNew; } }
		public System.Collections.ArrayList ListOverrideNewObj { get { return FListOverrideNewObj; } }
		public System.Collections.Generic.List<string> PictList { get { return FPictList; } }
		public System.Collections.Generic.List<string> PictListNew { get { return FPictListNew; } }
		
		/// <summary>
		/// Adds the string and its identifier object to the same pair in one call, so List[i] and
		/// ListObj[i] (or ListNew[i] and ListNewObj[i]) describe the same entry. IsNew picks the
		/// pair.
		/// </summary>
		public void AddListString(bool IsNew, string s, string ListTemplateID, string ListID, string ListName, string StrForCompare)
		{
			if (!IsNew)
			{
				FList.Add(s);
				FListObj.Add(new CyleTecListObject(ListTemplateID, ListID, ListName, StrForCompare));
			}
			else
			{
				FListNew.Add(s);
				FListNewObj.Add(new CyleTecListObject(ListTemplateID, ListID, ListName, StrForCompare));
			}
		}
		
		public void AddListOverrideString(bool IsNew, string s, string ListID, string LsID, string StrForCompare)
		{
			if (!IsNew)
			{
				FListOverride.Add(s);
				FListOverrideObj.Add(new CyleTecListOverrideObject(ListID, LsID, StrForCompare));
			}
			else
			{
				FListOverrideNew.Add(s);
				FListOverrideNewObj.Add(new CyleTecListOverrideObject(ListID, LsID, StrForCompare));
			}
		}		
		
		/// <summary>
		/// Determines if is present in lists table list with the specified ListID
		/// </summary>
		/// <param name="n">List ID</param>
		/// <returns>Flag of presence</returns>
		public bool ExistsListID(int n)
		{
			int i;
			bool Result = false;
		
			// Scans existing entries, then new ones, and returns on the first match. The result is
			// false only after both lists have been scanned in full, parsing every ListID on each
			// call.
			for (i = 0; i <= FListObj.Count - 1; i++)
				if (Convert.ToInt32(((CyleTecListObject)FListObj[i]).ListID) == n)
				{
					Result = true;
					return Result;
				}
				
			for (i = 0; i <= FListNewObj.Count - 1; i++)
				if (Convert.ToInt32(((CyleTecListObject)FListNewObj[i]).ListID) == n)
				{
					Result = true;
					return Result;
				}
				
			return Result;
		}
		
		/// <summary>
		/// Determines if is present in lists table list with the specified ListTemplateID
		/// </summary>
		/// <param name="n">List template ID</param>
		/// <returns>Flag of presence</returns>
		public bool ExistsListTemplateID(int n)
		{
			int i;
			bool Result = false;
			
			for (i = 0; i <= FListObj.Count - 1; i++)
				if (Convert.ToInt32(((CyleTecListObject)FListObj[i]).ListTemplateID) == n)
				{
					Result = true;
					return Result;
				}

			for (i = 0; i <= FListNewObj.Count - 1; i++)
				if (Convert.ToInt32(((CyleTecListObject)FListNewObj[i]).ListTemplateID) == n)
				{
					Result = true;
					return Result;
				}
			return Result;
		}
		
		/// <summary>
		/// Returns new free list ID
		/// </summary>
		/// <returns>New list ID</returns>
		public int GetNewListID()
		{
			int i;
			int Max = 0;
		
			// Max starts from the first stored ID rather than 0, so a table holding only IDs below
			// -6 yields the largest of them plus one: with just "-10" the result is -9. With both
			// lists empty, Max stays 0 and the result is 1.
			if (FListObj.Count > 0)
				Max = Convert.ToInt32(((CyleTecListObject)FListObj[0]).ListID);
			else
				if (FListNewObj.Count > 0)
					Max = Convert.ToInt32(((CyleTecListObject)FListNewObj[0]).ListID);

			for (i = 0; i <= FListObj.Count - 1; i++)
			{
				int n = Convert.ToInt32(((CyleTecListObject)FListObj[i]).ListID);
				if (n > Max)
					Max = n;
			}
			for (i = 0; i <= FListNewObj.Count - 1; i++)
			{
				int n = Convert.ToInt32(((CyleTecListObject)FListNewObj[i]).ListID);
				if (n > Max)
					Max = n;
			}
			// A maximum from -6 to -1 is treated as 0, so IDs "-3" and "-5" give 1, not -2. With
			// IDs "3" and "7", Max is 7 and the result is 8.
			if (Max >= -6 && Max <= -1)
				Max = 0;
			int n2, Result;
			// Max + 1 cannot be used here, so a non-negative ID is drawn from Rng until
			// ExistsListID reports that it is unused.
			if (Max == System.Int32.MaxValue)
			{
				do
					n2 = Rng.Next(int.MaxValue);
				while (ExistsListID(n2) || n2 == -5 || n2 == -4 || n2 == -3 || n2 == -2 || n2 == -1);
			    Result = n2;
			}
			else
				Result = Max + 1;
			return Result;
		}
		
		/// <summary>
		/// Returns new free list template ID
		/// </summary>
		/// <returns>New list template ID</returns>
		public int GetNewListTemplateID()
		{
			int i;
			int Max;
			Max = 0;
			if (FListObj.Count > 0)
				Max = Convert.ToInt32(((CyleTecListObject)FListObj[0]).ListTemplateID);
			else
				if (FListNewObj.Count > 0)
					Max = Convert.ToInt32(((CyleTecListObject)FListNewObj[0]).ListTemplateID);
			for (i = 0; i <= FListObj.Count - 1; i++)
			{
				int n = Convert.ToInt32(((CyleTecListObject)FListObj[i]).ListTemplateID);
				if (n > Max)
					Max = n;
			}
			for (i = 0; i <= FListNewObj.Count - 1; i++)
			{
				int n = Convert.ToInt32(((CyleTecListObject)FListNewObj[i]).ListTemplateID);
				if (n > Max)
					Max = n;
			}
			// Only a maximum of exactly -2 is reset to 0, giving 1. Any other negative maximum,
			// such as -5, gives -4.
			if (Max == -2)
				Max = 0;
			int n2, Result;
			// As in GetNewListID: at Int32.MaxValue, random IDs are drawn until
			// ExistsListTemplateID finds one unused.
			if (Max == System.Int32.MaxValue)
			{
				do
					n2 = Rng.Next(int.MaxValue);
				while (ExistsListTemplateID(n2) || n2 == -1);
				Result = n2;
			}
			else
				Result = Max + 1;
			return Result;
		}
		
		/// <summary>
		/// Returns new free ls ID
		/// </summary>
		/// <returns>New ls ID</returns>
		public int GetNewLsID()
		{
			int i;
			int Max;
	
			Max = 0;
			if (FListOverrideObj.Count > 0)
				Max = Convert.ToInt32(((CyleTecListOverrideObject)FListOverrideObj[0]).LsID);
			else
				if (FListOverrideNewObj.Count > 0)
					Max = Convert.ToInt32(((CyleTecListOverrideObject)FListOverrideNewObj[0]).LsID);
			for (i = 0; i <= FListOverrideObj.Count - 1; i++)
			{
				int n = Convert.ToInt32(((CyleTecListOverrideObject)FListOverrideObj[i]).LsID);
				if (n > Max)
					Max = n;
			}
			for (i = 0; i <= FListOverrideNewObj.Count - 1; i++)
			{
				int n = Convert.ToInt32(((CyleTecListOverrideObject)FListOverrideNewObj[i]).LsID);
				if (n > Max)
					Max = n;
			}
			// No range reset or random draw applies here: LsIDs "1" and "2" give 3, none gives 1,
			// and a maximum of Int32.MaxValue wraps to Int32.MinValue in the default unchecked
			// context.
			int Result = Max + 1;
			return Result;
		}
		
		/// <summary>
		/// Backing fields for the public properties. Being protected internal, they can be replaced
		/// directly by code in this assembly, outside the paired add methods.
		/// </summary>
		protected internal string FListPicture;
		protected internal string FListString;
		protected internal string FListOverrideString;
		protected internal List<string> FList;
		protected internal ArrayList FListObj;
		protected internal List<string> FListNew;
		protected internal ArrayList FListNewObj;
		protected internal List<string> FListOverride;
		protected internal ArrayList FListOverrideObj;
		protected internal List<string> FListOverrideNew;
		protected internal ArrayList FListOverrideNewObj;
		protected internal List<string> FPictList;
		protected internal ArrayList FPictListObj;
		protected internal List<string> FPictListNew;
		protected internal ArrayList FPictListNewObj;
		protected internal Random Rng;
		
		protected internal bool Disposed_ = false;
	}
}
