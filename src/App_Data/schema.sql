-- The tables of the report and its configuration row.
CREATE TABLE sys_user (USER_ID varchar(20) PRIMARY KEY, NO_STORE varchar(10) NOT NULL, NO_STORE_HQ varchar(10) NOT NULL);
CREATE TABLE sys_usermenu (USER_ID varchar(20), PROC_ID varchar(40), PRIMARY KEY (USER_ID, PROC_ID));
CREATE TABLE sys_procdat (PROC_ID varchar(40) PRIMARY KEY, PROC_TEXT varchar(100) NOT NULL);
CREATE TABLE sys_olaplog (USER_ID varchar(20), SEL varchar(40), AREA text, AREA_INDEX text, PRIMARY KEY (USER_ID, SEL));
CREATE TABLE storedat (NO_STORE varchar(10) PRIMARY KEY, NA_STORE varchar(40));
CREATE TABLE pos_sales (NO_STORE varchar(10), DT_SALE date, NO_ITEM varchar(20), QTY numeric, AMT numeric);
INSERT INTO sys_procdat VALUES ('OLAP_RPT2', 'OLAP銷售分析');
