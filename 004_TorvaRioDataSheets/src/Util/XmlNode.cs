/*
 * Reads XML byte by byte from a MemoryStream positioned just after a '<', building a tree of
 * XmlNode objects. LoadNode reads the tag name, then attributes through LoadAttribute, then either
 * ends a self-closing tag or collects text and recursively loaded child nodes until a closing tag.
 * Comments and <?xml declarations become '#comment' nodes that are not added as children.
 */
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace TorvaRio.DataSheets.Util {
  public class XmlNode
  {
    /// <summary>
    /// Reads until a terminator character, which is consumed and returned in term but left out of
    /// the result; on "abc&gt;d" with "&gt;" it returns "abc", sets term to '&gt;' and leaves the
    /// stream at 'd'.
    /// </summary>
    public static string ScanStreamIntoString(MemoryStream ms, string terminators, out char term)
    {
      var sb = new StringBuilder();
      sb.Length = 0;

      do {
        term = (char)ms.ReadByte();
        if (terminators.IndexOf(term) < 0) sb.Append(term);
        else {
          break;
        }
      } while (ms.Position < ms.Length);

      var name = sb.ToString();

      return name;
    }

    private string name;
    private string text;
    public string Name { get => name; protected set => name = value; }
    public string Value { get => text; protected set => text = value; }

    private static XmlNode LoadAttribute(MemoryStream ms)
    {
      char terminator;

      var node = new XmlNode();
      node.Name = ScanStreamIntoString(ms, " =", out terminator);
      // Skips the '=' and spaces up to the opening quote, so the value starts right after it.
      do {
        terminator = (char)ms.ReadByte();
        if (terminator == '"' || terminator == '\'') {
          break;
        }
      } while (ms.Position < ms.Length);

      node.Value = ScanStreamIntoString(ms, "\"'", out terminator);

      return node;
    }

    /// <summary>
    /// Consumes input through the first "--&gt;" or "?&gt;" and keeps nothing of it.
    /// </summary>
    private static XmlNode LoadCommentNode(MemoryStream ms)
    {
      bool closured = false;

      do {
        char c = (char)ms.ReadByte();
        if (c == '-' && ms.ReadByte() == (int)'-' && ms.ReadByte() == (int)'>') {
          closured = true;
        }

        if (c == '?' && ms.ReadByte() == (int)'>') {
          closured = true;
        }
      } while (!closured && ms.Position < ms.Length);

      return new XmlNode { Name = "#comment" };
    }

    public static XmlNode LoadNode(MemoryStream ms)
    {
      char term;
      var name = ScanStreamIntoString(ms, " >/\n", out term);
      if (name.StartsWith("!DOCTYPE")) {
        var version = ScanStreamIntoString(ms, ">", out term);
        if (version != "xml") {
          throw new System.Exception("Document is not XML");
        }
      }

      if (name.StartsWith("!--") || name.StartsWith("?xml")) {
        return LoadCommentNode(ms);
      }

      var node = new XmlNode();
      node.Name = name;

      // Attributes are read only when the name ended at a space or newline; the loop stops at '>'
      // or '/'.
      if (term != '>' && term != '/') {
        do {
          term = (char)ms.ReadByte();
          if (term != ' ' && term != '>' && term != '/') {
            // Step back one byte so LoadAttribute sees the first character of the attribute name.
            ms.Seek(-1, System.IO.SeekOrigin.Current);
            var attrib = LoadAttribute(ms);
            node.attributes.list.Add(attrib);
          }

          if (term == '>' || term == '/') {
            break;
          }
        } while (ms.Position < ms.Length);
      }

      if (term == '/') {
        ScanStreamIntoString(ms, ">", out term);
        return node;
      }

      StringBuilder value = new StringBuilder();

      bool closured = false;
      do {
        byte b;
        while ((b = (byte)ms.ReadByte()) != (int)'<' && ms.Position < ms.Length) {
          value.Append((char)b);
        }

        // Peek after '<': '/' starts a closing tag whose name is consumed without being checked
        // against this node's name; anything else is a child, so the stream steps back for
        // LoadNode to read its name.
        var term2 = (char)ms.ReadByte();
        if (term2 == '/') {
          ScanStreamIntoString(ms, ">", out term2);
          closured = true;
        } else {
          ms.Seek(-1, System.IO.SeekOrigin.Current);
          var child = LoadNode(ms);
          if (child.Name != "#comment") {
            node.children.Add(child);
          }
        }
      } while (!closured && ms.Position < ms.Length);

      // Value joins all text between child tags, whitespace included: "<a>x<b/>y</a>" gives Value
      // "xy" and one child named b.
      node.Value = value.ToString();
      return node;
    }

    public IEnumerable<XmlNode> ChildNodes { get { return this.children; } }

    /// <summary>
    /// Lets foreach iterate a node's children directly.
    /// </summary>
    public IEnumerator<XmlNode> GetEnumerator()
    {
      return this.ChildNodes.GetEnumerator();
    }

    public XmlAttributeCollection Attributes { get { return this.attributes; } }

    private XmlAttributeCollection attributes = new XmlAttributeCollection();
    private List<XmlNode> children = new List<XmlNode>();
  }
}
