/*
 * Holds the JSON reply fields; both stay null when absent.
 */
using System.Collections.Generic;

namespace DesktopErrorFinder.LanguageToolApi
{
  public class GeoIpInfo
  {
    public List<string>? GeoIpLanguages { get; set; }
    public string? GeoIpCountry { get; set; }
  }
}
