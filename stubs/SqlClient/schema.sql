-- Stand-in schema for the ods, dft3 and QUABEREN databases, all in one SQLite file.
-- ods
CREATE TABLE IF NOT EXISTS temp_migration_ori (CUST_BK INTEGER, MDM_ID TEXT, PartyIDFlag TEXT, IDType_CD TEXT, PartyType_CD TEXT,
    IDNumber TEXT, FullName TEXT, CleanTitle TEXT, CleanName TEXT, Birth_DT TEXT, Gender TEXT, AddressType_CD TEXT, FullAddress TEXT);
CREATE TABLE IF NOT EXISTS master_data_header (Table_Name TEXT, CD TEXT, Actual_CD TEXT);
CREATE TABLE IF NOT EXISTS vw_CUSTOMER_DATA_MANAGEMENT (CUST_BK INTEGER, CSUID TEXT, PartyType_CD TEXT, DEL_IND TEXT DEFAULT 'N',
    NAMA TEXT, [NOMOR KTP] TEXT, [TANGGAL LAHIR] TEXT, [JENIS KELAMIN] TEXT, ALAMAT TEXT, RT TEXT, RW TEXT, KELURAHAN TEXT,
    KECAMATAN TEXT, KOTA TEXT, PROVINSI TEXT, KODEPOS TEXT, NEGARA TEXT, [NO TELEPON RUMAH] TEXT, [NO TELEPON SELULER] TEXT);
CREATE TABLE IF NOT EXISTS vw_Customer_DM (CUST_BK INTEGER, CustomerSourceUniqueId TEXT, [CUST UNIQUE KEY V2] TEXT, MDM_ID TEXT,
    PartyIDFlag TEXT, IDType_CD TEXT, PartyType_CD TEXT, IDNumber TEXT, FullName TEXT, CleanTitle TEXT, CleanName TEXT,
    Birth_DT TEXT, Gender TEXT, AddressType_CD TEXT, FullAddress TEXT);
CREATE TABLE IF NOT EXISTS UnblockCustomer (CSUID TEXT);
-- dft3 and QUABEREN
CREATE TABLE IF NOT EXISTS CustomerDataManagement (Id INTEGER PRIMARY KEY, CustomerSourceUniqueId TEXT UNIQUE, CustomerType TEXT,
    CustomerName TEXT, DateOfBirth TEXT, Gender TEXT, Remarks TEXT, CreateDate TEXT, UpdateDate TEXT, CreateBy TEXT, UpdateBy TEXT);
CREATE TABLE IF NOT EXISTS CustomerIdentifications (Id INTEGER PRIMARY KEY, CustomerSourceUniqueId TEXT, IdentificationType TEXT,
    IdentificationNumber TEXT, ValidFrom TEXT, ValidTo TEXT, CreateDate TEXT, UpdateDate TEXT, CreateBy TEXT, UpdateBy TEXT,
    CustomerName TEXT, DateOfBirth TEXT);
CREATE TABLE IF NOT EXISTS CustomerAddresses (Id INTEGER PRIMARY KEY, CustomerSourceUniqueId TEXT, AddressType TEXT, FullAddress TEXT,
    CreateDate TEXT, UpdateDate TEXT, CreateBy TEXT, UpdateBy TEXT);
CREATE TABLE IF NOT EXISTS InternalBlacklist (CustomerSourceUniqueId TEXT);
