/*
 * Turns an XML feed of sheet documents into a list of entries. The list's public Create selects
 * the "feed" node and passes each "entry" child to the entry factory, keeping the feed node as
 * RawData. Each entry takes its title, a key and a worksheets link from its own children.
 */
using System;
using System.Collections.Generic;
using TorvaRio.DataSheets.Util;

namespace TorvaRio.DataSheets.Google
{
    public class GoogleSheetDocumentEntry
    {
        public string Key;

        /* workbook title */
        public string Name;

        internal string WorksheetsRef;

        public static GoogleSheetDocumentEntry Create(XmlNode node)
        {
            // These placeholders remain when a child is absent, so an entry missing some children
            // still yields an object.
            var name = "<unnamed>";
            var key = "<unknown>";
            var worksheetsRef = "<unknown>";

            foreach (var child in node.ChildNodes) {
                if(child.Name == "title") {
                    name = child.Value;
                }
                if(child.Name == "id") {
                    // Keeps the text after the last slash, so ".../abc123" gives "abc123"; with no
                    // slash LastIndexOf returns -1 and the whole value is kept.
                    key = child.Value.Substring(child.Value.LastIndexOf('/')+1);
                }
                if(child.Name == "link") {
                    var rel = child.Attributes.GetNamedItem("rel");
                    if(rel != null) {
                        // Any link whose rel contains "schemas" sets the reference, and a later
                        // match overwrites an earlier one.
                        if(rel.Value.Contains("schemas")) {
                            worksheetsRef = child.Attributes.GetNamedItem("href").Value;
                        }
                    }
                }
            }
            return new GoogleSheetDocumentEntry {
                Key = key,
                Name = name,
                WorksheetsRef = worksheetsRef
            };
        }
    }

    public class GoogleSheetDocumentList
    {
        public GoogleSheetDocumentEntry[] Documents;

        internal XmlNode RawData;

        public static GoogleSheetDocumentList Create(XmlDocument document)
        {
            return Create(document.SelectSingleNode("feed"));
        }

        static GoogleSheetDocumentList Create(XmlNode node)
        {
            var entries = new List<GoogleSheetDocumentEntry>();
            // A node not named "feed" gives null rather than an empty list.
            if (node.Name == "feed")
            {
                foreach (var child in node.ChildNodes)
                {
                    // Only "entry" children become entries, added in document order; other
                    // children are skipped.
                    if (child.Name == "entry")
                    {
                        entries.Add(GoogleSheetDocumentEntry.Create(child));                            
                    }
                }
                return new GoogleSheetDocumentList
                {
                    Documents = entries.ToArray(),
                    RawData = node
                };
            }
            else
            {
                return null;
            }
        }
    }
}
