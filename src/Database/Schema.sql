-- The tables and the stored procedure that HotelCity reads and writes (SQL Server, T-SQL).
-- Every supplier column holds that supplier's code for the city or hotel.
CREATE TABLE City (
    GTCityId int NULL, CityId int NULL, DestinationId int NULL,
    DestinationName nvarchar(200) NULL, CityName nvarchar(200) NULL,
    CountryCode nvarchar(10) NULL, CountryCode_A3 nvarchar(10) NULL, CountryName nvarchar(200) NULL,
    Latitude nvarchar(50) NULL, Longitude nvarchar(50) NULL,
    HotelBeds nvarchar(500) NULL, W2M nvarchar(500) NULL, TotalStay nvarchar(500) NULL, YouTravel nvarchar(500) NULL,
    Abreu nvarchar(500) NULL, Miki nvarchar(500) NULL, SerhsTourism nvarchar(500) NULL, Travellanda nvarchar(500) NULL,
    WHL nvarchar(500) NULL, DOTW nvarchar(500) NULL, ExtraNet nvarchar(500) NULL, HotelsPro nvarchar(500) NULL,
    ASA nvarchar(500) NULL, TBO nvarchar(500) NULL, Stuba nvarchar(500) NULL, Illusions nvarchar(500) NULL,
    Olympia nvarchar(500) NULL, AceRooms nvarchar(500) NULL, RTS nvarchar(500) NULL, Travco nvarchar(500) NULL,
    MagicRooms nvarchar(500) NULL, RateHawk nvarchar(500) NULL, TravelPack nvarchar(500) NULL, Paximum nvarchar(500) NULL,
    WebBeds nvarchar(500) NULL, GoGlobalTravel nvarchar(500) NULL, Infinite nvarchar(500) NULL, Darina nvarchar(500) NULL,
    Restel nvarchar(500) NULL, Yalgo nvarchar(500) NULL
)
GO
CREATE TABLE HotelInfo (
    GTHotelId int NULL, HotelName nvarchar(300) NULL, GTCityId int NULL,
    CityName nvarchar(200) NULL, DestinationName nvarchar(200) NULL, CountryName nvarchar(200) NULL,
    HotelBeds nvarchar(500) NULL, W2M nvarchar(500) NULL, TotalStay nvarchar(500) NULL, YouTravel nvarchar(500) NULL,
    Abreu nvarchar(500) NULL, Miki nvarchar(500) NULL, SerhsTourism nvarchar(500) NULL, Travellanda nvarchar(500) NULL,
    WHL nvarchar(500) NULL, DOTW nvarchar(500) NULL, ExtraNet nvarchar(500) NULL, HotelsPro nvarchar(500) NULL,
    ASA nvarchar(500) NULL, TBO nvarchar(500) NULL, Stuba nvarchar(500) NULL, Illusions nvarchar(500) NULL,
    Olympia nvarchar(500) NULL, BookABed nvarchar(500) NULL, Aic_TravelGroup nvarchar(500) NULL, GTA_Pl2 nvarchar(500) NULL,
    JacTravel nvarchar(500) NULL, NTI nvarchar(500) NULL, Restel nvarchar(500) NULL, SunHotels nvarchar(500) NULL,
    WhiteSands nvarchar(500) NULL, RTS nvarchar(500) NULL, AceRooms nvarchar(500) NULL, Travco nvarchar(500) NULL,
    Travco_MasterCodes nvarchar(500) NULL, Tourico nvarchar(500) NULL, MagicRooms nvarchar(500) NULL, RateHawk nvarchar(500) NULL
)
GO
CREATE TABLE SupplierCity (
    SupplierId int NOT NULL, SupplierCityId nvarchar(100) NOT NULL,
    CityName nvarchar(200) NULL, StateISOCode nvarchar(10) NULL, CountryISOCode nvarchar(10) NULL,
    CountryName nvarchar(200) NULL, Latitude nvarchar(50) NULL, Longitude nvarchar(50) NULL
)
GO
-- Saves one supplier city: updates the row of (@SupplierId, @SupplierCityId), or inserts it when
-- there is none. @CityId is accepted and not used.
CREATE PROCEDURE usp_SaveCity
    @CityId nvarchar(20), @CityName nvarchar(200), @StateISOCode nvarchar(10), @CountryISOCode nvarchar(10),
    @CountryName nvarchar(200), @SupplierCityId nvarchar(100), @SupplierId int,
    @Latitude nvarchar(50), @Longitude nvarchar(50)
AS
UPDATE SupplierCity SET CityName = @CityName, StateISOCode = @StateISOCode, CountryISOCode = @CountryISOCode,
    CountryName = @CountryName, Latitude = @Latitude, Longitude = @Longitude
WHERE SupplierId = @SupplierId AND SupplierCityId = @SupplierCityId;
INSERT INTO SupplierCity (SupplierId, SupplierCityId, CityName, StateISOCode, CountryISOCode, CountryName, Latitude, Longitude)
SELECT @SupplierId, @SupplierCityId, @CityName, @StateISOCode, @CountryISOCode, @CountryName, @Latitude, @Longitude
WHERE NOT EXISTS (SELECT 1 FROM SupplierCity WHERE SupplierId = @SupplierId AND SupplierCityId = @SupplierCityId);
GO
