-- 本地数据库：第一次运行时由ClsSQLiteDataHelper执行
-- 资料表（与门店数据库的视图同名同字段）
create table v_QR_GOODS (barcode varchar(50) default '', item_no varchar(50) default '', goodsname varchar(100) default '', spec varchar(50) default '', unit varchar(20) default '',
  inprice double default 0, outprice double default 0, outprice2 double default 0, vipprice double default 0, zjf varchar(50) default '', productDate varchar(20) default '',
  branch_no varchar(20) default '*', lotno varchar(50) default '', expirDate varchar(20) default '', remark varchar(255) default '', stock_qty double default 0,
  clsno varchar(20) default '', brandno varchar(20) default '', supno varchar(20) default '');
create index ix_goods on v_QR_GOODS (barcode, item_no);
create table v_QR_Bills (BillType varchar(20) default '', BillNo varchar(50) default '', item_no varchar(50) default '', barcode varchar(50) default '', goodsname varchar(100) default '',
  spec varchar(50) default '', unit varchar(20) default '', price double default 0, inprice double default 0, stock_qty double default 0, branch_no varchar(20) default '');
create table v_QR_User (code varchar(20), cname varchar(50) default '', password varchar(50) default '', zjf varchar(50) default '');
create table v_QR_Branch (code varchar(20), cname varchar(50) default '', zjf varchar(50) default '');
create table v_QR_Vendor (code varchar(20), cname varchar(50) default '', zjf varchar(50) default '');
create table v_QR_Customer (code varchar(20), cname varchar(50) default '', zjf varchar(50) default '');
-- 采集记录：DataType 0入库 1出库 2盘点 3其他；UseFlag、InsertFlag(已写入门店数据库)为Y/N
create table t_QR_ScanInfo (ID integer primary key autoincrement, DataType int default 0, SelfID varchar(50) default '', Barcode varchar(100) default '',
  ProductDate varchar(20) default '', ExpireDate varchar(20) default '', MachineNo varchar(20) default '', Batch varchar(50) default '', Amount double default 0,
  Price double default 0, SumAmount double default 0, Optime varchar(30) default '', Receive varchar(20) default '', Channel int default 0, Port varchar(20) default '',
  Type varchar(20) default '', SubType varchar(20) default '', Bill varchar(50) default '', Operator varchar(20) default '', Stock varchar(20) default '',
  Comrade varchar(50) default '', Remark1 varchar(255) default '', Remark2 varchar(255) default '', Remark3 text default '', UseFlag char(1) default 'N', InsertFlag char(1) default 'N');
-- frmMainTool 的单号列表（BRT 门店数据库的视图）：取单据类型13，本地有单号的采集记录都按此类型列出
create view v_DALTETEC_scaninfo as select 13 as DataType, nullif(Bill, '') as sheet_no from t_QR_ScanInfo;
-- 文件格式：ctype为格式名时每行一个字段；ctype为格式名加IN/OUT/DB/SELECT时为设置，值在cdisplayName
create table FileFormat (ctype varchar(50), nseqno int default 0, cfieldName varchar(50), cdisplayName varchar(255) default '', ctitle varchar(100) default '',
  cCustField varchar(255) default '', cFormatStr varchar(50) default '', bDataFlag char(1) default 'Y', bdisplayFlag char(1) default 'Y', bisNumber char(1) default 'N',
  bimportFlag char(1) default 'N', nimportIndex int default 0, nimportLen int default 0, bexportFlag char(1) default 'N', nexportIndex int default 0, nexportLen int default 0,
  cOperator varchar(10) default '', cReducedValue varchar(100) default '');
create table OBM_Procedure (cname varchar(50), csql text);

-- 采集记录导出：字段名与采集记录表相同
insert into FileFormat (ctype, nseqno, cfieldName, ctitle, bisNumber, bexportFlag, nexportIndex, nexportLen) values
('EXPORT',1,'SelfID','自编码','N','N',0,20),('EXPORT',2,'Barcode','条码','N','Y',1,20),('EXPORT',3,'ProductDate','生产日期','N','N',0,10),
('EXPORT',4,'ExpireDate','有效期','N','N',0,10),('EXPORT',5,'MachineNo','机号','N','Y',6,10),('EXPORT',6,'Batch','批号','N','N',0,20),
('EXPORT',7,'Amount','数量','Y','Y',2,10),('EXPORT',8,'Price','价格','Y','Y',3,10),('EXPORT',9,'Optime','操作时间','D','Y',5,19),
('EXPORT',10,'Receive','接收时间','D','N',0,19),('EXPORT',11,'Channel','频道','N','N',0,4),('EXPORT',12,'Port','端口','N','N',0,10),
('EXPORT',13,'Type','类型','N','N',0,10),('EXPORT',14,'SubType','单据类型','N','N',0,10),('EXPORT',15,'Bill','单号','N','Y',4,20),
('EXPORT',16,'Operator','操作员','N','N',0,10),('EXPORT',17,'Stock','仓库','N','N',0,10),('EXPORT',18,'Comrade','往来单位','N','N',0,20),
('EXPORT',19,'Remark1','备注1','N','N',0,20),('EXPORT',20,'Remark2','备注2','N','N',0,20),('EXPORT',21,'Remark3','备注3','N','N',0,20),
('EXPORT',22,'SumAmount','金额','Y','N',0,12);
update FileFormat set cCustField=cfieldName;

-- 资料导入：cCustField为本地表与门店数据库视图的字段，nimportIndex为文件中的第几列
insert into FileFormat (ctype, nseqno, cfieldName, ctitle, cCustField, bisNumber, nimportIndex, nimportLen) values
('v_QR_GOODS',1,'cbarcode','条码','barcode','N',1,20),('v_QR_GOODS',2,'cgoodsID','货号','item_no','N',2,20),('v_QR_GOODS',3,'cgoodsname','品名','goodsname','N',3,40),
('v_QR_GOODS',4,'cspec','规格','spec','N',4,20),('v_QR_GOODS',5,'cunits','单位','unit','N',5,10),('v_QR_GOODS',6,'finprice','进价','inprice','Y',6,10),
('v_QR_GOODS',7,'foutprice_1','售价','outprice','Y',7,10),('v_QR_GOODS',8,'foutprice_2','售价2','outprice2','Y',8,10),('v_QR_GOODS',9,'famount','库存','stock_qty','Y',9,10),
('v_QR_GOODS',10,'cBatch','批号','lotno','N',10,20),('v_QR_GOODS',11,'cProductDate','生产日期','productDate','N',11,10),('v_QR_GOODS',12,'cExpireDate','有效期','expirDate','N',12,10),
('v_QR_GOODS',13,'cremark','备注','remark','N',13,40),('v_QR_GOODS',14,'cbranch','门店','branch_no','N',0,10),
('v_QR_Bills',1,'cBillType','单据类型','BillType','N',1,10),('v_QR_Bills',2,'cBillNo','单号','BillNo','N',2,20),('v_QR_Bills',3,'cgoodsID','货号','item_no','N',3,20),
('v_QR_Bills',4,'cbarcode','条码','barcode','N',4,20),('v_QR_Bills',5,'cgoodsname','品名','goodsname','N',5,40),('v_QR_Bills',6,'cspec','规格','spec','N',6,20),
('v_QR_Bills',7,'cunits','单位','unit','N',7,10),('v_QR_Bills',8,'finprice','进价','inprice','Y',8,10),('v_QR_Bills',9,'foutprice_1','价格','price','Y',9,10),
('v_QR_Bills',10,'famount','数量','stock_qty','Y',10,10),('v_QR_Bills',11,'cbranch','门店','branch_no','N',11,10),
('v_QR_User',1,'code','编码','code','N',1,20),('v_QR_User',2,'cname','姓名','cname','N',2,20),('v_QR_User',3,'password','密码','password','N',3,20),('v_QR_User',4,'zjf','助记符','zjf','N',4,20),
('v_QR_Branch',1,'code','编码','code','N',1,20),('v_QR_Branch',2,'cname','名称','cname','N',2,40),('v_QR_Branch',3,'zjf','助记符','zjf','N',3,20),
('v_QR_Vendor',1,'code','编码','code','N',1,20),('v_QR_Vendor',2,'cname','名称','cname','N',2,40),('v_QR_Vendor',3,'zjf','助记符','zjf','N',3,20),
('v_QR_Customer',1,'code','编码','code','N',1,20),('v_QR_Customer',2,'cname','名称','cname','N',2,40),('v_QR_Customer',3,'zjf','助记符','zjf','N',3,20);
update FileFormat set bimportFlag='Y' where nimportIndex>0;
update FileFormat set cdisplayName=ctitle;

-- 各格式的设置：转入(IN)、转出(OUT)、数据库(DB)、筛选条件连接(SELECT)
create table OBM_Setting (csuffix varchar(10), cfieldName varchar(50), cvalue varchar(50));
insert into OBM_Setting values ('IN','FILETYPE','TXT'),('IN','SEPARATER',','),('IN','HASTITLE','N'),
('OUT','FILETYPE','TXT'),('OUT','SEPARATER',','),('OUT','HASTITLE','Y'),('OUT','QUOTE',''),('OUT','NUMBEREXCEPT','N'),('OUT','ALLOWNULL','N'),
('OUT','FIXEDSEPARATER',''),('OUT','NUMBERDIGIT','2'),('DB','TABLENAME','#'),('DB','CONDITION',''),('SELECT','CONSEPARATE','and');
insert into FileFormat (ctype, cfieldName, cdisplayName, bDataFlag, bdisplayFlag)
  select t.ctype||s.csuffix, s.cfieldName, replace(s.cvalue, '#', case when t.ctype='EXPORT' then '' else t.ctype end), 'N', 'N'
  from (select distinct ctype from FileFormat) t, OBM_Setting s;
drop table OBM_Setting;

-- OBM_FileFormat：出厂设置，useOBM_例程由此恢复；FileFormat_en：英文标题
create table OBM_FileFormat as select * from FileFormat;
create table FileFormat_en as select * from FileFormat;
update FileFormat_en set cdisplayName=cCustField, ctitle=cCustField where nseqno>0;

-- 例程：useOBM_<格式>恢复出厂的数据库字段对应与表名，clearOBM_<格式>清除；加_en的用于FileFormat_en
insert into OBM_Procedure select 'useOBM_'||t.ctype||f.csuffix,
  'update '||f.ctable||' set cCustField=ifnull((select o.cCustField from OBM_FileFormat o where o.ctype='||f.ctable||'.ctype and o.cfieldName='||f.ctable||'.cfieldName),'''') where ctype='''||t.ctype||''';'
  ||'update '||f.ctable||' set cdisplayName=ifnull((select o.cdisplayName from OBM_FileFormat o where o.ctype='||f.ctable||'.ctype and o.cfieldName='||f.ctable||'.cfieldName),'''') where ctype='''||t.ctype||'DB'''
  from (select distinct ctype from OBM_FileFormat where nseqno>0) t, (select '' as csuffix, 'FileFormat' as ctable union select '_en', 'FileFormat_en') f;
insert into OBM_Procedure select 'clearOBM_'||t.ctype||f.csuffix,
  'update '||f.ctable||' set cCustField='''' where ctype='''||t.ctype||''';update '||f.ctable||' set cdisplayName='''' where ctype='''||t.ctype||'DB'''
  from (select distinct ctype from OBM_FileFormat where nseqno>0) t, (select '' as csuffix, 'FileFormat' as ctable union select '_en', 'FileFormat_en') f;
