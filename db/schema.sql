-- Tables and columns that addProductRetailData reads and writes, with the seed it needs to open.
CREATE TABLE property (
  PropertyID INT NOT NULL PRIMARY KEY,
  MaterialQtyFormat VARCHAR(50) NOT NULL DEFAULT '#,##0.00'
);

CREATE TABLE productgroup (
  ProductGroupID INT NOT NULL PRIMARY KEY,
  ProductLevelID INT NOT NULL DEFAULT 0,
  ProductGroupName VARCHAR(255) NOT NULL DEFAULT '',
  Deleted TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE productdept (
  ProductDeptID INT NOT NULL PRIMARY KEY,
  ProductGroupID INT NOT NULL,
  ProductDeptCode VARCHAR(50) NOT NULL DEFAULT '',
  ProductDeptName VARCHAR(255) NOT NULL DEFAULT '',
  Deleted TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE materialgroup (
  MaterialGroupID INT NOT NULL PRIMARY KEY,
  MaterialGroupName VARCHAR(255) NOT NULL DEFAULT '',
  Deleted TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE materialdept (
  MaterialDeptID INT NOT NULL PRIMARY KEY,
  MaterialGroupID INT NOT NULL,
  MaterialDeptCode VARCHAR(50) NOT NULL DEFAULT '',
  MaterialDeptName VARCHAR(255) NOT NULL DEFAULT '',
  Deleted TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE products (
  ProductID INT NOT NULL PRIMARY KEY,
  ProductDeptID INT NOT NULL,
  ProductCode VARCHAR(50) NOT NULL DEFAULT '',
  ProductBarcode VARCHAR(50) NOT NULL DEFAULT '',
  ProductName VARCHAR(255) NOT NULL DEFAULT '',
  ProductName1 VARCHAR(255) NOT NULL DEFAULT '',
  Deleted TINYINT NOT NULL DEFAULT 0,
  InsertDate DATETIME NULL,
  UpdateDate DATETIME NULL,
  GolfBall TINYINT NOT NULL DEFAULT 0,
  VATType TINYINT NOT NULL DEFAULT 1,
  IncreaseMaterialInStock TINYINT NOT NULL DEFAULT 0,
  SaleMode1 TINYINT NOT NULL DEFAULT 1,
  SaleMode2 TINYINT NOT NULL DEFAULT 1,
  HasServiceCharge TINYINT NOT NULL DEFAULT 0,
  DiscountAllow TINYINT NOT NULL DEFAULT 1,
  ProductActivate TINYINT NOT NULL DEFAULT 1,
  TakeAway TINYINT NOT NULL DEFAULT 1,
  ZeroPriceAllow TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE productprice (
  ProductPriceID INT NOT NULL PRIMARY KEY,
  ProductID INT NOT NULL,
  ProductPrice DECIMAL(18,4) NOT NULL DEFAULT 0,
  MainPrice TINYINT NOT NULL DEFAULT 1,
  SaleMode TINYINT NOT NULL DEFAULT 1,
  FromDate DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00',
  ToDate DATETIME NOT NULL DEFAULT '9999-12-31 23:59:59'
);

CREATE TABLE materials (
  MaterialID INT NOT NULL PRIMARY KEY,
  MaterialDeptID INT NOT NULL,
  MaterialCode VARCHAR(50) NOT NULL DEFAULT '',
  MaterialBarcode VARCHAR(50) NOT NULL DEFAULT '',
  MaterialName VARCHAR(255) NOT NULL DEFAULT '',
  MaterialTypeID INT NOT NULL DEFAULT 1,
  MaterialCost DECIMAL(18,4) NOT NULL DEFAULT 0,
  StoreCode INT NOT NULL DEFAULT 1,
  Deleted TINYINT NOT NULL DEFAULT 0,
  InsertDate DATETIME NULL,
  UpdateDate DATETIME NULL,
  MaterialTaxType TINYINT NOT NULL DEFAULT 2,
  UnitSmallID INT NOT NULL
);

CREATE TABLE barcodedetail (
  ProductID INT NOT NULL,
  MaterialID INT NOT NULL,
  BarcodeProductType TINYINT NOT NULL DEFAULT 0,
  InsertBy INT NOT NULL DEFAULT 0,
  InsertDate DATETIME NULL,
  PRIMARY KEY (ProductID, MaterialID)
);

CREATE TABLE unitsmall (
  UnitSmallID INT NOT NULL PRIMARY KEY,
  UnitSmallName VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE unitlarge (
  UnitLargeID INT NOT NULL PRIMARY KEY,
  UnitLargeName VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE unitratio (
  UnitID INT NOT NULL PRIMARY KEY,
  MaterialUnitRatioCode VARCHAR(50) NOT NULL DEFAULT '',
  UnitLargeID INT NOT NULL,
  UnitSmallID INT NOT NULL,
  UnitLargeRatio DECIMAL(18,4) NOT NULL DEFAULT 1,
  UnitSmallRatio DECIMAL(18,4) NOT NULL DEFAULT 1
);

CREATE TABLE materialdocumenttypeunitsetting (
  SettingGroupID INT NOT NULL,
  DocumentTypeID INT NOT NULL,
  MaterialID INT NOT NULL,
  UnitSmallID INT NOT NULL,
  SelectUnitLargeID INT NOT NULL,
  IsDefault TINYINT NOT NULL DEFAULT 0,
  IsLockPrice TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE idrangetype (
  IDRangeTypeID INT NOT NULL PRIMARY KEY,
  Description VARCHAR(100) NOT NULL DEFAULT ''
);

CREATE TABLE idrange (
  IDRangeTypeID INT NOT NULL,
  ProductLevelID INT NOT NULL,
  MinID INT NOT NULL,
  MaxID INT NOT NULL,
  PRIMARY KEY (IDRangeTypeID, ProductLevelID)
);

CREATE TABLE pcomponentgroup (
  PGroupID INT NOT NULL PRIMARY KEY,
  ProductID INT NOT NULL,
  SaleMode TINYINT NOT NULL DEFAULT 1,
  StartDate DATE NULL,
  EndDate DATE NULL
);

CREATE TABLE productcomponent (
  PGroupID INT NOT NULL,
  ProductID INT NOT NULL,
  SaleMode TINYINT NOT NULL DEFAULT 1,
  MaterialID INT NOT NULL,
  MaterialAmount DECIMAL(18,4) NOT NULL DEFAULT 1,
  UnitSmallID INT NOT NULL,
  PRIMARY KEY (PGroupID, MaterialID)
);

INSERT INTO property(PropertyID, MaterialQtyFormat) VALUES(1, '#,##0.00');
INSERT INTO productgroup(ProductGroupID, ProductLevelID, ProductGroupName) VALUES(1, 1, 'เครื่องดื่ม'), (2, 1, 'ขนม');
INSERT INTO productdept(ProductDeptID, ProductGroupID, ProductDeptCode, ProductDeptName) VALUES(1, 1, 'D01', 'น้ำอัดลม'), (2, 2, 'S01', 'ขนมขบเคี้ยว');
INSERT INTO materialgroup(MaterialGroupID, MaterialGroupName) VALUES(1, 'วัตถุดิบเครื่องดื่ม'), (2, 'วัตถุดิบขนม');
INSERT INTO materialdept(MaterialDeptID, MaterialGroupID, MaterialDeptCode, MaterialDeptName) VALUES(1, 1, 'MD01', 'น้ำอัดลม'), (2, 2, 'MS01', 'ขนมขบเคี้ยว');
