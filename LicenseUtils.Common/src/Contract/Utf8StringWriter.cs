using System.IO;
using System.Text;

namespace LicenseUtils.Common.Contract
{
  /// <summary>
  /// StringWriter that reports UTF-8, so serialized XML declares utf-8 instead of utf-16.
  /// </summary>
  public class Utf8StringWriter : StringWriter
  {
    public override Encoding Encoding
    {
      get { return Encoding.UTF8; }
    }
  }
}
