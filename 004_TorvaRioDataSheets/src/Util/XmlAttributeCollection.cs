using System.Collections.Generic;

namespace TorvaRio.DataSheets.Util {
  /// <summary>
  /// A node's attributes, in document order, each a node with Name and Value.
  /// </summary>
  public class XmlAttributeCollection
  {
    internal List<XmlNode> list = new List<XmlNode>();

    /// <summary>
    /// The first attribute with exactly this name, or null.
    /// </summary>
    public XmlNode GetNamedItem(string name)
    {
      foreach (var attribute in list) {
        if (attribute.Name == name) {
          return attribute;
        }
      }

      return null;
    }
  }
}
