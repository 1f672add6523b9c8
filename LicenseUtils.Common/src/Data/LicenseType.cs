/*
 * License tiers, each with an explicit integer value; zero, the default, is Trial.
 */
namespace LicenseUtils.Common.Data
{
  public enum LicenseType
  {
    Trial = 0,
    Standard = 1,
    Professional = 2,
    CallCenter = 3,
  }
}
