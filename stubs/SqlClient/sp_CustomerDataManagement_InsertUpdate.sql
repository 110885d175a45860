-- Stand-in for the dft3 procedure: inserts or updates the customer with this key; returns 1.
INSERT INTO CustomerDataManagement (CustomerSourceUniqueId, CustomerType, CustomerName, DateOfBirth, Gender, Remarks)
VALUES (@CSUID, @CustomerType, @CustomerName, @DateOfBirth, @Gender, @Remarks)
ON CONFLICT (CustomerSourceUniqueId) DO UPDATE SET CustomerType = excluded.CustomerType, CustomerName = excluded.CustomerName,
    DateOfBirth = excluded.DateOfBirth, Gender = excluded.Gender, Remarks = excluded.Remarks;
SELECT 1;
