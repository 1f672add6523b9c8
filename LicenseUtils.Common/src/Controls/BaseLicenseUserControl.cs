/*
 * Base for license editing controls; CompleteLicenseData returns its argument unchanged unless a
 * subclass overrides it.
 */
using System.Windows.Forms;
using LicenseUtils.Common.Contract;

namespace LicenseUtils.Common.Controls
{
  public class BaseLicenseUserControl : UserControl
  {
    public virtual object CompleteLicenseData(object licenseFile)
    {
      return licenseFile;
    }
  }
}
