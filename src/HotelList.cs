namespace HotelBookingEngine
{
    /// <summary>
    /// One hotel of the list that GetHotelList caches and searches.
    /// </summary>
    public class HotelList
    {
        public int GTHotelId { get; set; }
        public string HotelName { get; set; }
        public int GTCityId { get; set; }
        public string CityName { get; set; }
        public string DestinationName { get; set; }
        public string CountryName { get; set; }
    }
}
