// Stand-in for the Unity engine: UnityEngine.WWWForm, form fields posted by WWW (url-encoded).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
  public class WWWForm
  {
    private readonly StringBuilder fields = new StringBuilder();

    public void AddField(string fieldName, string value)
    {
      if (fields.Length > 0) fields.Append('&');
      fields.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? string.Empty));
    }

    public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

    /// <summary>The request body: the fields as application/x-www-form-urlencoded.</summary>
    public byte[] data { get { return Encoding.UTF8.GetBytes(fields.ToString()); } }

    public Dictionary<string, string> headers
    {
      get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
    }
  }
}
