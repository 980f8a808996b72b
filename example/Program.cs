/*
 * Command-line driver that runs one HotelCity operation chosen by the first argument and writes
 * its result to standard output, or a usage line to standard error when the verb or the argument
 * count does not fit.
 */
using System;
using System.Reflection;
using Core;
using HotelBookingEngine;

namespace Example
{
    /// <summary>
    /// Calls HotelCity as the booking engine does:
    ///   load &lt;GTCityId&gt; [DestinationId [HotelId]]
    ///   hotels &lt;text&gt;
    ///   save &lt;CityName&gt; &lt;CountryISOCode&gt; &lt;CountryName&gt; &lt;SupplierCityId&gt; &lt;SupplierId&gt; &lt;Latitude&gt; &lt;Longitude&gt;
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 1 && args[0] == "load")
            {
                // Missing ids pass 0, so "load 5 20" calls Load(5, 20, 0); a non-numeric id makes
                // Convert.ToInt32 throw.
                HotelCity city = new HotelCity().Load(Convert.ToInt32(args[1]), args.Length > 2 ? Convert.ToInt32(args[2]) : 0, args.Length > 3 ? Convert.ToInt32(args[3]) : 0);
                Console.WriteLine(Common.Serialize(city));
                foreach (PropertyInfo property in typeof(HotelCity).GetProperties())
                {
                    object value = property.GetValue(city);
                    // value as string is null for a property that is not a string, so after the
                    // XML only string properties named …Code or …HC that hold text are printed.
                    if ((property.Name.EndsWith("Code") || property.Name.EndsWith("HC")) && !String.IsNullOrEmpty(value as string))
                        Console.WriteLine(property.Name + "=" + value);
                }
            }
            else if (args.Length > 1 && args[0] == "hotels")
                Console.WriteLine(new HotelCity().GetHotelList(args[1]));
            else if (args.Length > 7 && args[0] == "save")
            {
                // Reached only with all seven values present; SupplierId must be numeric, while
                // the coordinates stay text.
                HotelCity city = new HotelCity();
                city.CityName = args[1];
                city.CountryISOCode = args[2];
                city.CountryName = args[3];
                city.SupplierCityId = args[4];
                city.SupplierId = Convert.ToInt32(args[5]);
                city.Latitude = args[6];
                city.Longitude = args[7];
                Console.WriteLine(city.UpdateCity());
            }
            else
                Console.Error.WriteLine("usage: load <GTCityId> [DestinationId [HotelId]] | hotels <text> | save <CityName> <CountryISOCode> <CountryName> <SupplierCityId> <SupplierId> <Latitude> <Longitude>");
        }
    }
}
