-- The company database (SQL Server in the original), as the factories' queries read it.
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE TABLE IF NOT EXISTS V_Customer_User (UserId text, U_type text, Type text, ProductName text, productMonthFee numeric, u_Shequ text, ServiceHall text, Money numeric, RMB numeric, RealRMB numeric, PriceAdjust numeric, ServiceState text, AuditingState text, BossMoney numeric, BossRmb numeric, ServiceEnd timestamp, effectiveStateType text, PaymentState text, Division text);
CREATE TABLE IF NOT EXISTS V_Account_Business (CustomerId text, RecordTime timestamp, Money numeric, MoneyType text);
CREATE TABLE IF NOT EXISTS dbo.Account_Example (SubBook text, RecordTime timestamp, Money numeric, MoneyType text, Xid text, SubClass text);
CREATE TABLE IF NOT EXISTS VBossLog (UserId text, acction text, acctiontype text, servicehall text, ShouLiTime timestamp);
