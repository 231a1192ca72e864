/*
 * Plain holder for a country code and name, region and city.
 */
using UnityEngine;

public class Location
{
    public string country_code;
    public string country_name;
    public string region_name;
    public string city_name;
}
