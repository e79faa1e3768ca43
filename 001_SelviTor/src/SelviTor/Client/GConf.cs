/*
 * Holds sheet data as named tables of string cells that Unity serializes with the component.
 * ToTable copies a DataSheet cell by cell and unescapes three HTML entities on the way. GetData
 * finds a stored table by name and hands back its rows as plain string sequences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorvaRio.DataSheets;
using UnityEngine;
using SelviTor.Utility;

namespace SelviTor.Client
{
    public class GConf : MonoBehaviour
    {
        #region  Save to resources system

        /// <summary>
        /// One sheet row with its cells in column order, and enumerating a row walks Data directly.
        /// </summary>
        [Serializable]
        public class Row : IEnumerable<string>
        {
            public List<string> Data = new List<string>();

            IEnumerator IEnumerable.GetEnumerator()
            {
                return Data.GetEnumerator();
            }

            public IEnumerator<string> GetEnumerator()
            {
                return Data.GetEnumerator();
            }
        }

        [Serializable]
        public class Table : IEnumerable<Row>
        {
            public string Name;
            public List<Row> Rows = new List<Row>();

            IEnumerator IEnumerable.GetEnumerator()
            {
                return Rows.GetEnumerator();
            }

            public IEnumerator<Row> GetEnumerator()
            {
                return Rows.GetEnumerator();
            }
        }

        /// <summary>
        /// Public list of serializable tables, so Unity stores it with the component and GetData
        /// searches it.
        /// </summary>
        public List<Table> SheetData;

        /// <summary>
        /// Null becomes an empty string. "&amp;amp;" is replaced last, so "&amp;amp;lt;" turns into
        /// "&amp;lt;" rather than "&lt;", because the first two replacements find no match in it.
        /// </summary>
        private string FixDataSheetsValue(string val)
        {
            return (val ?? string.Empty)
                .Replace("&lt;", "<")
                .Replace("&gt;", ">")
                .Replace("&amp;", "&");
        }

        private Table ToTable(string name, DataSheet sheet)
        {
            Table table = new Table() {
                Name = name
            };

            // Every row gets exactly ColumnCount cells, read as GetValue(row, column).
            for (int i = 0; i < sheet.RowCount; i++)
            {
                Row row = new Row();
                for (int j = 0; j < sheet.ColumnCount; j++)
                {
                    row.Data.Add(FixDataSheetsValue(sheet.GetValue(i, j)));
                }
                table.Rows.Add(row);
            }

            return table;
        }

        /// <summary>
        /// Linear scan where the first table with a matching name wins if names repeat. The cast
        /// works because Row implements IEnumerable&lt;string&gt;, and an unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        public IEnumerable<IEnumerable<string>> GetData(string sheetName)
        {
            foreach (var data in SheetData)
            {
                if (data.Name == sheetName)
                {
                    return data.Rows.Cast<IEnumerable<string>>();
                }
            }

            throw new KeyNotFoundException(Str.Format("sheet {0} not found", sheetName));
        }

        #endregion
    }
}
