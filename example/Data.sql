-- Example rows for the SQL Server stand-in: two rows of Paris (GTCityId 100, destination 10), one of
-- Versailles in the same destination, and two hotels.
INSERT INTO City (GTCityId, CityId, DestinationId, DestinationName, CityName, CountryCode, CountryCode_A3, CountryName, Latitude, Longitude, HotelBeds, W2M, TotalStay, WebBeds)
VALUES (100, 1, 10, 'Ile-de-France', 'Paris', 'FR', 'FRA', 'France', '48.8566', '2.3522', 'PAR', 'W-75', 'TS1', 'WB9');
INSERT INTO City (GTCityId, CityId, DestinationId, DestinationName, CityName, CountryCode, CountryCode_A3, CountryName, Latitude, Longitude, HotelBeds, W2M)
VALUES (100, 1, 10, 'Ile-de-France', 'Paris', 'FR', 'FRA', 'France', '48.8566', '2.3522', 'PA2', 'W-75');
INSERT INTO City (GTCityId, CityId, DestinationId, DestinationName, CityName, CountryCode, CountryCode_A3, CountryName, Latitude, Longitude, HotelBeds)
VALUES (101, 2, 10, 'Ile-de-France', 'Versailles', 'FR', 'FRA', 'France', '48.8049', '2.1204', 'VER');
INSERT INTO HotelInfo (GTHotelId, HotelName, GTCityId, CityName, DestinationName, CountryName, HotelBeds, SunHotels)
VALUES (5000, 'Hotel du Louvre', 100, 'Paris', 'Ile-de-France', 'France', 'HB-5000', 'SH-77');
INSERT INTO HotelInfo (GTHotelId, HotelName, GTCityId, CityName, DestinationName, CountryName, W2M)
VALUES (5001, 'Trianon Palace', 101, 'Versailles', 'Ile-de-France', 'France', 'W2M-5001');
GO
