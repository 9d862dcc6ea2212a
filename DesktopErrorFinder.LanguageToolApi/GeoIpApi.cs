/*
 * Requests the URL in the GeoIpCountryUrl constant, blocking on each async call with .Result, and
 * returns the language list deserialized from the JSON reply; a non-success status or any thrown
 * exception yields null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using static DesktopErrorFinder.Common.Constants;

namespace DesktopErrorFinder.LanguageToolApi
{
  public class GeoIpApi
  {
    public static List<string>? GetGeoIp()
    {
      string geoIpApiCheckUrl = GeoIpCountryUrl;
      var geoIpInfo = new GeoIpInfo();

      try
      {
        using var httpClient = new HttpClient(
        )
        {
          BaseAddress = new Uri(geoIpApiCheckUrl)
        };
        using HttpResponseMessage response = httpClient
            .GetAsync(geoIpApiCheckUrl).Result;

        if (response.IsSuccessStatusCode)
        {
          // A null JSON body makes the next line return null.
          geoIpInfo = response.Content.ReadFromJsonAsync<GeoIpInfo>().Result;

          return geoIpInfo?.GeoIpLanguages;
        }
      }
      catch (Exception)
      {
        geoIpInfo.GeoIpCountry = null;
      }
      return null;
    }
  }
}
