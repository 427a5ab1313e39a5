/// <summary>
/// Plain data holder for a geolocation lookup: continent, country, region, city, postal code, time
/// zone and coordinates. ToString lists each field on its own line.
/// </summary>
public class GeolocationResponse
{
	public string Continent;

	public string CountryCode;

	public string ContinentName;

	public string CountryName;

	public string City;

	public string PostalCode;

	public string RegionCode;

	public string RegionName;

	public string TimeZone;

	public float Lat;

	public float Lon;

	public override string ToString()
	{
		return "Continent: " + Continent + "\nCountryCode: " + CountryCode + "\nContinentName: " + ContinentName + "\nCountryName: " + CountryName + "\nCity: " + City + "\nPostalCode: " + PostalCode + "\nRegionCode: " + RegionCode + "\nRegionName: " + RegionName + "\nTimezone: " + TimeZone + "\nLat: " + Lat + "\nLon " + Lon;
	}
}
