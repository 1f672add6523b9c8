/*
 * Holds the shared license fields and serializes the object, including any derived class's
 * properties, to an XML string, resetting the UTC creation time first.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using LicenseUtils.Common.Controls;
using LicenseUtils.Common.Data;

namespace LicenseUtils.Common.Contract
{
  public class LicenseFileBase
  {
    public virtual string ProductName { get; set; }
    public virtual string FriendlyProductName { get; set; }
    public LicenseType LicenseType { get; set; }
    public string VersionNumber { get; set; }
    public string Customer { get; set; }
    public string SwyxServerMaster { get; set; }
    public string SwyxServerStandBy { get; set; }

    /// <summary>
    /// Stored in UTC and converted to local time only when read through CreatedOn.
    /// </summary>
    private DateTime _createdOn = DateTime.UtcNow;
    public DateTime CreatedOn
    {
      get { return _createdOn.ToLocalTime(); }
    }

    public virtual UserControl GetRelatedUserControl()
    {
      return new UserControl();
    }

    public string SerializeToXml()
    {
      _createdOn = DateTime.UtcNow;

      // GetType() yields the runtime type, so derived license classes serialize with their own
      // properties.
      XmlSerializer xmlSerializer = new XmlSerializer(GetType());

      string serializedString;
      using (StringWriter textWriter = new Utf8StringWriter())
      {
        xmlSerializer.Serialize(textWriter, this);
        serializedString = textWriter.ToString();
      }

      return serializedString;
    }
  }
}
