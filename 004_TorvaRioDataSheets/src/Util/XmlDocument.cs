/*
 * Parses a string into a list of top-level XmlNode objects and finds them by name. Create copies
 * the text into a MemoryStream, skips to each '<' and lets XmlNode.LoadNode read the element after
 * it. SelectSingleNode searches only that top-level list, returning the first exact name match or
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TorvaRio.DataSheets.Util {
  public class XmlDocument
  {
    private string data;

    private List<XmlNode> nodes;

    public static XmlDocument Create(string data)
    {
      var doc = new XmlDocument();
      doc.nodes = new List<XmlNode>();
      doc.data = data;

      var stream = new System.IO.MemoryStream();
      var sw = new System.IO.StreamWriter(stream);
      sw.Write(data);
      sw.Flush();

      stream.Position = 0;

      try {
        while (stream.Position < stream.Length) {
          // Eat input until we reach the next tag
          while (stream.ReadByte() != (int)'<' && stream.Position < stream.Length)
            ;

          if (stream.Position < stream.Length) {
            doc.nodes.Add(XmlNode.LoadNode(stream));
          }
        }

        return doc;
      } catch (Exception) {
        return null;
      }
    }

    public XmlNode SelectSingleNode(string name)
    {
      foreach (var node in this.nodes) {
        if (node.Name == name) {
          return node;
        }
      }

      return null;
    }
  }
}
