-- Stand-in for the dft3 procedure: inserts or updates the identification of this key and type, with the
-- customer's name and birth date; returns 1 when a row was written, 0 when no customer has this key.
UPDATE CustomerIdentifications SET IdentificationNumber = @IdNumber, ValidFrom = @ValidFrom, ValidTo = @ValidTo,
    CustomerName = c.CustomerName, DateOfBirth = c.DateOfBirth
FROM CustomerDataManagement c
WHERE c.CustomerSourceUniqueId = @CSUID AND CustomerIdentifications.CustomerSourceUniqueId = @CSUID AND IdentificationType = @IdType;
INSERT INTO CustomerIdentifications (CustomerSourceUniqueId, IdentificationType, IdentificationNumber, ValidFrom, ValidTo, CustomerName, DateOfBirth)
SELECT @CSUID, @IdType, @IdNumber, @ValidFrom, @ValidTo, CustomerName, DateOfBirth FROM CustomerDataManagement
WHERE CustomerSourceUniqueId = @CSUID
    AND NOT EXISTS (SELECT 1 FROM CustomerIdentifications WHERE CustomerSourceUniqueId = @CSUID AND IdentificationType = @IdType);
SELECT COUNT(*) FROM CustomerDataManagement WHERE CustomerSourceUniqueId = @CSUID;
