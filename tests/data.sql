-- Sample users, stores and sales of the tests (and of a first try by hand).
INSERT INTO sys_user VALUES ('s1', '0001', '0001'), ('hq', '', '0000'), ('nr', '0002', '0002'), ('l1', '0001', '0001'), ('l2', '0001', '0001');
INSERT INTO sys_usermenu VALUES ('s1', 'OLAP_RPT2'), ('hq', 'OLAP_RPT2'), ('l1', 'OLAP_RPT2'), ('l2', 'OLAP_RPT2');
INSERT INTO storedat VALUES ('0001', '台北店'), ('0002', '台中店');
INSERT INTO pos_sales VALUES ('0001', CURRENT_DATE, 'A01', 2, 100), ('0001', CURRENT_DATE - 1, 'B02', 3, 30), ('0002', CURRENT_DATE, 'A01', 5, 250);
