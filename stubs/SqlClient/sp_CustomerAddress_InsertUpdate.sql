-- Stand-in for the dft3 procedure: inserts or updates the address of this key and type; returns 1.
UPDATE CustomerAddresses SET FullAddress = @FullAddress WHERE CustomerSourceUniqueId = @CSUID AND AddressType = @AddressType;
INSERT INTO CustomerAddresses (CustomerSourceUniqueId, AddressType, FullAddress)
SELECT @CSUID, @AddressType, @FullAddress
WHERE NOT EXISTS (SELECT 1 FROM CustomerAddresses WHERE CustomerSourceUniqueId = @CSUID AND AddressType = @AddressType);
SELECT 1;
