-- Stand-in for the ods procedure: sets the key on the non-deleted staging row; returns the rows changed.
UPDATE vw_CUSTOMER_DATA_MANAGEMENT SET CSUID = @CSUID WHERE CUST_BK = @Id AND DEL_IND = 'N';
SELECT changes();
