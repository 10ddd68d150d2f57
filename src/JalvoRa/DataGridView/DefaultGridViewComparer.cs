using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections;


namespace JalvoRa.DataGridView
{  
	/// <summary>
	/// Keeps a multi-column sort order. The newest column is at the head of the list and each
	/// column has its own direction. Subclasses supply Compare.
	/// </summary>
	public abstract class GridViewCustomMultiComparer : IComparer
{
	/// <summary>
	/// For performance, columns are sorted in the SAME order they were added via ListView.Sort()
	/// For example, Sort("Last Name") followed by Sort("First Name") would result in sorting by
	/// Last name, then by First name (such that people with the same last name would be secondarily sorted by First name)
	/// </summary>
	/// <param name="sortColumn"></param>
	/// <param name="dir"></param>
	public void AddSort(object sortColumn, ListSortDirection dir)
	{
		//remove previous cached entries
		_sortingColumns[sortColumn] = dir;

		//remove previous cached column info list, we can't cache this info because arbitrary list could 
		//be sorted at any time by any column and we don't want the cached info to get out of order we cant clear it each time
		if (_sortColumnList.Contains(sortColumn))
			_sortColumnList.Remove(sortColumn);

		// Removing the column first and then inserting it at the head keeps each column in the
		// list only once and makes the latest one the primary key.
		_sortColumnList.Insert(0, sortColumn); //add to head of list so the later columns get sorted first
	}

	/// <summary>
	/// Clear all sort cache and stored column order
	/// </summary>
	public void ClearSort()
	{
		// Both collections are cleared together so the list never names a column that has no
		// direction.
		_sortingColumns.Clear();
		_sortColumnList.Clear();
	}

	/// <summary>
	/// For performance, columns are sorted in the SAME order they were added via ListView.Sort()
	/// For example, Sort("Last Name") followed by Sort("First Name") would result in sorting by
	/// Last name, then by First name (such that people with the same last name would be secondarily sorted by First name)
	/// </summary>
	/// <returns>list of columns in the order they should be sorted in</returns>
	protected List<object> GetSortColumnList()
	{
		// This returns the live list rather than a copy, so callers must not modify it.
		return _sortColumnList;
	}
		public abstract int Compare(object x, object y);

	protected Dictionary<Object, ListSortDirection> _sortingColumns = new Dictionary<Object, ListSortDirection>();
	private List<object> _sortColumnList = new List<object>(); 
}

	/// <summary>
	/// Compares the rows' values of each sort column through IComparer or IComparable on x's value,
	/// with the result negated for descending columns.
	/// </summary>
	public class DefaultGridViewComparer : GridViewCustomMultiComparer
	{
		public override int Compare(object x, object y)
		{
			int returnVal = 0;

			//loop through the list in the given order depending on which are the sorting columns, sort by column and direction
			foreach (object sortColumn in GetSortColumnList())
			{
				// Each pass compares the rows' values of the sort column, the property that it names.
				object vx = TypeDescriptor.GetProperties(x)[sortColumn.ToString()].GetValue(x);
				object vy = TypeDescriptor.GetProperties(y)[sortColumn.ToString()].GetValue(y);
				// IComparer takes priority over IComparable when the value implements both.
				IComparer comparer = vx as IComparer;
				if(comparer != null)
				{
					if (_sortingColumns[sortColumn] == ListSortDirection.Ascending)
						returnVal = comparer.Compare(vx, vy);
					else
						returnVal = -1 * comparer.Compare(vx, vy);
				} else if(vx is IComparable) {
					if (_sortingColumns[sortColumn] == ListSortDirection.Ascending)
						returnVal = ((IComparable)vx).CompareTo(vy);
					else
						returnVal = -1 * ((IComparable)vx).CompareTo(vy);
				} else
					throw new ArgumentException("FAILED comparing " + sortColumn + "\nInvalid parameters for comparison.  Property must implement either IComparer or IComparable, otherwise write your own custom comparison to use");

				//break out of loop as soon as we find a sort column that is not equal and we've sorted by it
				if (0 != returnVal)
					break;
			}

			// Returns 0 when there are no sort columns or when every column compares equal.
			return returnVal;
		}
	}
}
