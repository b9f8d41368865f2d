-- PostgreSQL schema of what the CASS module reads and writes.
CREATE SCHEMA IF NOT EXISTS resources;
CREATE SCHEMA IF NOT EXISTS billing;
CREATE SCHEMA IF NOT EXISTS property;
CREATE SCHEMA IF NOT EXISTS metadata;

CREATE TABLE IF NOT EXISTS resources.contact (
    cntctkey int PRIMARY KEY,
    contacttype varchar(20),
    addr1 varchar(60), addr2 varchar(60), city varchar(40), state varchar(20), zip varchar(10),
    carrt varchar(4), dpc varchar(4), lot varchar(10), cassbarcode int,
    cassvalidationdt timestamp, cassver int, cassvalidationstatus varchar(10), cassvalidationdesc varchar(50),
    seasaddr1 varchar(60), seasaddr2 varchar(60), seascity varchar(40), seasstate varchar(20), seaszip varchar(10),
    seascarrt varchar(4), seasdpc varchar(4), seaslot varchar(10), seascassbarcode int,
    seascassvalidationdt timestamp, seascassver int, seascassvalidationstatus varchar(10), seascassvalidationdesc varchar(50),
    expdate timestamp, moddttm timestamp
);

CREATE TABLE IF NOT EXISTS billing.sendbillto (
    sendtokey serial PRIMARY KEY,
    addresscontactkey int NOT NULL,
    addr1 varchar(60), addr2 varchar(60), city varchar(40), state varchar(20), zip varchar(10),
    carrt varchar(4), dpc varchar(4), lot varchar(10), cassbarcode int, cassver int,
    seasaddr1 varchar(60), seasaddr2 varchar(60), seascity varchar(40), seasstate varchar(20), seaszip varchar(10),
    seascarrt varchar(4), seasdpc varchar(4), seaslot varchar(10), seascassbarcode int, seascassver int
);
CREATE TABLE IF NOT EXISTS billing.sendnoticesto (LIKE billing.sendbillto INCLUDING ALL);
CREATE TABLE IF NOT EXISTS billing.sendcopiesto (LIKE billing.sendbillto INCLUDING ALL);

CREATE TABLE IF NOT EXISTS property.streetsuffix (
    code varchar(10) PRIMARY KEY,
    description varchar(40)
);

CREATE TABLE IF NOT EXISTS property.direction (
    code varchar(2) PRIMARY KEY,
    description varchar(40)
);

CREATE TABLE IF NOT EXISTS property.addrstnm (
    addrstnmkey int PRIMARY KEY,
    stname varchar(40),
    suffix varchar(10) REFERENCES property.streetsuffix (code)
);

CREATE TABLE IF NOT EXISTS property.address (
    addrkey int PRIMARY KEY,
    stno varchar(10), predir varchar(2), stname varchar(40),
    suffix varchar(10) REFERENCES property.streetsuffix (code),
    postdir varchar(2), stsub varchar(10), city varchar(40), state varchar(20), zip varchar(10),
    fullstno varchar(20), stnosortas int,
    cassvalidationdt timestamp, cassisvalid char(1), cassvalidationstatus varchar(10), cassvalidationdesc varchar(50),
    expdate timestamp, moddttm timestamp
);

-- Enables ('Y') or disables ('N') the triggers of a table, the foreign-key triggers included.
CREATE OR REPLACE PROCEDURE metadata.p_EnableParentForeignKeys("ownerName" varchar, "tableName" varchar, "enabled" varchar)
LANGUAGE plpgsql AS $$
BEGIN
    EXECUTE format('ALTER TABLE %I.%I %s TRIGGER ALL', lower("ownerName"), lower("tableName"),
        CASE WHEN "enabled" = 'Y' THEN 'ENABLE' ELSE 'DISABLE' END);
END
$$;
