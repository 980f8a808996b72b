/*
 * Reads city rows, and optionally one hotel's supplier row, from the database into a HotelCity
 * object that carries per-supplier code lists. It also saves a city through a stored procedure and
 * searches a cached hotel list by name. Load runs one or two SELECT statements in a single Dal
 * call and copies the scalar city fields from the first row. It then merges supplier codes from
 * every matched row into comma-separated strings kept in private fields that the Code properties
 * expose, and a second result set, present only with a hotel id, fills the HC properties.
 * UpdateCity sends the object's own properties as stored procedure parameters, and GetHotelList
 * fills a WCFCache entry on first use and returns a serialized, filtered copy of it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Core;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    /// <summary>
    /// Holds one city's identity, country fields, coordinates and per-supplier code lists. Load
    /// builds and returns a fresh instance instead of filling the one it is called on, so callers
    /// must use its return value.
    /// </summary>
    public class HotelCity
    {
        /// <summary>
        /// Looks up City rows whose GTCityId equals pCityId or, when DestinationId is positive,
        /// whose DestinationId matches, so several rows can come back. A positive HotelId appends a
        /// second statement against HotelInfo whose result feeds the HC properties.
        /// </summary>
        public HotelCity Load(int pCityId, int DestinationId = 0, int HotelId = 0, string landmark = "")
        {
            // Members that no column fills stay null or zero, and that is what callers see for
            // absent data.
            HotelCity m = new HotelCity();
            // The whole lookup sits in one try block, so the first failure at any step skips every
            // later step, including the hotel pass.
            try
            {
                // Both statements travel in one text command separated by a semicolon, so the
                // DataSet holds Tables[0] for cities and, only when HotelId > 0, Tables[1] for the
                // hotel. For pCityId 12 and DestinationId 5 the filter reads GTCityId=12 or
                // DestinationId=5.
                DataSet ds = Dal.GetDatByDataSet(Dal.CommandType.Text, "Select * From City(nolock) Where GTCityId=" + pCityId.ToString() + (DestinationId > 0 ? " or DestinationId=" + DestinationId.ToString() : "") + (HotelId > 0 ? ";Select HotelBeds,W2M,TotalStay,YouTravel,Abreu,Miki,SerhsTourism,Travellanda,WHL,DOTW,ExtraNet,HotelsPro,ASA,TBO,Stuba,Olympia,AceRooms,RTS,Travco_MasterCodes,MagicRooms,SunHotels,RateHawk,Restel From HotelInfo Where GTHotelId=" + HotelId.ToString() + ";" : ""), null);
                DataTable dt = ds.Tables[0];
                if (dt != null)
                {
                    // With no matching city rows, Rows[0] throws here and the catch logs it, so
                    // Load returns an empty HotelCity. GTCityId is taken from the argument, not
                    // the column, and only when row 0 has a non-empty GTCityId; a first row
                    // matched only through DestinationId with no GTCityId leaves it at 0.
                    if (dt.Rows[0]["GTCityId"] != DBNull.Value && !String.IsNullOrEmpty(dt.Rows[0]["GTCityId"].ToString()))
                        m.GTCityId = pCityId;
                    // Scalar fields come from row 0 alone; when several rows match, the other rows
                    // only feed the supplier code lists below.
                    if (dt.Rows[0]["CityId"] != DBNull.Value) m.CityId = Convert.ToInt32(dt.Rows[0]["CityId"]);
                    // With a positive DestinationId, CityName takes row 0's DestinationName when
                    // present and falls back to its CityName otherwise.
                    if (DestinationId > 0 && dt.Rows[0]["DestinationName"] != DBNull.Value)
                        m.CityName = Convert.ToString(dt.Rows[0]["DestinationName"]);
                    else
                    {
                        if (dt.Rows[0]["CityName"] != DBNull.Value) m.CityName = Convert.ToString(dt.Rows[0]["CityName"]);
                    }
                    // A null column leaves the member null rather than an empty string.
                    if (dt.Rows[0]["CountryCode"] != DBNull.Value) m.CountryCode = Convert.ToString(dt.Rows[0]["CountryCode"]);
                    if (dt.Rows[0]["CountryCode_A3"] != DBNull.Value) m.CountryCode_A3 = Convert.ToString(dt.Rows[0]["CountryCode_A3"]);
                    if (dt.Rows[0]["CountryName"] != DBNull.Value) m.CountryName = Convert.ToString(dt.Rows[0]["CountryName"]);
                    if (dt.Rows[0]["Latitude"] != DBNull.Value) m.Latitude = Convert.ToString(dt.Rows[0]["Latitude"]);
                    if (dt.Rows[0]["Longitude"] != DBNull.Value) m.Longitude = Convert.ToString(dt.Rows[0]["Longitude"]);
                    // Every matched row is visited, row 0 included. Each column name read here
                    // must exist in the City result: an unknown name makes the DataRow indexer
                    // throw, and the catch then ends Load with only the lists built so far.
                    for (int i = 0; i <= dt.Rows.Count - 1; i++)
                    {
                        // Each supplier field builds up a comma-separated list across all matched
                        // rows. A value is appended only when the list is empty or does not
                        // already hold that code. For example, rows "A1", "B2", "A1" give "A1,B2".
                        if (dt.Rows[i]["HotelBeds"] != DBNull.Value && (String.IsNullOrEmpty(m._hotelBedsCode) || !m._hotelBedsCode.Split(',').Contains(Convert.ToString(dt.Rows[i]["HotelBeds"])))) m._hotelBedsCode = m._hotelBedsCode + (!String.IsNullOrEmpty(m._hotelBedsCode) ? "," : "") + Convert.ToString(dt.Rows[i]["HotelBeds"]);
                        // The fields start as null. The first append sees IsNullOrEmpty, adds no
                        // comma, and null + "" + "7" yields "7". Split(',') then compares whole
                        // codes, so an existing "17" does not block a new "7".
                        if (dt.Rows[i]["W2M"] != DBNull.Value && (String.IsNullOrEmpty(m._w2MCode) || !m._w2MCode.Split(',').Contains(Convert.ToString(dt.Rows[i]["W2M"])))) m._w2MCode = m._w2MCode + (!String.IsNullOrEmpty(m._w2MCode) ? "," : "") + Convert.ToString(dt.Rows[i]["W2M"]);
                        if (dt.Rows[i]["TotalStay"] != DBNull.Value && (String.IsNullOrEmpty(m._totalStayCode) || !m._totalStayCode.Split(',').Contains(Convert.ToString(dt.Rows[i]["TotalStay"])))) m._totalStayCode = m._totalStayCode + (!String.IsNullOrEmpty(m._totalStayCode) ? "," : "") + Convert.ToString(dt.Rows[i]["TotalStay"]);
                        if (dt.Rows[i]["YouTravel"] != DBNull.Value && (String.IsNullOrEmpty(m._youTravelCode) || !m._youTravelCode.Split(',').Contains(Convert.ToString(dt.Rows[i]["YouTravel"])))) m._youTravelCode = m._youTravelCode + (!String.IsNullOrEmpty(m._youTravelCode) ? "," : "") + Convert.ToString(dt.Rows[i]["YouTravel"]);
                        if (dt.Rows[i]["Abreu"] != DBNull.Value && (String.IsNullOrEmpty(m._abreuCode) || !m._abreuCode.Split(',').Contains(Convert.ToString(dt.Rows[i]["Abreu"])))) m._abreuCode = m._abreuCode + (!String.IsNullOrEmpty(m._abreuCode) ? "," : "") + Convert.ToString(dt.Rows[i]["Abreu"]);
                        if (dt.Rows[i]["Miki"] != DBNull.Value && (String.IsNullOrEmpty(m._mikiCode) || !m._mikiCode.Split(',').Contains(Convert.ToString(dt.Rows[i]["Miki"])))) m._mikiCode = m._mikiCode + (!String.IsNullOrEmpty(m._mikiCode) ? "," : "") + Convert.ToString(dt.Rows[i]["Miki"]);
                        if (dt.Rows[i]["SerhsTourism"] != DBNull.Value && (String.IsNullOrEmpty(m._serhsTourismCode) || !m._serhsTourismCode.Split(',').Contains(Convert.ToString(dt.Rows[i]["SerhsTourism"])))) m._serhsTourismCode = m._serhsTourismCode + (!String.IsNullOrEmpty(m._serhsTourismCode) ? "," : "") + Convert.ToString(dt.Rows[i]["SerhsTourism"]);
                        if (dt.Rows[i]["Travellanda"] != DBNull.Value && (String.IsNullOrEmpty(m._travellandaCode) || !m._travellandaCode.Split(',').Contains(Convert.ToString(dt.Rows[i]["Travellanda"])))) m._travellandaCode = m._travellandaCode + (!String.IsNullOrEmpty(m._travellandaCode) ? "," : "") + Convert.ToString(dt.Rows[i]["Travellanda"]);
                        if (dt.Rows[i]["WHL"] != DBNull.Value && (String.IsNullOrEmpty(m._whlCode) || !m._whlCode.Split(',').Contains(Convert.ToString(dt.Rows[i]["WHL"])))) m._whlCode = m._whlCode + (!String.IsNullOrEmpty(m._whlCode) ? "," : "") + Convert.ToString(dt.Rows[i]["WHL"]);
                        if (dt.Rows[i]["DOTW"] != DBNull.Value && (String.IsNullOrEmpty(m._dOTWCode) || !m._dOTWCode.Split(',').Contains(Convert.ToString(dt.Rows[i]["DOTW"])))) m._dOTWCode = m._dOTWCode + (!String.IsNullOrEmpty(m._dOTWCode) ? "," : "") + Convert.ToString(dt.Rows[i]["DOTW"]);
                        if (dt.Rows[i]["ExtraNet"] != DBNull.Value && (String.IsNullOrEmpty(m._extranetcode) || !m._extranetcode.Split(',').Contains(Convert.ToString(dt.Rows[i]["ExtraNet"])))) m._extranetcode = m._extranetcode + (!String.IsNullOrEmpty(m._extranetcode) ? "," : "") + Convert.ToString(dt.Rows[i]["ExtraNet"]);
                        if (dt.Rows[i]["HotelsPro"] != DBNull.Value && (String.IsNullOrEmpty(m._hotelsprocode) || !m._hotelsprocode.Split(',').Contains(Convert.ToString(dt.Rows[i]["HotelsPro"])))) m._hotelsprocode = m._hotelsprocode + (!String.IsNullOrEmpty(m._hotelsprocode) ? "," : "") + Convert.ToString(dt.Rows[i]["HotelsPro"]);
                        if (dt.Rows[i]["ASA"] != DBNull.Value && (String.IsNullOrEmpty(m._asacode) || !m._asacode.Split(',').Contains(Convert.ToString(dt.Rows[i]["ASA"])))) m._asacode = m._asacode + (!String.IsNullOrEmpty(m._asacode) ? "," : "") + Convert.ToString(dt.Rows[i]["ASA"]);
                        if (dt.Rows[i]["TBO"] != DBNull.Value && (String.IsNullOrEmpty(m._tbocode) || !m._tbocode.Split(',').Contains(Convert.ToString(dt.Rows[i]["TBO"])))) m._tbocode = m._tbocode + (!String.IsNullOrEmpty(m._tbocode) ? "," : "") + Convert.ToString(dt.Rows[i]["TBO"]);
                        if (dt.Rows[i]["Stuba"] != DBNull.Value && (String.IsNullOrEmpty(m._stubacode) || !m._stubacode.Split(',').Contains(Convert.ToString(dt.Rows[i]["Stuba"])))) m._stubacode = m._stubacode + (!String.IsNullOrEmpty(m._stubacode) ? "," : "") + Convert.ToString(dt.Rows[i]["Stuba"]);
                        // Illusions feeds only the city list; the hotel statement selects no
                        // Illusions column, and no HC property is filled for it.
                        if (dt.Rows[i]["Illusions"] != DBNull.Value && (String.IsNullOrEmpty(m._illusionscode) || !m._illusionscode.Split(',').Contains(Convert.ToString(dt.Rows[i]["Illusions"])))) m._illusionscode = m._illusionscode + (!String.IsNullOrEmpty(m._illusionscode) ? "," : "") + Convert.ToString(dt.Rows[i]["Illusions"]);
                        if (dt.Rows[i]["Olympia"] != DBNull.Value && (String.IsNullOrEmpty(m._olympiacode) || !m._olympiacode.Split(',').Contains(Convert.ToString(dt.Rows[i]["Olympia"])))) m._olympiacode = m._olympiacode + (!String.IsNullOrEmpty(m._olympiacode) ? "," : "") + Convert.ToString(dt.Rows[i]["Olympia"]);
                        if (dt.Rows[i]["AceRooms"] != DBNull.Value && (String.IsNullOrEmpty(m._aceroomscode) || !m._aceroomscode.Split(',').Contains(Convert.ToString(dt.Rows[i]["AceRooms"])))) m._aceroomscode = m._aceroomscode + (!String.IsNullOrEmpty(m._aceroomscode) ? "," : "") + Convert.ToString(dt.Rows[i]["AceRooms"]);
                        if (dt.Rows[i]["RTS"] != DBNull.Value && (String.IsNullOrEmpty(m._rtscode) || !m._rtscode.Split(',').Contains(Convert.ToString(dt.Rows[i]["RTS"])))) m._rtscode = m._rtscode + (!String.IsNullOrEmpty(m._rtscode) ? "," : "") + Convert.ToString(dt.Rows[i]["RTS"]);
                        // The city list reads the Travco column, while the hotel pass fills
                        // TravcoHC from Travco_MasterCodes.
                        if (dt.Rows[i]["Travco"] != DBNull.Value && (String.IsNullOrEmpty(m._travcocode) || !m._travcocode.Split(',').Contains(Convert.ToString(dt.Rows[i]["Travco"])))) m._travcocode = m._travcocode + (!String.IsNullOrEmpty(m._travcocode) ? "," : "") + Convert.ToString(dt.Rows[i]["Travco"]);
                        if (dt.Rows[i]["MagicRooms"] != DBNull.Value && (String.IsNullOrEmpty(m._magicroomscode) || !m._magicroomscode.Split(',').Contains(Convert.ToString(dt.Rows[i]["MagicRooms"])))) m._magicroomscode = m._magicroomscode + (!String.IsNullOrEmpty(m._magicroomscode) ? "," : "") + Convert.ToString(dt.Rows[i]["MagicRooms"]);
                        if (dt.Rows[i]["RateHawk"] != DBNull.Value && (String.IsNullOrEmpty(m._ratehawkcode) || !m._ratehawkcode.Split(',').Contains(Convert.ToString(dt.Rows[i]["RateHawk"])))) m._ratehawkcode = m._ratehawkcode + (!String.IsNullOrEmpty(m._ratehawkcode) ? "," : "") + Convert.ToString(dt.Rows[i]["RateHawk"]);
                        if (dt.Rows[i]["TravelPack"] != DBNull.Value && (String.IsNullOrEmpty(m._travelpackcode) || !m._travelpackcode.Split(',').Contains(Convert.ToString(dt.Rows[i]["TravelPack"])))) m._travelpackcode = m._travelpackcode + (!String.IsNullOrEmpty(m._travelpackcode) ? "," : "") + Convert.ToString(dt.Rows[i]["TravelPack"]);
                        if (dt.Rows[i]["Paximum"] != DBNull.Value && (String.IsNullOrEmpty(m._paximumCode) || !m._paximumCode.Split(',').Contains(Convert.ToString(dt.Rows[i]["Paximum"])))) m._paximumCode = m._paximumCode + (!String.IsNullOrEmpty(m._paximumCode) ? "," : "") + Convert.ToString(dt.Rows[i]["Paximum"]);
                        if (dt.Rows[i]["WebBeds"] != DBNull.Value && (String.IsNullOrEmpty(m._webBedsCode) || !m._webBedsCode.Split(',').Contains(Convert.ToString(dt.Rows[i]["WebBeds"])))) m._webBedsCode = m._webBedsCode + (!String.IsNullOrEmpty(m._webBedsCode) ? "," : "") + Convert.ToString(dt.Rows[i]["WebBeds"]);
                        // WebbedsSunHotelsCode is built from the WebBeds column as well, so for
                        // the same rows it ends up equal to WebBedsCode.
                        if (dt.Rows[i]["WebBeds"] != DBNull.Value && (String.IsNullOrEmpty(m._WebbedsSunHotelsCode) || !m._WebbedsSunHotelsCode.Split(',').Contains(Convert.ToString(dt.Rows[i]["WebBeds"])))) m._WebbedsSunHotelsCode = m._WebbedsSunHotelsCode + (!String.IsNullOrEmpty(m._WebbedsSunHotelsCode) ? "," : "") + Convert.ToString(dt.Rows[i]["WebBeds"]);
                        // FitRuumsCode also reads the WebBeds column, which gives a third copy of
                        // the same list.
                        if (dt.Rows[i]["WebBeds"] != DBNull.Value && (String.IsNullOrEmpty(m._fitRuumsCode) || !m._fitRuumsCode.Split(',').Contains(Convert.ToString(dt.Rows[i]["WebBeds"])))) m._fitRuumsCode = m._fitRuumsCode + (!String.IsNullOrEmpty(m._fitRuumsCode) ? "," : "") + Convert.ToString(dt.Rows[i]["WebBeds"]);
                        // This line goes through the GoglobalTravelCode property, which reads and
                        // writes _goglobaltravel, so it has the same effect as a direct field
                        // write.
                        if (dt.Rows[i]["GoGlobalTravel"] != DBNull.Value && (String.IsNullOrEmpty(m.GoglobalTravelCode) || !m.GoglobalTravelCode.Split(',').Contains(Convert.ToString(dt.Rows[i]["GoGlobalTravel"])))) m.GoglobalTravelCode = m.GoglobalTravelCode + (!String.IsNullOrEmpty(m.GoglobalTravelCode) ? "," : "") + Convert.ToString(dt.Rows[i]["GoGlobalTravel"]);
                        if (dt.Rows[i]["Infinite"] != DBNull.Value && (String.IsNullOrEmpty(m._infinitecode) || !m._infinitecode.Split(',').Contains(Convert.ToString(dt.Rows[i]["Infinite"])))) m._infinitecode = m._infinitecode + (!String.IsNullOrEmpty(m._infinitecode) ? "," : "") + Convert.ToString(dt.Rows[i]["Infinite"]);
                        if (dt.Rows[i]["Darina"] != DBNull.Value && (String.IsNullOrEmpty(m._darinaCode) || !m._darinaCode.Split(',').Contains(Convert.ToString(dt.Rows[i]["Darina"])))) m._darinaCode = m._darinaCode + (!String.IsNullOrEmpty(m._darinaCode) ? "," : "") + Convert.ToString(dt.Rows[i]["Darina"]);
                        if (dt.Rows[i]["Restel"] != DBNull.Value && (String.IsNullOrEmpty(m._restel) || !m._restel.Split(',').Contains(Convert.ToString(dt.Rows[i]["Restel"])))) m._restel = m._restel + (!String.IsNullOrEmpty(m._restel) ? "," : "") + Convert.ToString(dt.Rows[i]["Restel"]);
                        // The Yalgo column fills _yalagocode, which YalagoCode exposes.
                        if (dt.Rows[i]["Yalgo"] != DBNull.Value && (String.IsNullOrEmpty(m._yalagocode) || !m._yalagocode.Split(',').Contains(Convert.ToString(dt.Rows[i]["Yalgo"])))) m._yalagocode = m._yalagocode + (!String.IsNullOrEmpty(m._yalagocode) ? "," : "") + Convert.ToString(dt.Rows[i]["Yalgo"]);
                    }
                }

                // The hotel pass runs only when a hotel id was passed and its statement returned
                // at least one row. Tables.Count is checked first because without HotelId the
                // command held a single statement.
                if (HotelId > 0 && ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
                {
                    dt = ds.Tables[1];
                    if (dt != null)
                    {
                        for (int i = 0; i <= dt.Rows.Count - 1; i++)
                        {
                            // When the value is null or already present, the else branch empties
                            // the city-level HotelBedsCode built in the city pass rather than the
                            // HC list. Each supplier down to RateHawk pairs its HC list with its
                            // Code property in the same way.
                            if (dt.Rows[i]["HotelBeds"] != DBNull.Value && (String.IsNullOrEmpty(m.HotelBedsHC) || !m.HotelBedsHC.Contains(Convert.ToString(dt.Rows[i]["HotelBeds"])))) m.HotelBedsHC = m.HotelBedsHC + (!String.IsNullOrEmpty(m.HotelBedsHC) ? "," : "") + Convert.ToString(dt.Rows[i]["HotelBeds"]);
                            else m.HotelBedsCode = String.Empty;
                            
                            if (dt.Rows[i]["W2M"] != DBNull.Value && (String.IsNullOrEmpty(m.W2MHC) || !m.W2MHC.Contains(Convert.ToString(dt.Rows[i]["W2M"])))) m.W2MHC = m.W2MHC + (!String.IsNullOrEmpty(m.W2MHC) ? "," : "") + Convert.ToString(dt.Rows[i]["W2M"]);
                            else m.W2MCode = String.Empty;

                            if (dt.Rows[i]["TotalStay"] != DBNull.Value && (String.IsNullOrEmpty(m.TotalStayHC) || !m.TotalStayHC.Contains(Convert.ToString(dt.Rows[i]["TotalStay"])))) m.TotalStayHC = m.TotalStayHC + (!String.IsNullOrEmpty(m.TotalStayHC) ? "," : "") + Convert.ToString(dt.Rows[i]["TotalStay"]);
                            else m.TotalStayCode = String.Empty;

                            if (dt.Rows[i]["YouTravel"] != DBNull.Value && (String.IsNullOrEmpty(m.YouTravelHC) || !m.YouTravelHC.Contains(Convert.ToString(dt.Rows[i]["YouTravel"])))) m.YouTravelHC = m.YouTravelHC + (!String.IsNullOrEmpty(m.YouTravelHC) ? "," : "") + Convert.ToString(dt.Rows[i]["YouTravel"]);
                            else m.YouTravelCode = String.Empty;

                            if (dt.Rows[i]["Abreu"] != DBNull.Value && (String.IsNullOrEmpty(m.AbreuHC) || !m.AbreuHC.Contains(Convert.ToString(dt.Rows[i]["Abreu"])))) m.AbreuHC = m.AbreuHC + (!String.IsNullOrEmpty(m.AbreuHC) ? "," : "") + Convert.ToString(dt.Rows[i]["Abreu"]);
                            else m.AbreuCode = String.Empty;

                            if (dt.Rows[i]["Miki"] != DBNull.Value && (String.IsNullOrEmpty(m.MikiHC) || !m.MikiHC.Contains(Convert.ToString(dt.Rows[i]["Miki"])))) m.MikiHC = m.MikiHC + (!String.IsNullOrEmpty(m.MikiHC) ? "," : "") + Convert.ToString(dt.Rows[i]["Miki"]);
                            else m.MikiCode = String.Empty;

                            if (dt.Rows[i]["SerhsTourism"] != DBNull.Value && (String.IsNullOrEmpty(m.SerhsTourismHC) || !m.SerhsTourismHC.Contains(Convert.ToString(dt.Rows[i]["SerhsTourism"])))) m.SerhsTourismHC = m.SerhsTourismHC + (!String.IsNullOrEmpty(m.SerhsTourismHC) ? "," : "") + Convert.ToString(dt.Rows[i]["SerhsTourism"]);
                            else m.SerhsTourismCode = String.Empty;

                            if (dt.Rows[i]["Travellanda"] != DBNull.Value && (String.IsNullOrEmpty(m.TravellandaHC) || !m.TravellandaHC.Contains(Convert.ToString(dt.Rows[i]["Travellanda"])))) m.TravellandaHC = m.TravellandaHC + (!String.IsNullOrEmpty(m.TravellandaHC) ? "," : "") + Convert.ToString(dt.Rows[i]["Travellanda"]);
                            else m.TravellandaCode = String.Empty;

                            if (dt.Rows[i]["WHL"] != DBNull.Value && (String.IsNullOrEmpty(m.WhlHC) || !m.WhlHC.Contains(Convert.ToString(dt.Rows[i]["WHL"])))) m.WhlHC = m.WhlHC + (!String.IsNullOrEmpty(m.WhlHC) ? "," : "") + Convert.ToString(dt.Rows[i]["WHL"]);
                            else m.WhlCode = String.Empty;

                            if (dt.Rows[i]["DOTW"] != DBNull.Value && (String.IsNullOrEmpty(m.DOTWHC) || !m.DOTWHC.Contains(Convert.ToString(dt.Rows[i]["DOTW"])))) m.DOTWHC = m.DOTWHC + (!String.IsNullOrEmpty(m.DOTWHC) ? "," : "") + Convert.ToString(dt.Rows[i]["DOTW"]);
                            else m.DOTWCode = String.Empty;

                            if (dt.Rows[i]["ExtraNet"] != DBNull.Value && (String.IsNullOrEmpty(m.ExtraNetHC) || !m.ExtraNetHC.Contains(Convert.ToString(dt.Rows[i]["ExtraNet"])))) m.ExtraNetHC = m.ExtraNetHC + (!String.IsNullOrEmpty(m.ExtraNetHC) ? "," : "") + Convert.ToString(dt.Rows[i]["ExtraNet"]);
                            else m.ExtraNetCode = String.Empty;

                            if (dt.Rows[i]["HotelsPro"] != DBNull.Value && (String.IsNullOrEmpty(m.HotelsProHC) || !m.HotelsProHC.Contains(Convert.ToString(dt.Rows[i]["HotelsPro"])))) m.HotelsProHC = m.HotelsProHC + (!String.IsNullOrEmpty(m.HotelsProHC) ? "," : "") + Convert.ToString(dt.Rows[i]["HotelsPro"]);
                            else m.HotelsProCode = String.Empty;

                            if (dt.Rows[i]["ASA"] != DBNull.Value && (String.IsNullOrEmpty(m.ASAHC) || !m.ASAHC.Contains(Convert.ToString(dt.Rows[i]["ASA"])))) m.ASAHC = m.ASAHC + (!String.IsNullOrEmpty(m.ASAHC) ? "," : "") + Convert.ToString(dt.Rows[i]["ASA"]);
                            else m.ASACode = String.Empty;

                            if (dt.Rows[i]["TBO"] != DBNull.Value && (String.IsNullOrEmpty(m.TBOHC) || !m.TBOHC.Contains(Convert.ToString(dt.Rows[i]["TBO"])))) m.TBOHC = m.TBOHC + (!String.IsNullOrEmpty(m.TBOHC) ? "," : "") + Convert.ToString(dt.Rows[i]["TBO"]);
                            else m.TBOCode = String.Empty;

                            if (dt.Rows[i]["Stuba"] != DBNull.Value && (String.IsNullOrEmpty(m.StubaHC) || !m.StubaHC.Contains(Convert.ToString(dt.Rows[i]["Stuba"])))) m.StubaHC = m.StubaHC + (!String.IsNullOrEmpty(m.StubaHC) ? "," : "") + Convert.ToString(dt.Rows[i]["Stuba"]);
                            else m.StubaCode = String.Empty;

                            if (dt.Rows[i]["Olympia"] != DBNull.Value && (String.IsNullOrEmpty(m.OlympiaHC) || !m.OlympiaHC.Contains(Convert.ToString(dt.Rows[i]["Olympia"])))) m.OlympiaHC = m.OlympiaHC + (!String.IsNullOrEmpty(m.OlympiaHC) ? "," : "") + Convert.ToString(dt.Rows[i]["Olympia"]);
                            else m.OlympiaCode = String.Empty;

                            if (dt.Rows[i]["AceRooms"] != DBNull.Value && (String.IsNullOrEmpty(m.AceRoomsHC) || !m.AceRoomsHC.Contains(Convert.ToString(dt.Rows[i]["AceRooms"])))) m.AceRoomsHC = m.AceRoomsHC + (!String.IsNullOrEmpty(m.AceRoomsHC) ? "," : "") + Convert.ToString(dt.Rows[i]["AceRooms"]);
                            else m.AceRoomsCode = String.Empty;

                            if (dt.Rows[i]["RTS"] != DBNull.Value && (String.IsNullOrEmpty(m.RTSHC) || !m.RTSHC.Contains(Convert.ToString(dt.Rows[i]["RTS"])))) m.RTSHC = m.RTSHC + (!String.IsNullOrEmpty(m.RTSHC) ? "," : "") + Convert.ToString(dt.Rows[i]["RTS"]);
                            else m.RTSCode = String.Empty;

                            // TravcoHC reads Travco_MasterCodes, a different column from the one
                            // behind TravcoCode.
                            if (dt.Rows[i]["Travco_MasterCodes"] != DBNull.Value && (String.IsNullOrEmpty(m.TravcoHC) || !m.TravcoHC.Contains(Convert.ToString(dt.Rows[i]["Travco_MasterCodes"])))) m.TravcoHC = m.TravcoHC + (!String.IsNullOrEmpty(m.TravcoHC) ? "," : "") + Convert.ToString(dt.Rows[i]["Travco_MasterCodes"]);
                            else m.TravcoCode = String.Empty;

                            if (dt.Rows[i]["MagicRooms"] != DBNull.Value && (String.IsNullOrEmpty(m.MagicRoomsHC) || !m.MagicRoomsHC.Contains(Convert.ToString(dt.Rows[i]["MagicRooms"])))) m.MagicRoomsHC = m.MagicRoomsHC + (!String.IsNullOrEmpty(m.MagicRoomsHC) ? "," : "") + Convert.ToString(dt.Rows[i]["MagicRooms"]);
                            else m.MagicRoomsCode = String.Empty;

                            if (dt.Rows[i]["RateHawk"] != DBNull.Value && (String.IsNullOrEmpty(m.RateHawkHC) || !m.RateHawkHC.Contains(Convert.ToString(dt.Rows[i]["RateHawk"])))) m.RateHawkHC = m.RateHawkHC + (!String.IsNullOrEmpty(m.RateHawkHC) ? "," : "") + Convert.ToString(dt.Rows[i]["RateHawk"]);
                            else m.RateHawkCode = String.Empty;

                            // From here on the else branch empties the HC list itself instead of a
                            // city code, so a null SunHotels value, or one already listed, clears
                            // that list.
                            if (dt.Rows[i]["SunHotels"] != DBNull.Value && (String.IsNullOrEmpty(m.SunHotelHC) || !m.SunHotelHC.Contains(Convert.ToString(dt.Rows[i]["SunHotels"])))) m.SunHotelHC = m.SunHotelHC + (!String.IsNullOrEmpty(m.SunHotelHC) ? "," : "") + Convert.ToString(dt.Rows[i]["SunHotels"]);
                            else m.SunHotelHC = String.Empty;

                            // FitRuumsHC, WebBedsHC and WebbedsSunHotelsHC all read the SunHotels
                            // column, so after this pass they hold the same text as SunHotelHC.
                            if (dt.Rows[i]["SunHotels"] != DBNull.Value && (String.IsNullOrEmpty(m.FitRuumsHC) || !m.FitRuumsHC.Contains(Convert.ToString(dt.Rows[i]["SunHotels"])))) m.FitRuumsHC = m.FitRuumsHC + (!String.IsNullOrEmpty(m.FitRuumsHC) ? "," : "") + Convert.ToString(dt.Rows[i]["SunHotels"]);
                            else m.FitRuumsHC = String.Empty;

                            if (dt.Rows[i]["SunHotels"] != DBNull.Value && (String.IsNullOrEmpty(m.WebBedsHC) || !m.WebBedsHC.Contains(Convert.ToString(dt.Rows[i]["SunHotels"])))) m.WebBedsHC = m.WebBedsHC + (!String.IsNullOrEmpty(m.WebBedsHC) ? "," : "") + Convert.ToString(dt.Rows[i]["SunHotels"]);
                            else m.WebBedsHC = String.Empty;

                            if (dt.Rows[i]["SunHotels"] != DBNull.Value && (String.IsNullOrEmpty(m.WebbedsSunHotelsHC) || !m.WebbedsSunHotelsHC.Contains(Convert.ToString(dt.Rows[i]["SunHotels"])))) m.WebbedsSunHotelsHC = m.WebbedsSunHotelsHC + (!String.IsNullOrEmpty(m.WebbedsSunHotelsHC) ? "," : "") + Convert.ToString(dt.Rows[i]["SunHotels"]);
                            else m.WebbedsSunHotelsHC = String.Empty;
                        }
                    }
                }
            }

            catch (Exception er)
            {
                // The error is recorded through Audit under the name LoadCity and is not rethrown.
                // The caller still gets the object, holding whatever was set before the failure.
                Audit.Add("", EventType.Exception.ToString(), er.Message, er.ToString(), "LoadCity", false);
            }
            // Both a full load and a failed one end here with the same object, so callers tell
            // them apart only by the fields that were filled.
            return m;
        }


        /// <summary>
        /// XmlSerializer writes the members marked XmlAttribute as attributes and skips those
        /// marked XmlIgnore. Latitude and Longitude carry neither attribute, so they become child
        /// elements.
        /// </summary>
        [XmlAttribute]
        public int GTCityId { get; set; }

        [XmlAttribute]
        public int DestinationId { get; set; }

        [XmlAttribute]
        public int CityId { get; set; }

        [XmlAttribute]
        public string CityName { get; set; }

        /// <summary>
        /// Load never sets CountryISOCode, but UpdateCity sends it, so the caller must fill it
        /// before saving.
        /// </summary>
        [XmlIgnore]
        public string CountryISOCode { get; set; }

        /// <summary>
        /// CountryCode, CountryCode_A3 and CountryName are public fields rather than properties;
        /// XmlSerializer writes them as attributes just like the attributed properties.
        /// </summary>
        [XmlAttribute]
        public string CountryCode;
        [XmlAttribute]
        public string CountryCode_A3;
        [XmlAttribute]
        public string CountryName;
        /// <summary>
        /// Within this class, SupplierCityId and SupplierId are read only by UpdateCity, which
        /// passes them to usp_SaveCity.
        /// </summary>
        [XmlIgnore]
        public string SupplierCityId { get; set; }
        [XmlIgnore]
        public int SupplierId { get; set; }

        /// <summary>
        /// These are the backing stores for the Code properties. Load writes them directly, and
        /// each ends as a comma-separated list of distinct codes, or null when no matched row had a
        /// value.
        /// </summary>
        string _hotelBedsCode;
        string _w2MCode;
        string _restel;
        string _totalStayCode;
        string _youTravelCode;
        string _infinitecode;
        string _abreuCode;
        string _mikiCode;
        string _serhsTourismCode;
        string _travellandaCode;
        string _jacTravelCode;
        string _whlCode;
        string _dOTWCode;
        string _extranetcode;
        string _hotelsprocode;
        string _asacode;
        string _tbocode;
        string _stubacode;
        string _illusionscode;
        string _olympiacode;
        string _paximumCode;
        string _darinaCode;
        string _goglobaltravel;
        string _aceroomscode;
        string _rtscode;
        string _travcocode;
        string _magicroomscode;
        string _ratehawkcode;
        string _travelpackcode;
        string _webBedsCode;
        string _WebbedsSunHotelsCode;
        string _yalagocode;
        string _fitRuumsCode;
        string _akbarTravel;
        /// <summary>
        /// Each Code property passes straight through to its field, so assigning one replaces the
        /// whole list Load built.
        /// </summary>
        [XmlIgnore]
        public string HotelBedsCode { get { return _hotelBedsCode; } set { _hotelBedsCode = value; } }
        [XmlIgnore]
        public string W2MCode { get { return _w2MCode; } set { _w2MCode = value; } }
        [XmlIgnore]
        public string RestelCode { get { return _restel; } set { _restel = value; } }
        [XmlIgnore]
        public string TotalStayCode { get { return _totalStayCode; } set { _totalStayCode = value; } }
        [XmlIgnore]
        public string YouTravelCode { get { return _youTravelCode; } set { _youTravelCode = value; } }
        [XmlIgnore]
        public string InfiniteCode { get { return _infinitecode; } set { _infinitecode = value; } }
        [XmlIgnore]
        public string AbreuCode { get { return _abreuCode; } set { _abreuCode = value; } }
        [XmlIgnore]
        public string MikiCode { get { return _mikiCode; } set { _mikiCode = value; } }
        [XmlIgnore]
        public string SerhsTourismCode { get { return _serhsTourismCode; } set { _serhsTourismCode = value; } }
        [XmlIgnore]
        public string TravellandaCode { get { return _travellandaCode; } set { _travellandaCode = value; } }
        [XmlIgnore]
        public string JacTravelCode { get { return _jacTravelCode; } set { _jacTravelCode = value; } }
        [XmlIgnore]
        public string WhlCode { get { return _whlCode; } set { _whlCode = value; } }
        [XmlIgnore]
        public string DOTWCode { get { return _dOTWCode; } set { _dOTWCode = value; } }
        [XmlIgnore]
        public string ExtraNetCode { get { return _extranetcode; } set { _extranetcode = value; } }
        [XmlIgnore]
        public string HotelsProCode { get { return _hotelsprocode; } set { _hotelsprocode = value; } }
        [XmlIgnore]
        public string ASACode { get { return _asacode; } set { _asacode = value; } }
        [XmlIgnore]
        public string TBOCode { get { return _tbocode; } set { _tbocode = value; } }
        [XmlIgnore]
        public string StubaCode { get { return _stubacode; } set { _stubacode = value; } }
        [XmlIgnore]
        public string IllusionsCode { get { return _illusionscode; } set { _illusionscode = value; } }
        [XmlIgnore]
        public string OlympiaCode { get { return _olympiacode; } set { _olympiacode = value; } }
        [XmlIgnore]
        public string PaximumCode { get { return _paximumCode; } set { _paximumCode = value; } }
        [XmlIgnore]
        public string DarinaCode { get { return _darinaCode; } set { _darinaCode = value; } }
        [XmlIgnore]
        public string GoglobalTravelCode { get { return _goglobaltravel; } set { _goglobaltravel = value; } }
        [XmlIgnore]
        public string AceRoomsCode { get { return _aceroomscode; } set { _aceroomscode = value; } }
        [XmlIgnore]
        public string RTSCode { get { return _rtscode; } set { _rtscode = value; } }
        [XmlIgnore]
        public string TravcoCode { get { return _travcocode; } set { _travcocode = value; } }
        [XmlIgnore]
        public string MagicRoomsCode { get { return _magicroomscode; } set { _magicroomscode = value; } }
        [XmlIgnore]
        public string RateHawkCode { get { return _ratehawkcode; } set { _ratehawkcode = value; } }
        [XmlIgnore]
        public string TravelPackCode { get { return _travelpackcode; } set { _travelpackcode = value; } }
        [XmlIgnore]
        public string WebBedsCode { get { return _webBedsCode; } set { _webBedsCode = value; } }
        [XmlIgnore]
        public string WebbedsSunHotelsCode { get { return _WebbedsSunHotelsCode; } set { _WebbedsSunHotelsCode = value; } }
        [XmlIgnore]
        public string YalagoCode { get { return _yalagocode; } set { _yalagocode = value; } }
        [XmlIgnore]
        public string FitRuumsCode { get { return _fitRuumsCode; } set { _fitRuumsCode = value; } }
        [XmlIgnore]
        public string AkbarTravel { get { return _akbarTravel; } set { _akbarTravel = value; } }

        /// <summary>
        /// The HC properties hold one hotel's codes per supplier, filled only when Load gets a
        /// HotelId. They are comma-separated like the city codes, but a value is skipped when it is
        /// part of the text already listed.
        /// </summary>
        [XmlIgnore]
        public string HotelBedsHC { get; set; }

        [XmlIgnore]
        public string W2MHC { get; set; }

        [XmlIgnore]
        public string TotalStayHC { get; set; }

        [XmlIgnore]
        public string YouTravelHC { get; set; }

        [XmlIgnore]
        public string AbreuHC { get; set; }

        [XmlIgnore]
        public string MikiHC { get; set; }

        [XmlIgnore]
        public string SerhsTourismHC { get; set; }

        [XmlIgnore]
        public string TravellandaHC { get; set; }

        [XmlIgnore]
        public string WhlHC { get; set; }

        [XmlIgnore]
        public string DOTWHC { get; set; }

        [XmlIgnore]
        public string ExtraNetHC { get; set; }

        [XmlIgnore]
        public string HotelsProHC { get; set; }

        [XmlIgnore]
        public string ASAHC { get; set; }

        [XmlIgnore]
        public string TBOHC { get; set; }

        [XmlIgnore]
        public string StubaHC { get; set; }

        [XmlIgnore]
        public string OlympiaHC { get; set; }

        [XmlIgnore]
        public string AceRoomsHC { get; set; }

        [XmlIgnore]
        public string RTSHC { get; set; }

        [XmlIgnore]
        public string TravcoHC { get; set; }

        [XmlIgnore]
        public string MagicRoomsHC { get; set; }

        [XmlIgnore]
        public string RateHawkHC { get; set; }

        [XmlIgnore]
        public string TravelPackHC { get; set; }

        [XmlIgnore]
        public string WebBedsHC { get; set; }

        [XmlIgnore]
        public string WebbedsSunHotelsHC { get; set; }

        [XmlIgnore]
        public string SunHotelHC { get; set; }

        [XmlIgnore]
        public string FitRuumsHC { get; set; }

        [XmlIgnore]
        public string AkbarTravelHC { get; set; }

        [XmlIgnore]
        public string GoglobalTravelHC { get; set; }

        /// <summary>
        /// Load copies the column with Convert.ToString, so the coordinate keeps the database's
        /// text form and UpdateCity sends it back as that same string.
        /// </summary>
        string _latitude;
        public string Latitude
        {
            get { return _latitude; }
            set { _latitude = value; }
        }
        string _longitude;
        public string Longitude
        {
            get { return _longitude; }
            set { _longitude = value; }
        }
        /// <summary>
        /// Saves this object's city fields through usp_SaveCity and returns the result of
        /// Dal.ExecuteNonQury. It reads CityName, CountryISOCode, CountryName, SupplierCityId,
        /// SupplierId, Latitude and Longitude, so those must be set first; none of the supplier
        /// code lists are sent.
        /// </summary>
        public int UpdateCity()
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // @CityId is always the string "0", whatever the object's CityId holds, so no existing
            // city id reaches the procedure from here.
            paramList.Add(new SqlParameter("@CityId", "0"));
            paramList.Add(new SqlParameter("@CityName", CityName));
            // @StateISOCode is always sent as database null; the class has no state member.
            paramList.Add(new SqlParameter("@StateISOCode", DBNull.Value));
            paramList.Add(new SqlParameter("@CountryISOCode", CountryISOCode));
            paramList.Add(new SqlParameter("@CountryName", CountryName));
            paramList.Add(new SqlParameter("@SupplierCityId", SupplierCityId));
            paramList.Add(new SqlParameter("@SupplierId", SupplierId));
            paramList.Add(new SqlParameter("@Latitude", Latitude));
            paramList.Add(new SqlParameter("@Longitude", Longitude));
            return Dal.ExecuteNonQury(Dal.CommandType.StoredProcedure, "usp_SaveCity", paramList);
        }

        /// <summary>
        /// Returns the serialized list of hotels whose names contain HotelName, ignoring case.
        /// Matches come from a list cached in WCFCache, so the database is queried only when that
        /// cache entry is missing or empty.
        /// </summary>
        public string GetHotelList(string HotelName)
        {
            // The cast runs before the try block, so a failure here goes to the caller rather than
            // to the empty-list fallback.
            List<HotelList> hList = (List<HotelList>)WCFCache.Current["GTHotelList"];
            try
            {
                // An empty cached list counts as missing, so a load that found no rows is repeated
                // on the next call.
                if (hList == null || hList.Count == 0)
                {
                    hList = new List<HotelList>();
                    // Rows are chosen by the WHERE clause on non-empty GTCityId and supplier
                    // columns, and only the six columns copied below are selected.
                    DataSet ds = Dal.GetDatByDataSet(Dal.CommandType.Text, "Select GTHotelId,HotelName,GTCityId,CityName,DestinationName,CountryName From HotelInfo Where IsNULL(GTCityId,'') != '' AND IsNULL(HotelBeds,'') != '' OR IsNULL(W2M,'') != '' OR IsNULL(TotalStay,'') != '' OR IsNULL(YouTravel,'') != '' OR IsNULL(Abreu,'') != '' OR IsNULL(Miki,'') != '' OR IsNULL(SerhsTourism,'') != '' OR IsNULL(Travellanda,'') != '' OR IsNULL(WHL,'') != '' OR IsNULL(DOTW,'') != '' OR IsNULL(ExtraNet,'') != '' OR IsNULL(HotelsPro,'') != '' OR IsNULL(ASA,'') != '' OR IsNULL(TBO,'') != '' OR IsNULL(Stuba,'') != '' OR IsNULL(Illusions,'') != '' OR IsNULL(Olympia,'') != '' OR IsNULL(BookABed,'') != '' OR IsNULL(Aic_TravelGroup,'') != '' OR IsNULL(GTA_Pl2,'') != '' OR IsNULL(JacTravel,'') != '' OR IsNULL(NTI,'') != '' OR IsNULL(Restel,'') != '' OR IsNULL(SunHotels,'') != '' OR IsNULL(WhiteSands,'') != '' OR IsNULL(RTS,'') != '' OR IsNULL(AceRooms,'') != '' OR IsNULL(Travco,'') != '' OR IsNULL(Travco_MasterCodes,'') != '' OR IsNULL(Tourico,'') != '' OR IsNULL(MagicRooms,'') != '' OR IsNULL(RateHawk,'') != '' OR IsNULL(RateHawk,'') != ''", null);
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // Null columns become 0 or an empty string, so no cached HotelName is
                        // null, and the ToLower call in the filter cannot fail on a cached entry.
                        hList.Add(new HotelList()
                        {
                            GTHotelId = dr["GTHotelId"] != DBNull.Value ? Convert.ToInt32(dr["GTHotelId"]) : 0,
                            HotelName = dr["HotelName"] != DBNull.Value ? dr["HotelName"].ToString() : "",
                            GTCityId = dr["GTCityId"] != DBNull.Value ? Convert.ToInt32(dr["GTCityId"]) : 0,
                            CityName = dr["CityName"] != DBNull.Value ? dr["CityName"].ToString() : "",
                            DestinationName = dr["DestinationName"] != DBNull.Value ? dr["DestinationName"].ToString() : "",
                            CountryName = dr["CountryName"] != DBNull.Value ? dr["CountryName"].ToString() : ""
                        });
                    }
                    // The full list is cached before filtering. The Where below builds a new list,
                    // so the cached one stays complete for later searches.
                    WCFCache.Current["GTHotelList"] = hList;
                }
                // The match is a case-insensitive substring match, so an empty HotelName returns
                // every cached hotel. If HotelName is null, ToLower throws and the catch below
                // leaves an empty list, which then gets serialized.
                hList = hList.Where(h => h.HotelName.ToLower().Contains(HotelName.ToLower())).ToList();
            }
            catch
            {
                // The fallback list is local only. The cache keeps whatever was stored before the
                // error, so a failed filter does not empty it.
                hList = new List<HotelList>();
            }
            // Serialization runs outside the try block, so a failure here reaches the caller. Any
            // error inside the try leaves an empty list to serialize.
            return Common.Serialize(hList);
        }
    }
}
