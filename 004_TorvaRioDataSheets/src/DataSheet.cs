/*
 * Wraps a rectangular grid of strings whose first row holds column names and whose first column
 * holds row keys. The constructor builds every index once: ScanRows and ScanColumns fill
 * name-keyed dictionaries, positional arrays and ordered lists that all the accessors below only
 * read. The corner cell (0,0) is never used as a key.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using TorvaRio.DataSheets.Util;

namespace TorvaRio.DataSheets {

    public class DataSheet {

	private string[,] Data;
	private Dictionary<string, Dictionary<string, string>> rows;
	private Dictionary<string, Dictionary<string, string>> columns;
	private List<Tuple<string, Dictionary<string, string>>> rowsAsList;
	private List<Tuple<string, Dictionary<string, string>>> columnsAsList;
	private Dictionary<string, string[]> rowLists;
	private Dictionary<string, string[]> columnLists;

	private string name;

	/// <summary>
	/// Data must be assigned before the two scans, since both read it through RowCount, ColumnCount
	/// and GetValue.
	/// </summary>
	internal DataSheet(string[,] data, string name) {
	    Data = data;
	    this.name = name;
	    ScanRows();
	    ScanColumns();
	}

	public string Name {
	    get { return name; }
	}


	/// <summary>
	/// Counts the header row as well, so a sheet with three keyed rows reports 4.
	/// </summary>
	public int RowCount {
	    get { return Data.GetLength(0); }
	}

	public int ColumnCount {
	    get { return Data.GetLength(1); }
	}

	public string GetValue(int row, int column) {
	    return Data[row, column];
	}

	public bool HasRow(string key) {
	    return rows.ContainsKey(key);
	}

	public bool HasColumn(string key) {
	    return columns.ContainsKey(key);
	}

	/// <summary>
	/// Throws KeyNotFoundException for an unknown key, so call HasRow first when the key may be
	/// absent.
	/// </summary>
	public Dictionary<string, string> GetRow(string key) {
	    return rows[key];
	}

	/// <summary>
	/// Yields every data row in sheet order, including rows with empty or repeated keys that GetRow
	/// cannot reach.
	/// </summary>
	public IEnumerable<Tuple<string, Dictionary<string, string>>> Rows {
	    get {
		foreach (var kvpair in rowsAsList) {
		    yield return kvpair;
		}
	    }
	}

	public IEnumerable<Tuple<string, Dictionary<string, string>>> Columns {
	    get {
		foreach (var kvpair in columnsAsList) {
		    yield return kvpair;
		}
	    }
	}

	public Dictionary<string, string> GetColumn(string key) {
	    return columns[key];
	}

	/// <summary>
	/// Holds cells from column 1 onward by position, including cells under empty or repeated
	/// headers that the dictionary form drops.
	/// </summary>
	public string[] GetRowAsList(string key) {
	    return rowLists[key];
	}

	public string[] GetColumnAsList(string key) {
	    return columnLists[key];
	}

	/// <summary>
	/// For a grid with header row [_, a, b] and rows [x, 1, 2] and [x, 3, 4], rows["x"] is {a:1,
	/// b:2}: the first row with a key wins, and the second x appears only in rowsAsList.
	/// </summary>
	private void ScanRows() {
	    rows = new Dictionary<string, Dictionary<string, string>>();
	    rowLists = new Dictionary<string, string[]>();
	    rowsAsList = new List<Tuple<string, Dictionary<string, string>>>();
	    for (int i = 1; i < RowCount; i++) {
		var key = GetValue(i, 0);
		var dict = new Dictionary<string, string>();
		var list = new List<string>();
		for (int j = 1; j < ColumnCount; j++) {
		    var colname = GetValue(0, j);
		    // Within one row, the first column with a given name wins and later duplicates are
		    // skipped.
		    if (!string.IsNullOrEmpty(colname) && !dict.ContainsKey(colname)) {
			dict.Add(colname, GetValue(i, j));
		    }
		    list.Add(GetValue(i, j));
		}
		if (!string.IsNullOrEmpty(key) && !rows.ContainsKey(key)) {
		    rows.Add(key, dict);
		    rowLists.Add(key, list.ToArray());
		}
		// Added even when the key is empty or repeated, so this list keeps one entry per data row.
		rowsAsList.Add(Tuple.Create(key, dict));
	    }
	}

	/// <summary>
	/// Mirrors ScanRows with rows and columns swapped: each column is keyed by its header cell and
	/// indexed by the row keys in column 0.
	/// </summary>
	private void ScanColumns() {
	    columns = new Dictionary<string, Dictionary<string, string>>();
	    columnLists = new Dictionary<string, string[]>();
	    columnsAsList = new List<Tuple<string, Dictionary<string, string>>>();
	    for (int i = 1; i < ColumnCount; i++) {
		var key = GetValue(0, i);
		var dict = new Dictionary<string, string>();
		var list = new List<string>();
		for (int j = 1; j < RowCount; j++) {
		    var rowname = GetValue(j, 0);
		    if (!string.IsNullOrEmpty(rowname) && !dict.ContainsKey(rowname)) {
			dict.Add(rowname, GetValue(j, i));
		    }
		    list.Add(GetValue(j, i));
		}
		if (!string.IsNullOrEmpty(key) && !columns.ContainsKey(key)) {
		    columns.Add(key, dict);
		    columnLists.Add(key, list.ToArray());
		}
		columnsAsList.Add(Tuple.Create(key, dict));
	    }
	}


    }
}
