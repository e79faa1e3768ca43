// Stand-in for Google's spreadsheets: a spreadsheet's worksheets and their cells, loaded from tab-separated files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Stubs.GoogleSheets
{
  public class Worksheet
  {
    public string Id;
    public string Title;
    public int RowCount;
    public int ColCount;
    /// <summary>Input values by 1-based (row, col); empty cells are absent.</summary>
    public readonly SortedDictionary<(int Row, int Col), string> Cells = new SortedDictionary<(int, int), string>();

    public void SetCell(int row, int col, string value)
    {
      if (string.IsNullOrEmpty(value)) Cells.Remove((row, col));
      else Cells[(row, col)] = value;
      RowCount = Math.Max(RowCount, row);
      ColCount = Math.Max(ColCount, col);
    }

    public int LastRow { get { return Cells.Count == 0 ? 0 : Cells.Keys.Max(k => k.Row); } }

    /// <summary>The list feed's column names: the header row's values, lower case, letters, digits, '-' and '.' only.</summary>
    public Dictionary<string, int> ColumnNames()
    {
      var names = new Dictionary<string, int>();
      foreach (var cell in Cells.Where(c => c.Key.Row == 1))
      {
        var name = new string(cell.Value.ToLowerInvariant().Where(ch => char.IsLetterOrDigit(ch) || ch == '-' || ch == '.').ToArray());
        if (name.Length > 0 && !names.ContainsKey(name)) names.Add(name, cell.Key.Col);
      }
      return names;
    }
  }

  public class Spreadsheet
  {
    public string Key;
    public readonly List<Worksheet> Worksheets = new List<Worksheet>();
    private int nextId = 6;

    /// <summary>A folder is a spreadsheet (its name is the key); each *.tsv file in it, by name, a worksheet.</summary>
    public static Spreadsheet Load(string folder)
    {
      var spreadsheet = new Spreadsheet { Key = Path.GetFileName(folder) };
      foreach (var file in Directory.GetFiles(folder, "*.tsv").OrderBy(f => f, StringComparer.Ordinal))
      {
        var sheet = spreadsheet.AddWorksheet(Path.GetFileNameWithoutExtension(file), 0, 0);
        var lines = File.ReadAllLines(file, Encoding.UTF8);
        for (int r = 0; r < lines.Length; r++)
        {
          var values = lines[r].Split('\t');
          for (int c = 0; c < values.Length; c++)
            sheet.SetCell(r + 1, c + 1, values[c]);
        }
      }
      return spreadsheet;
    }

    public Worksheet AddWorksheet(string title, int rowCount, int colCount)
    {
      var sheet = new Worksheet { Id = "od" + nextId++, Title = title, RowCount = rowCount, ColCount = colCount };
      Worksheets.Add(sheet);
      return sheet;
    }

    public Worksheet Find(string id) { return Worksheets.FirstOrDefault(w => w.Id == id); }
  }
}
