using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Core;
using HotelBookingEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on the schema, on the port of the configured connection string.
    /// </summary>
    public class DatabaseFixture : IDisposable
    {
        readonly SqlServer.Server server;

        public DatabaseFixture()
        {
            string dataSource = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["HotelBookingEngine"].ConnectionString).DataSource;
            // Only Schema.sql from the test output folder is run, so the tests start with the
            // schema and no rows.
            server = new SqlServer.Server(Convert.ToInt32(dataSource.Split(',')[1]), new[] { Path.Combine(AppContext.BaseDirectory, "Schema.sql") });
            server.Start();
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }

    public class HotelCityTests : IClassFixture<DatabaseFixture>
    {
        static void Insert(string table, Dictionary<string, object> values)
        {
            List<SqlParameter> paramList = values.Select(v => new SqlParameter("@" + v.Key, v.Value)).ToList();
            // Column names go into the text as given and values go as parameters: City with
            // GTCityId=1 and CityName gives INSERT INTO City (GTCityId,CityName) VALUES
            // (@GTCityId,@CityName).
            Dal.ExecuteNonQury(Dal.CommandType.Text, "INSERT INTO " + table + " (" + String.Join(",", values.Keys) + ") VALUES (" + String.Join(",", values.Keys.Select(k => "@" + k)) + ")", paramList);
        }

        [Fact]
        public void LoadMergesTheSupplierCodesOfEveryCityRow()
        {
            Insert("City", new Dictionary<string, object> { ["GTCityId"] = 1, ["CityName"] = "Paris", ["CountryName"] = "France", ["HotelBeds"] = "A1", ["W2M"] = "W12" });
            Insert("City", new Dictionary<string, object> { ["GTCityId"] = 1, ["CityName"] = "Paris 2", ["CountryName"] = "Elsewhere", ["HotelBeds"] = "B2" });
            Insert("City", new Dictionary<string, object> { ["GTCityId"] = 1, ["HotelBeds"] = "A1", ["W2M"] = "W1" });

            // The name fields are expected to come from the first of the three rows, and the codes
            // in row order with the repeated A1 kept once.
            HotelCity city = new HotelCity().Load(1);

            Assert.Equal(1, city.GTCityId);
            Assert.Equal("Paris", city.CityName);
            Assert.Equal("France", city.CountryName);
            Assert.Equal("A1,B2", city.HotelBedsCode);
            // W1 is part of W12 but is a code of its own.
            Assert.Equal("W12,W1", city.W2MCode);
        }

        [Fact]
        public void LoadWithDestinationIdJoinsTheDestinationsRowsUnderItsName()
        {
            Insert("City", new Dictionary<string, object> { ["GTCityId"] = 2, ["DestinationId"] = 20, ["DestinationName"] = "Riviera", ["CityName"] = "Nice", ["HotelBeds"] = "N1" });
            Insert("City", new Dictionary<string, object> { ["GTCityId"] = 3, ["DestinationId"] = 20, ["DestinationName"] = "Riviera", ["CityName"] = "Cannes", ["HotelBeds"] = "C1" });

            // Destination 20 is expected to bring in city 3's codes after city 2's and to put the
            // destination name in CityName.
            HotelCity city = new HotelCity().Load(2, 20);

            Assert.Equal("Riviera", city.CityName);
            Assert.Equal("N1,C1", city.HotelBedsCode);
        }

        [Fact]
        public void LoadWithHotelIdReadsTheHotelCodesAndClearsTheCityCodesTheHotelLacks()
        {
            Insert("City", new Dictionary<string, object> { ["GTCityId"] = 4, ["HotelBeds"] = "H4", ["W2M"] = "W4" });
            Insert("HotelInfo", new Dictionary<string, object> { ["GTHotelId"] = 400, ["GTCityId"] = 4, ["HotelBeds"] = "HB400", ["SunHotels"] = "SH400" });

            HotelCity city = new HotelCity().Load(4, 0, 400);

            Assert.Equal("HB400", city.HotelBedsHC);
            Assert.Equal("H4", city.HotelBedsCode);
            Assert.Equal("SH400", city.SunHotelHC);
            Assert.Null(city.W2MHC);
            Assert.Equal("", city.W2MCode);
        }

        [Fact]
        public void LoadOfACityWithoutRowsReturnsAnEmptyCityAndWritesTheAuditLine()
        {
            TextWriter standardError = Console.Error;
            StringWriter audit = new StringWriter();
            // Audit.Add writes to Console.Error, so the line is captured here; finally restores
            // the real writer even when an assertion fails.
            Console.SetError(audit);
            try
            {
                HotelCity city = new HotelCity().Load(999);

                Assert.Equal(0, city.GTCityId);
                Assert.Null(city.CityName);
                Assert.Contains("LoadCity", audit.ToString());
            }
            finally
            {
                Console.SetError(standardError);
            }
        }

        [Fact]
        public void UpdateCityInsertsTheSupplierCityThenUpdatesIt()
        {
            HotelCity city = new HotelCity { CityName = "Lyon", CountryISOCode = "FR", CountryName = "France", SupplierCityId = "LYS", SupplierId = 7, Latitude = "45.76", Longitude = "4.83" };
            // Each call is expected to report one row; the single row found afterwards for
            // supplier 7 then shows that the second call changed that row, now holding its
            // CityName, instead of adding one.
            Assert.Equal(1, city.UpdateCity());
            city.CityName = "Lyon Centre";
            Assert.Equal(1, city.UpdateCity());

            DataTable rows = Dal.GetDatByDataSet(Dal.CommandType.Text, "SELECT CityName, Latitude FROM SupplierCity WHERE SupplierId = @SupplierId", new List<SqlParameter> { new SqlParameter("@SupplierId", 7) }).Tables[0];
            Assert.Single(rows.Rows);
            Assert.Equal("Lyon Centre", rows.Rows[0]["CityName"]);
            Assert.Equal("45.76", rows.Rows[0]["Latitude"]);
        }

        [Fact]
        public void UpdateCityHandsADatabaseErrorToTheCaller()
        {
            // SupplierCityId is required, and null is sent as a missing parameter.
            Assert.Throws<SqlException>(() => new HotelCity { CityName = "Nowhere", SupplierId = 8 }.UpdateCity());
        }

        [Fact]
        public void GetHotelListMatchesNamesWithoutCaseAndServesLaterCallsFromTheCache()
        {
            Insert("HotelInfo", new Dictionary<string, object> { ["GTHotelId"] = 600, ["HotelName"] = "Grand Hotel Azur", ["GTCityId"] = 6, ["HotelBeds"] = "HB600" });
            Insert("HotelInfo", new Dictionary<string, object> { ["GTHotelId"] = 601, ["HotelName"] = "Beach Inn", ["W2M"] = "W601" });

            string xml = new HotelCity().GetHotelList("AZUR");

            Assert.Contains("<HotelName>Grand Hotel Azur</HotelName>", xml);
            Assert.DoesNotContain("Beach Inn", xml);

            Insert("HotelInfo", new Dictionary<string, object> { ["GTHotelId"] = 602, ["HotelName"] = "Azur Palace", ["W2M"] = "W602" });
            // Hotel 602 matches as well but arrives after the first call; it stays absent because
            // the list is kept in WCFCache, which is process-wide, so a GetHotelList call in any
            // earlier test would fix that list too.
            Assert.DoesNotContain("Azur Palace", new HotelCity().GetHotelList("azur"));
        }
    }
}
