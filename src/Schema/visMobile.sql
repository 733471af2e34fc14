-- visMobile: the company's SQL Server database as the app expects it (T-SQL, SQL Server 2012+).
-- Every table and column the app reads or writes, identity keys, and the server functions it calls.
-- The SQL Server stand-in (stubs/SqlServer) creates each new catalog from this script.
-- No rows are inserted: no licence (tblCore), no registered device, no user.

CREATE TABLE [dbo].[tblAccDef] (
    [AID] INT NOT NULL DEFAULT (0),
    [ANa] NVARCHAR(250) NULL,
    [BranchId] INT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    CONSTRAINT [PK_tblAccDef] PRIMARY KEY ([AID])
);
GO

CREATE TABLE [dbo].[tblAccItemPrices] (
    [Aid] INT NULL DEFAULT (0),
    [BranchID] INT NULL DEFAULT (0),
    [Code] NVARCHAR(250) NULL,
    [Did] INT NULL DEFAULT (0),
    [Discount] FLOAT NULL DEFAULT (0),
    [Mid] INT NULL DEFAULT (0),
    [Name] NVARCHAR(250) NULL,
    [Number] NVARCHAR(250) NULL,
    [Ord] INT NULL DEFAULT (0),
    [Price] FLOAT NULL DEFAULT (0),
    [PriceDn] FLOAT NULL DEFAULT (0),
    [PriceUp] FLOAT NULL DEFAULT (0),
    [Uid] INT NULL DEFAULT (0),
    [UnitName] NVARCHAR(250) NULL
);
GO

-- Chart of accounts (customers and suppliers are accounts too).
CREATE TABLE [dbo].[tblAccounts] (
    [AID] INT NOT NULL DEFAULT (0),
    [ANa] NVARCHAR(250) NULL,
    [Ano] NVARCHAR(250) NULL,
    [AType] INT NULL DEFAULT (0),
    [Credit] FLOAT NULL DEFAULT (0),
    [debt] FLOAT NULL DEFAULT (0),
    [ENa] NVARCHAR(250) NULL,
    [LCredit] FLOAT NULL DEFAULT (0),
    [LDebt] FLOAT NULL DEFAULT (0),
    [Paid] FLOAT NULL DEFAULT (0),
    CONSTRAINT [PK_tblAccounts] PRIMARY KEY ([AID])
);
GO

CREATE TABLE [dbo].[tblAccPeriods] (
    [PerID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AID] INT NULL DEFAULT (0),
    [PYear] INT NULL DEFAULT (0),
    [PMonth] INT NULL DEFAULT (0),
    [Debit] FLOAT NULL DEFAULT (0),
    [Credit] FLOAT NULL DEFAULT (0)
);
GO

-- Purchase invoices; same layout as tblSaleInvoice.
CREATE TABLE [dbo].[tblBayInvoice] (
    [AIDCredit] INT NULL DEFAULT (0),
    [AIDDebt] INT NULL DEFAULT (0),
    [AIDdis] INT NULL DEFAULT (0),
    [AIDsnd] INT NULL DEFAULT (0),
    [AIDtax] INT NULL DEFAULT (0),
    [Book] NVARCHAR(250) NULL,
    [BranchID] INT NULL DEFAULT (0),
    [Card] NVARCHAR(250) NULL,
    [CID] INT NULL DEFAULT (0),
    [CSAid] NVARCHAR(250) NULL,
    [DelegateID] INT NULL DEFAULT (0),
    [Dis] FLOAT NULL DEFAULT (0),
    [Dis2] FLOAT NULL DEFAULT (0),
    [DRem] NVARCHAR(250) NULL,
    [DRNoteID] INT NULL DEFAULT (0),
    [DState] INT NULL DEFAULT (0),
    [DueDate] DATETIME NULL,
    [FUserID] INT NULL DEFAULT (0),
    [GUID] UNIQUEIDENTIFIER NULL,
    [HowBill] INT NULL DEFAULT (0),
    [Idate] DATETIME NULL,
    [Idoc] NVARCHAR(250) NULL,
    [IID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [InsuranceCompany] NVARCHAR(250) NULL,
    [InsuranceDis] FLOAT NULL DEFAULT (0),
    [InsuranceID] NVARCHAR(250) NULL,
    [InsuranceTxt] NVARCHAR(250) NULL,
    [Inum] NVARCHAR(250) NULL,
    [IsDelete] INT NULL DEFAULT (0),
    [IsPending] INT NULL DEFAULT (0),
    [IsPost] INT NULL DEFAULT (0),
    [Itime] DATETIME NULL,
    [IType] INT NULL DEFAULT (0),
    [LTotal] FLOAT NULL DEFAULT (0),
    [MatCnt] INT NULL DEFAULT (0),
    [MatTotal] FLOAT NULL DEFAULT (0),
    [MobileNum] NVARCHAR(250) NULL,
    [Mtotal] FLOAT NULL DEFAULT (0),
    [MyNum] INT NULL DEFAULT (0),
    [MyVersion] NVARCHAR(250) NULL,
    [NoEntry] INT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    [OrderID] INT NULL DEFAULT (0),
    [Payment] FLOAT NULL DEFAULT (0),
    [Pos_Bank] FLOAT NULL DEFAULT (0),
    [Pos_Bonus] FLOAT NULL DEFAULT (0),
    [Pos_Payment] FLOAT NULL DEFAULT (0),
    [Pos_Returned] FLOAT NULL DEFAULT (0),
    [Pos_Visa] FLOAT NULL DEFAULT (0),
    [Profit] FLOAT NULL DEFAULT (0),
    [ProjID] INT NULL DEFAULT (0),
    [PropID] INT NULL DEFAULT (0),
    [PubNum] INT NULL DEFAULT (0),
    [Rate] FLOAT NULL DEFAULT (0),
    [RetInv_ID] INT NULL DEFAULT (0),
    [SessionID] INT NULL DEFAULT (0),
    [SubNum] INT NULL DEFAULT (0),
    [Tag] NVARCHAR(250) NULL,
    [TaxID] INT NULL DEFAULT (0),
    [TaxLtotal] FLOAT NULL DEFAULT (0),
    [TaxMtotal] FLOAT NULL DEFAULT (0),
    [TaxRate] FLOAT NULL DEFAULT (0),
    [TaxTotal] FLOAT NULL DEFAULT (0),
    [Total] FLOAT NULL DEFAULT (0),
    [TUserID] INT NULL DEFAULT (0),
    [UserName] NVARCHAR(250) NULL,
    [VatBuildAddNo] NVARCHAR(250) NULL,
    [VatBuildNo] NVARCHAR(250) NULL,
    [VatCityName] NVARCHAR(250) NULL,
    [VatCRN] NVARCHAR(250) NULL,
    [VatDistrictName] NVARCHAR(250) NULL,
    [VatIdentityNumber] NVARCHAR(250) NULL,
    [VatPoBox] NVARCHAR(250) NULL,
    [VatStreetName] NVARCHAR(250) NULL
);
GO

CREATE TABLE [dbo].[tblBranch] (
    [Bid] INT NOT NULL DEFAULT (0),
    [PriceApproval] FLOAT NULL DEFAULT (0),
    [ANa] NVARCHAR(250) NULL,
    [ENa] NVARCHAR(250) NULL,
    CONSTRAINT [PK_tblBranch] PRIMARY KEY ([Bid])
);
GO

CREATE TABLE [dbo].[tblBranchPerm] (
    [Cid] INT NULL DEFAULT (0),
    [Com] INT NULL DEFAULT (0),
    [Kind] INT NULL DEFAULT (0),
    [Lic] INT NULL DEFAULT (0),
    [Tp] INT NULL DEFAULT (0)
);
GO

CREATE TABLE [dbo].[tblBudgets] (
    [BudID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AID] INT NULL DEFAULT (0),
    [PYear] INT NULL DEFAULT (0),
    [Budget] FLOAT NULL DEFAULT (0),
    [Used] FLOAT NULL DEFAULT (0)
);
GO

CREATE TABLE [dbo].[tblCenterTotals] (
    [ProjID] INT NOT NULL DEFAULT (0),
    [Debit] FLOAT NULL DEFAULT (0),
    [Credit] FLOAT NULL DEFAULT (0),
    CONSTRAINT [PK_tblCenterTotals] PRIMARY KEY ([ProjID])
);
GO

CREATE TABLE [dbo].[tblCList] (
    [ANa] NVARCHAR(250) NULL,
    [CID] INT NOT NULL DEFAULT (0),
    [Code] NVARCHAR(250) NULL,
    [ENa] NVARCHAR(250) NULL,
    [IsLocal] INT NULL DEFAULT (0),
    [IsMain] SMALLINT NULL DEFAULT (0),
    [Price] FLOAT NULL DEFAULT (0),
    [SANa] NVARCHAR(250) NULL,
    [SENa] NVARCHAR(250) NULL,
    [SubCnt] INT NULL DEFAULT (0),
    [SubEa] NVARCHAR(250) NULL,
    [SubNa] NVARCHAR(250) NULL,
    CONSTRAINT [PK_tblCList] PRIMARY KEY ([CID])
);
GO

-- Licence row checked at start-up (NowDate against Institude). Left empty here.
CREATE TABLE [dbo].[tblCore] (
    [NowDate] DATETIME NULL,
    [Institude] DATETIME NULL,
    [PrintType] INT NULL DEFAULT (0),
    [PrintTypeText] NVARCHAR(250) NULL,
    [PrinterName] NVARCHAR(250) NULL,
    [PrintDefaultCopiesNo] INT NULL DEFAULT (0),
    [PrintBackType] INT NULL DEFAULT (0),
    [PrintBackground] NVARCHAR(250) NULL,
    [PrintFilePath] NVARCHAR(250) NULL,
    [PrintFileName] NVARCHAR(250) NULL,
    [PrintPreview] INT NULL DEFAULT (0),
    [PrintPageWidthSale] FLOAT NULL DEFAULT (0),
    [PrintPageWidthRep] FLOAT NULL DEFAULT (0),
    [PrintPageWidthBarCode] FLOAT NULL DEFAULT (0),
    [PrintPageHieghtSale] FLOAT NULL DEFAULT (0),
    [PrintPageHieghtRep] FLOAT NULL DEFAULT (0),
    [PrintPageHieghtBarCode] FLOAT NULL DEFAULT (0),
    [PrintMarginLeft] FLOAT NULL DEFAULT (0),
    [PrintMarginRight] FLOAT NULL DEFAULT (0),
    [PrintMarginTop] FLOAT NULL DEFAULT (0),
    [PrintMarginBottom] FLOAT NULL DEFAULT (0),
    [PrintAllInOne] INT NULL DEFAULT (0),
    [PrintBarcodeLogo] INT NULL DEFAULT (0),
    [BarcodeDesign] INT NULL DEFAULT (0),
    [LabelPrinterName] NVARCHAR(250) NULL,
    [LabelPrintType] INT NULL DEFAULT (0),
    [LabelPrintFilePath] NVARCHAR(250) NULL,
    [LabelPrintFileName] NVARCHAR(250) NULL
);
GO

-- Customers as the customer list reads them.
CREATE TABLE [dbo].[tblCus] (
    [Aid] INT NULL DEFAULT (0),
    [ANa] NVARCHAR(250) NULL,
    [AreaID] INT NULL DEFAULT (0),
    [CheckBalance] INT NULL DEFAULT (0),
    [CID] INT NOT NULL DEFAULT (0),
    [CU2] FLOAT NULL DEFAULT (0),
    [CustomerCode] NVARCHAR(250) NULL,
    [Cword] NVARCHAR(250) NULL,
    [Ddate] DATETIME NULL,
    [EMail] NVARCHAR(250) NULL,
    [IsLocal] INT NULL DEFAULT (0),
    [Menu1] INT NULL DEFAULT (0),
    [Menu10] INT NULL DEFAULT (0),
    [Menu11] INT NULL DEFAULT (0),
    [Menu12] INT NULL DEFAULT (0),
    [Menu13] INT NULL DEFAULT (0),
    [Menu14] INT NULL DEFAULT (0),
    [Menu15] INT NULL DEFAULT (0),
    [Menu16] INT NULL DEFAULT (0),
    [Menu17] INT NULL DEFAULT (0),
    [Menu18] INT NULL DEFAULT (0),
    [Menu19] INT NULL DEFAULT (0),
    [Menu2] INT NULL DEFAULT (0),
    [Menu20] INT NULL DEFAULT (0),
    [Menu21] INT NULL DEFAULT (0),
    [Menu22] INT NULL DEFAULT (0),
    [Menu23] INT NULL DEFAULT (0),
    [Menu24] INT NULL DEFAULT (0),
    [Menu25] INT NULL DEFAULT (0),
    [Menu26] INT NULL DEFAULT (0),
    [Menu27] INT NULL DEFAULT (0),
    [Menu28] INT NULL DEFAULT (0),
    [Menu29] INT NULL DEFAULT (0),
    [Menu3] INT NULL DEFAULT (0),
    [Menu30] INT NULL DEFAULT (0),
    [Menu4] INT NULL DEFAULT (0),
    [Menu5] INT NULL DEFAULT (0),
    [Menu6] INT NULL DEFAULT (0),
    [Menu7] INT NULL DEFAULT (0),
    [Menu8] INT NULL DEFAULT (0),
    [Menu9] INT NULL DEFAULT (0),
    [Notes] NVARCHAR(250) NULL,
    [OtherNames] NVARCHAR(250) NULL,
    [Payment_Class] INT NULL DEFAULT (0),
    [Phone1] NVARCHAR(250) NULL,
    [Phones] NVARCHAR(250) NULL,
    [R2NPBalance] INT NULL DEFAULT (0),
    [R_Disc] FLOAT NULL DEFAULT (0),
    [SaleArea] INT NULL DEFAULT (0),
    [SalesMan] INT NULL DEFAULT (0),
    [Type] INT NULL DEFAULT (0),
    [UseIt] INT NULL DEFAULT (0),
    [BranchF] INT NULL DEFAULT (0),
    CONSTRAINT [PK_tblCus] PRIMARY KEY ([CID])
);
GO

CREATE TABLE [dbo].[tblCustSupp] (
    [AddStreetNumber] NVARCHAR(250) NULL,
    [AID] INT NOT NULL DEFAULT (0),
    [ANa] NVARCHAR(250) NULL,
    [Bonus] FLOAT NULL DEFAULT (0),
    [BranchID] INT NULL DEFAULT (0),
    [BuildingNumber] NVARCHAR(250) NULL,
    [CDays] INT NULL DEFAULT (0),
    [CityName] NVARCHAR(250) NULL,
    [Code] NVARCHAR(250) NULL,
    [DisRate] FLOAT NULL DEFAULT (0),
    [DistrictName] NVARCHAR(250) NULL,
    [EMail] NVARCHAR(250) NULL,
    [ENa] NVARCHAR(250) NULL,
    [IdentityNumber] NVARCHAR(250) NULL,
    [IdentityType] NVARCHAR(250) NULL,
    [Latitude] FLOAT NULL DEFAULT (0),
    [Longitude] FLOAT NULL DEFAULT (0),
    [MaxBalance] FLOAT NULL DEFAULT (0),
    [MID] INT NULL DEFAULT (0),
    [MNo] NVARCHAR(250) NULL,
    [MType] INT NULL DEFAULT (0),
    [Phone] NVARCHAR(250) NULL,
    [PostalCode] NVARCHAR(250) NULL,
    [StreetName] NVARCHAR(250) NULL,
    [TaxNum] NVARCHAR(250) NULL,
    CONSTRAINT [PK_tblCustSupp] PRIMARY KEY ([AID])
);
GO

CREATE TABLE [dbo].[tblDelegateCredits] (
    [AID] INT NULL DEFAULT (0),
    [Did] INT NULL DEFAULT (0)
);
GO

-- Customer visits of the sales representatives.
CREATE TABLE [dbo].[tblDelegateVisits] (
    [Aid] INT NULL DEFAULT (0),
    [BranchID] INT NULL DEFAULT (0),
    [DelegateID] INT NULL DEFAULT (0),
    [Did] INT NULL DEFAULT (0),
    [Location] NVARCHAR(250) NULL,
    [MyVersion] NVARCHAR(250) NULL,
    [Name] NVARCHAR(250) NULL,
    [Note] NVARCHAR(250) NULL,
    [Number] NVARCHAR(250) NULL,
    [Ord] INT NULL DEFAULT (0),
    [SessionID] INT NULL DEFAULT (0),
    [State] INT NULL DEFAULT (0),
    [VDate] DATETIME NULL,
    [Vid] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [VTime] DATETIME NULL,
    [vType] INT NULL DEFAULT (0)
);
GO

CREATE TABLE [dbo].[tblDelegateWorkflow] (
    [Did] INT NULL DEFAULT (0),
    [Aid] INT NULL DEFAULT (0)
);
GO

CREATE TABLE [dbo].[tblEntry] (
    [EID] INT NOT NULL DEFAULT (0),
    [IsDelete] INT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    [SessionID] INT NULL DEFAULT (0),
    [Total] FLOAT NULL DEFAULT (0),
    [IsPending] INT NULL DEFAULT (0),
    [TUserID] INT NULL DEFAULT (0),
    CONSTRAINT [PK_tblEntry] PRIMARY KEY ([EID])
);
GO

CREATE TABLE [dbo].[tblEntryBox] (
    [BID] INT NOT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    CONSTRAINT [PK_tblEntryBox] PRIMARY KEY ([BID])
);
GO

CREATE TABLE [dbo].[tblEntryCurr] (
    [BID] INT NOT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    CONSTRAINT [PK_tblEntryCurr] PRIMARY KEY ([BID])
);
GO

-- Voucher lines (EID = tblTakePayment.PID, Etype = its PType).
CREATE TABLE [dbo].[tblEntryDetails] (
    [EDID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AIDCredit] INT NULL DEFAULT (0),
    [AIDDebt] INT NULL DEFAULT (0),
    [AidDis] INT NULL DEFAULT (0),
    [ASID] INT NULL DEFAULT (0),
    [CID] INT NULL DEFAULT (0),
    [Cid_Rate] FLOAT NULL DEFAULT (0),
    [DelegateID] INT NULL DEFAULT (0),
    [Dis] FLOAT NULL DEFAULT (0),
    [Edate] DATETIME NULL,
    [EDtype] INT NULL DEFAULT (0),
    [EEtype] INT NULL DEFAULT (0),
    [EID] INT NULL DEFAULT (0),
    [Etype] INT NULL DEFAULT (0),
    [GUID_ENT] UNIQUEIDENTIFIER NULL,
    [InvBook] NVARCHAR(250) NULL,
    [InvNum] NVARCHAR(250) NULL,
    [InvType] INT NULL DEFAULT (0),
    [LastPay] FLOAT NULL DEFAULT (0),
    [LColor] INT NULL DEFAULT (0),
    [Lic] INT NULL DEFAULT (0),
    [Ltotal] FLOAT NULL DEFAULT (0),
    [Mtotal] FLOAT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    [Ord] INT NULL DEFAULT (0),
    [PlanID] INT NULL DEFAULT (0),
    [ProjID] INT NULL DEFAULT (0),
    [PropID] INT NULL DEFAULT (0),
    [Tag] NVARCHAR(250) NULL,
    [Total] FLOAT NULL DEFAULT (0)
);
GO

CREATE TABLE [dbo].[tblInfoInvoice] (
    [CostOrder] NVARCHAR(250) NULL,
    [CSAddress] NVARCHAR(250) NULL,
    [CSAID] NVARCHAR(250) NULL,
    [CSEmail] NVARCHAR(250) NULL,
    [CSID] NVARCHAR(250) NULL,
    [CSName] NVARCHAR(250) NULL,
    [DateOrder] DATETIME NULL,
    [DName] NVARCHAR(250) NULL,
    [IID] INT NULL DEFAULT (0),
    [IType] INT NULL DEFAULT (0),
    [LocOrder] NVARCHAR(250) NULL,
    [NumOrder] NVARCHAR(250) NULL,
    [OfficeOrder] NVARCHAR(250) NULL,
    [SName] NVARCHAR(250) NULL
);
GO

CREATE TABLE [dbo].[tblInvEntry] (
    [A_EAdd] NVARCHAR(250) NULL,
    [A_EBuild] NVARCHAR(250) NULL,
    [A_ECity] NVARCHAR(250) NULL,
    [A_EDist] NVARCHAR(250) NULL,
    [A_EN] NVARCHAR(250) NULL,
    [A_NA] NVARCHAR(250) NULL,
    [AddingTotal] FLOAT NULL DEFAULT (0),
    [AID] INT NULL DEFAULT (0),
    [AvrgTax] FLOAT NULL DEFAULT (0),
    [BranchPropId] INT NULL DEFAULT (0),
    [CashierID] INT NULL DEFAULT (0),
    [EditID] INT NULL DEFAULT (0),
    [EnterPrise_ID] NVARCHAR(250) NULL,
    [Essential] INT NULL DEFAULT (0),
    [Fnum1] NVARCHAR(250) NULL,
    [InvID] INT NULL DEFAULT (0),
    [Mcode1] NVARCHAR(250) NULL,
    [NetTotal] FLOAT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    [PN] NVARCHAR(250) NULL,
    [PRefID] NVARCHAR(250) NULL,
    [PrnFooter] NVARCHAR(250) NULL,
    [PrnHeader] NVARCHAR(250) NULL,
    [ProjID] INT NULL DEFAULT (0),
    [SA_EAdd] NVARCHAR(250) NULL,
    [SA_EBuild] NVARCHAR(250) NULL,
    [SA_ECity] NVARCHAR(250) NULL,
    [SA_EDist] NVARCHAR(250) NULL,
    [SA_EN] NVARCHAR(250) NULL,
    [SA_NA] NVARCHAR(250) NULL,
    [TotalDisAft] FLOAT NULL DEFAULT (0),
    [TotalTaxDis] FLOAT NULL DEFAULT (0),
    [TotalVal] FLOAT NULL DEFAULT (0),
    [TotalVAT] FLOAT NULL DEFAULT (0),
    [TPCurrency] NVARCHAR(250) NULL,
    [TPCurrVal] FLOAT NULL DEFAULT (0),
    [TPNetTotal] FLOAT NULL DEFAULT (0),
    [VDesc] NVARCHAR(250) NULL,
    [VNDate] DATETIME NULL,
    [VNTime] DATETIME NULL,
    [ZINVID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY
);
GO

CREATE TABLE [dbo].[tblInvoiceChecks] (
    [ICID] INT NOT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    CONSTRAINT [PK_tblInvoiceChecks] PRIMARY KEY ([ICID])
);
GO

CREATE TABLE [dbo].[tblItemGroup] (
    [ANa] NVARCHAR(250) NULL,
    [Colors] NVARCHAR(MAX) NULL,
    [ENa] NVARCHAR(250) NULL,
    [GPLevel] INT NULL DEFAULT (0),
    [Hide] INT NULL DEFAULT (0),
    [IGID] INT NOT NULL DEFAULT (0),
    [Num] INT NULL DEFAULT (0),
    [PTp] INT NULL DEFAULT (0),
    [SANa] NVARCHAR(250) NULL,
    [SENa] NVARCHAR(250) NULL,
    [Tp] INT NULL DEFAULT (0),
    CONSTRAINT [PK_tblItemGroup] PRIMARY KEY ([IGID])
);
GO

CREATE TABLE [dbo].[tblKeys] (
    [KeyID] INT NOT NULL DEFAULT (0),
    [Lic] INT NOT NULL DEFAULT (0),
    [KeyValue] NVARCHAR(MAX) NULL,
    CONSTRAINT [PK_tblKeys] PRIMARY KEY ([KeyID], [Lic])
);
GO

CREATE TABLE [dbo].[tblLocation] (
    [ANa] NVARCHAR(250) NULL,
    [ENa] NVARCHAR(250) NULL,
    [ID] INT NOT NULL DEFAULT (0),
    CONSTRAINT [PK_tblLocation] PRIMARY KEY ([ID])
);
GO

-- Stock balance per item and store.
CREATE TABLE [dbo].[tblMatBalance] (
    [Balance] FLOAT NULL DEFAULT (0),
    [ExpDate] DATETIME NULL,
    [FBalance] FLOAT NULL DEFAULT (0),
    [LastDate] DATETIME NULL,
    [LastPrice] FLOAT NULL DEFAULT (0),
    [LastQuant] FLOAT NULL DEFAULT (0),
    [Lic] INT NULL DEFAULT (0),
    [MID] INT NOT NULL DEFAULT (0),
    [Ord] INT NULL DEFAULT (0),
    [WID] INT NOT NULL DEFAULT (0),
    CONSTRAINT [PK_tblMatBalance] PRIMARY KEY ([MID], [WID])
);
GO

CREATE TABLE [dbo].[tblMatCategory] (
    [ANa] NVARCHAR(250) NULL,
    [CATID] INT NOT NULL DEFAULT (0),
    [CATPID] INT NULL DEFAULT (0),
    [ENa] NVARCHAR(250) NULL,
    [IsCat] SMALLINT NULL DEFAULT (0),
    CONSTRAINT [PK_tblMatCategory] PRIMARY KEY ([CATID])
);
GO

CREATE TABLE [dbo].[tblMatClass] (
    [Addpcent] FLOAT NULL DEFAULT (0),
    [Addtot] FLOAT NULL DEFAULT (0),
    [CLAID] INT NOT NULL DEFAULT (0),
    [Dispcent] FLOAT NULL DEFAULT (0),
    [Distot] FLOAT NULL DEFAULT (0),
    [Opt] INT NULL DEFAULT (0),
    [Opt2] INT NULL DEFAULT (0),
    [Max] FLOAT NULL DEFAULT (0),
    [Min] FLOAT NULL DEFAULT (0),
    CONSTRAINT [PK_tblMatClass] PRIMARY KEY ([CLAID])
);
GO

CREATE TABLE [dbo].[tblMatColorSize] (
    [ANa] NVARCHAR(250) NULL,
    [ENa] NVARCHAR(250) NULL,
    [Tp] INT NULL DEFAULT (0),
    [ZID] INT NOT NULL DEFAULT (0),
    CONSTRAINT [PK_tblMatColorSize] PRIMARY KEY ([ZID])
);
GO

-- Stock balance per item, store and expiry date.
CREATE TABLE [dbo].[tblMatExpBalance] (
    [BIn] FLOAT NULL DEFAULT (0),
    [BOut] FLOAT NULL DEFAULT (0),
    [ExpDate] DATETIME NULL,
    [ExpDate2] DATETIME NULL,
    [FExpDate] DATETIME NULL,
    [Lic] INT NULL DEFAULT (0),
    [MID] INT NULL DEFAULT (0),
    [Price] FLOAT NULL DEFAULT (0),
    [SalePrice] FLOAT NULL DEFAULT (0),
    [Tp] INT NULL DEFAULT (0),
    [WID] INT NULL DEFAULT (0)
);
GO

CREATE TABLE [dbo].[tblMatImage] (
    [Image] NVARCHAR(MAX) NULL,
    [Mid] INT NOT NULL DEFAULT (0),
    CONSTRAINT [PK_tblMatImage] PRIMARY KEY ([Mid])
);
GO

-- Document lines: items of invoices, returns and stock documents.
CREATE TABLE [dbo].[tblMatMoves] (
    [Acc2] INT NULL DEFAULT (0),
    [Acc3] INT NULL DEFAULT (0),
    [Addpcent] FLOAT NULL DEFAULT (0),
    [Addtot] FLOAT NULL DEFAULT (0),
    [AID] INT NULL DEFAULT (0),
    [AID1] INT NULL DEFAULT (0),
    [AID2] INT NULL DEFAULT (0),
    [AIDcost] INT NULL DEFAULT (0),
    [AIDinv] INT NULL DEFAULT (0),
    [AIDpurchase] INT NULL DEFAULT (0),
    [AIDpurchRet] INT NULL DEFAULT (0),
    [AIDsale] INT NULL DEFAULT (0),
    [AIDsaleRet] INT NULL DEFAULT (0),
    [AIDTax] INT NULL DEFAULT (0),
    [Bonus] FLOAT NULL DEFAULT (0),
    [Book] NVARCHAR(250) NULL,
    [BranchID] INT NULL DEFAULT (0),
    [Ch] NVARCHAR(250) NULL,
    [ClassTax] INT NULL DEFAULT (0),
    [clsAID] INT NULL DEFAULT (0),
    [ColorID] INT NULL DEFAULT (0),
    [cOpt2] INT NULL DEFAULT (0),
    [Cread] INT NULL DEFAULT (0),
    [CU] FLOAT NULL DEFAULT (0),
    [DelegateId] INT NULL DEFAULT (0),
    [DesId] INT NULL DEFAULT (0),
    [DesPrice] FLOAT NULL DEFAULT (0),
    [Dis] FLOAT NULL DEFAULT (0),
    [Dis2] FLOAT NULL DEFAULT (0),
    [DisBuy] FLOAT NULL DEFAULT (0),
    [DisLn2] FLOAT NULL DEFAULT (0),
    [DisLn3] FLOAT NULL DEFAULT (0),
    [Disp] FLOAT NULL DEFAULT (0),
    [Dispcent] FLOAT NULL DEFAULT (0),
    [Distot] FLOAT NULL DEFAULT (0),
    [Doc] NVARCHAR(250) NULL,
    [DRNoteID] INT NULL DEFAULT (0),
    [ExpDate] DATETIME NULL,
    [ExpDate2] DATETIME NULL,
    [Expn1] FLOAT NULL DEFAULT (0),
    [Expn2] FLOAT NULL DEFAULT (0),
    [Expn3] FLOAT NULL DEFAULT (0),
    [Expn4] FLOAT NULL DEFAULT (0),
    [FDateRent] DATETIME NULL,
    [GUID_Mat] UNIQUEIDENTIFIER NULL,
    [Height] FLOAT NULL DEFAULT (0),
    [IID] INT NULL DEFAULT (0),
    [IIgnore] INT NULL DEFAULT (0),
    [iLocation] INT NULL DEFAULT (0),
    [iLocationID] INT NULL DEFAULT (0),
    [Insurance_Pr] FLOAT NULL DEFAULT (0),
    [INum] NVARCHAR(250) NULL,
    [IsDelete] INT NULL DEFAULT (0),
    [IsPending] INT NULL DEFAULT (0),
    [IType] INT NULL DEFAULT (0),
    [Length] FLOAT NULL DEFAULT (0),
    [Lic] INT NULL DEFAULT (0),
    [LnGuid] UNIQUEIDENTIFIER NULL,
    [Loc] NVARCHAR(250) NULL,
    [LPrice] FLOAT NULL DEFAULT (0),
    [Lread] INT NULL DEFAULT (0),
    [MatAcc] INT NULL DEFAULT (0),
    [MatG] INT NULL DEFAULT (0),
    [MID] INT NULL DEFAULT (0),
    [MKind] INT NULL DEFAULT (0),
    [Mode] INT NULL DEFAULT (0),
    [MPrice] FLOAT NULL DEFAULT (0),
    [MyNum] INT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    [Opt1] INT NULL DEFAULT (0),
    [Opt2] INT NULL DEFAULT (0),
    [Ord] INT NULL DEFAULT (0),
    [OrderDate] DATETIME NULL,
    [OrderID] INT NULL DEFAULT (0),
    [OrderOrd] INT NULL DEFAULT (0),
    [Per2] FLOAT NULL DEFAULT (0),
    [Per3] FLOAT NULL DEFAULT (0),
    [PlanID] INT NULL DEFAULT (0),
    [Price] FLOAT NULL DEFAULT (0),
    [Price1] FLOAT NULL DEFAULT (0),
    [Price2] FLOAT NULL DEFAULT (0),
    [Price3] FLOAT NULL DEFAULT (0),
    [Price4] FLOAT NULL DEFAULT (0),
    [PrnReport] INT NULL DEFAULT (0),
    [Profit] FLOAT NULL DEFAULT (0),
    [ProjID] INT NULL DEFAULT (0),
    [ProjID1] INT NULL DEFAULT (0),
    [PropID] INT NULL DEFAULT (0),
    [QrCode] NVARCHAR(250) NULL,
    [Quant] FLOAT NULL DEFAULT (0),
    [Quant_Ret] FLOAT NULL DEFAULT (0),
    [Rate] FLOAT NULL DEFAULT (0),
    [RsdSend] NVARCHAR(250) NULL,
    [Sal] FLOAT NULL DEFAULT (0),
    [SalePrice] FLOAT NULL DEFAULT (0),
    [SerialJSON] NVARCHAR(MAX) NULL,
    [SerialNum] NVARCHAR(250) NULL,
    [SerialRow] NVARCHAR(250) NULL,
    [SizeID] INT NULL DEFAULT (0),
    [SubCode] NVARCHAR(250) NULL,
    [SubCodeID] INT NULL DEFAULT (0),
    [SupID] INT NULL DEFAULT (0),
    [SuppCode] NVARCHAR(250) NULL,
    [Tag] NVARCHAR(250) NULL,
    [TaxID] INT NULL DEFAULT (0),
    [TaxRate] FLOAT NULL DEFAULT (0),
    [TaxRateLn] FLOAT NULL DEFAULT (0),
    [TaxTotal] FLOAT NULL DEFAULT (0),
    [TDateRent] DATETIME NULL,
    [Tect] INT NULL DEFAULT (0),
    [TermTax] INT NULL DEFAULT (0),
    [UID] INT NULL DEFAULT (0),
    [Unit] NVARCHAR(250) NULL,
    [Vdate] DATETIME NULL,
    [VID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Vol2] FLOAT NULL DEFAULT (0),
    [Vol3] FLOAT NULL DEFAULT (0),
    [Volume] FLOAT NULL DEFAULT (0),
    [Weight] FLOAT NULL DEFAULT (0),
    [WeightPrice] FLOAT NULL DEFAULT (0),
    [WID] INT NULL DEFAULT (0),
    [Width] FLOAT NULL DEFAULT (0),
    [XCenter] NVARCHAR(250) NULL,
    [IsOk] INT NULL DEFAULT (0)
);
GO

-- Serial numbers on document lines.
CREATE TABLE [dbo].[tblMatMovesSerial] (
    [ColorID] INT NULL DEFAULT (0),
    [ExDate] DATETIME NULL,
    [Expense] FLOAT NULL DEFAULT (0),
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [IID] INT NULL DEFAULT (0),
    [iLocationID] INT NULL DEFAULT (0),
    [INum] NVARCHAR(250) NULL,
    [IsBlocked] INT NULL DEFAULT (0),
    [IsDelete] INT NULL DEFAULT (0),
    [IsHide] INT NULL DEFAULT (0),
    [IType] INT NULL DEFAULT (0),
    [LnGuid] UNIQUEIDENTIFIER NULL,
    [Mid] INT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    [Ord] INT NULL DEFAULT (0),
    [Price] FLOAT NULL DEFAULT (0),
    [PropID] INT NULL DEFAULT (0),
    [Quant] FLOAT NULL DEFAULT (0),
    [Rate] FLOAT NULL DEFAULT (0),
    [SaleVal] FLOAT NULL DEFAULT (0),
    [Serial] NVARCHAR(250) NULL,
    [SizeID] INT NULL DEFAULT (0),
    [Tag] NVARCHAR(250) NULL,
    [WDays] INT NULL DEFAULT (0),
    [WID] INT NULL DEFAULT (0),
    [Wid2] INT NULL DEFAULT (0),
    [XCenter] NVARCHAR(250) NULL,
    [Date] DATETIME NULL
);
GO

CREATE TABLE [dbo].[tblMatPrices] (
    [BranchId] INT NULL DEFAULT (0),
    [MID] INT NULL DEFAULT (0),
    [Price1] FLOAT NULL DEFAULT (0),
    [Price10] FLOAT NULL DEFAULT (0),
    [Price11] FLOAT NULL DEFAULT (0),
    [Price12] FLOAT NULL DEFAULT (0),
    [Price2] FLOAT NULL DEFAULT (0),
    [Price3] FLOAT NULL DEFAULT (0),
    [Price4] FLOAT NULL DEFAULT (0),
    [Price5] FLOAT NULL DEFAULT (0),
    [Price6] FLOAT NULL DEFAULT (0),
    [Price7] FLOAT NULL DEFAULT (0),
    [Price8] FLOAT NULL DEFAULT (0),
    [Price9] FLOAT NULL DEFAULT (0),
    [PriceDn] FLOAT NULL DEFAULT (0),
    [PriceUp] FLOAT NULL DEFAULT (0)
);
GO

-- Items.
CREATE TABLE [dbo].[tblMats] (
    [ANa] NVARCHAR(250) NULL,
    [Balance] FLOAT NULL DEFAULT (0),
    [CATID] INT NULL DEFAULT (0),
    [Ch] NVARCHAR(250) NULL,
    [CLAID] INT NULL DEFAULT (0),
    [Code] NVARCHAR(250) NULL,
    [Cost] FLOAT NULL DEFAULT (0),
    [Cu] FLOAT NULL DEFAULT (0),
    [CU2] FLOAT NULL DEFAULT (0),
    [Des] NVARCHAR(250) NULL,
    [Discount1] FLOAT NULL DEFAULT (0),
    [Discount2] FLOAT NULL DEFAULT (0),
    [Discount3] FLOAT NULL DEFAULT (0),
    [Discount4] FLOAT NULL DEFAULT (0),
    [ENa] NVARCHAR(250) NULL,
    [FORML] NVARCHAR(250) NULL,
    [GrpId] INT NULL DEFAULT (0),
    [IsMat] INT NULL DEFAULT (0),
    [Loc] NVARCHAR(250) NULL,
    [MatColor] NVARCHAR(250) NULL,
    [MID] INT NOT NULL DEFAULT (0),
    [Midno] NVARCHAR(250) NULL,
    [MNo] NVARCHAR(250) NULL,
    [Note] NVARCHAR(250) NULL,
    [Opt1] INT NULL DEFAULT (0),
    [Opt2] INT NULL DEFAULT (0),
    [Photo] NVARCHAR(MAX) NULL,
    [Phutos] NVARCHAR(MAX) NULL,
    [Price] FLOAT NULL DEFAULT (0),
    [SaleDis] FLOAT NULL DEFAULT (0),
    [SCCfg] INT NULL DEFAULT (0),
    [TaxKind] INT NULL DEFAULT (0),
    [TaxKind2] INT NULL DEFAULT (0),
    [TaxRate] FLOAT NULL DEFAULT (0),
    [TaxRate2] FLOAT NULL DEFAULT (0),
    [UID] INT NULL DEFAULT (0),
    [UID2] INT NULL DEFAULT (0),
    [UID3] INT NULL DEFAULT (0),
    [weight] FLOAT NULL DEFAULT (0),
    [WIDin] INT NULL DEFAULT (0),
    [WIDout] INT NULL DEFAULT (0),
    [XCenter] NVARCHAR(250) NULL,
    [XCenterList] NVARCHAR(MAX) NULL,
    [Code2] NVARCHAR(250) NULL,
    [Code3] NVARCHAR(250) NULL,
    [Code4] NVARCHAR(250) NULL,
    [Code5] NVARCHAR(250) NULL,
    [Code6] NVARCHAR(250) NULL,
    [Code7] NVARCHAR(250) NULL,
    [Code8] NVARCHAR(250) NULL,
    [Code9] NVARCHAR(250) NULL,
    [Code10] NVARCHAR(250) NULL,
    [Code11] NVARCHAR(250) NULL,
    [Code12] NVARCHAR(250) NULL,
    [Code13] NVARCHAR(250) NULL,
    [Code14] NVARCHAR(250) NULL,
    [Code15] NVARCHAR(250) NULL,
    [Code16] NVARCHAR(250) NULL,
    [PCode2] FLOAT NULL DEFAULT (0),
    [PCode3] FLOAT NULL DEFAULT (0),
    [PCode4] FLOAT NULL DEFAULT (0),
    [PCode5] FLOAT NULL DEFAULT (0),
    [PCode6] FLOAT NULL DEFAULT (0),
    [PCode7] FLOAT NULL DEFAULT (0),
    [PCode8] FLOAT NULL DEFAULT (0),
    [PCode9] FLOAT NULL DEFAULT (0),
    [PCode10] FLOAT NULL DEFAULT (0),
    [PCode11] FLOAT NULL DEFAULT (0),
    [PCode12] FLOAT NULL DEFAULT (0),
    [PCode13] FLOAT NULL DEFAULT (0),
    [PCode14] FLOAT NULL DEFAULT (0),
    [PCode15] FLOAT NULL DEFAULT (0),
    [PCode16] FLOAT NULL DEFAULT (0),
    [QtyCode2] FLOAT NULL DEFAULT (0),
    [QtyCode3] FLOAT NULL DEFAULT (0),
    [QtyCode4] FLOAT NULL DEFAULT (0),
    [QtyCode5] FLOAT NULL DEFAULT (0),
    [QtyCode6] FLOAT NULL DEFAULT (0),
    [QtyCode7] FLOAT NULL DEFAULT (0),
    [QtyCode8] FLOAT NULL DEFAULT (0),
    [QtyCode9] FLOAT NULL DEFAULT (0),
    [QtyCode10] FLOAT NULL DEFAULT (0),
    [QtyCode11] FLOAT NULL DEFAULT (0),
    [QtyCode12] FLOAT NULL DEFAULT (0),
    [QtyCode13] FLOAT NULL DEFAULT (0),
    [QtyCode14] FLOAT NULL DEFAULT (0),
    [QtyCode15] FLOAT NULL DEFAULT (0),
    [QtyCode16] FLOAT NULL DEFAULT (0),
    [NCode2] NVARCHAR(250) NULL,
    [NCode3] NVARCHAR(250) NULL,
    [NCode4] NVARCHAR(250) NULL,
    [NCode5] NVARCHAR(250) NULL,
    [NCode6] NVARCHAR(250) NULL,
    [NCode7] NVARCHAR(250) NULL,
    [NCode8] NVARCHAR(250) NULL,
    [NCode9] NVARCHAR(250) NULL,
    [NCode10] NVARCHAR(250) NULL,
    [NCode11] NVARCHAR(250) NULL,
    [NCode12] NVARCHAR(250) NULL,
    [NCode13] NVARCHAR(250) NULL,
    [NCode14] NVARCHAR(250) NULL,
    [NCode15] NVARCHAR(250) NULL,
    [NCode16] NVARCHAR(250) NULL,
    CONSTRAINT [PK_tblMats] PRIMARY KEY ([MID])
);
GO

-- Serial numbers: where each one came in and went out.
CREATE TABLE [dbo].[tblMatSerial] (
    [Blocked] INT NULL DEFAULT (0),
    [ColorID] INT NULL DEFAULT (0),
    [Expense] FLOAT NULL DEFAULT (0),
    [IID] INT NULL DEFAULT (0),
    [IID2] INT NULL DEFAULT (0),
    [iLocationID] INT NULL DEFAULT (0),
    [INum] NVARCHAR(250) NULL,
    [INum2] NVARCHAR(250) NULL,
    [IType] INT NULL DEFAULT (0),
    [IType2] INT NULL DEFAULT (0),
    [LnGuid] UNIQUEIDENTIFIER NULL,
    [Mid] INT NULL DEFAULT (0),
    [MSID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Note] NVARCHAR(250) NULL,
    [OBuyID] INT NULL DEFAULT (0),
    [OnOrder] INT NULL DEFAULT (0),
    [Ord] INT NULL DEFAULT (0),
    [OSaleID] INT NULL DEFAULT (0),
    [Price] FLOAT NULL DEFAULT (0),
    [PropId] INT NULL DEFAULT (0),
    [PropId2] INT NULL DEFAULT (0),
    [QIn] FLOAT NULL DEFAULT (0),
    [QOut] FLOAT NULL DEFAULT (0),
    [Quant] FLOAT NULL DEFAULT (0),
    [Rate] FLOAT NULL DEFAULT (0),
    [RetBuyID] INT NULL DEFAULT (0),
    [RetSaleID] INT NULL DEFAULT (0),
    [rLine] INT NULL DEFAULT (0),
    [SaleVal] FLOAT NULL DEFAULT (0),
    [SDate1] DATETIME NULL,
    [SDate2] DATETIME NULL,
    [Serial] NVARCHAR(250) NULL,
    [SizeID] INT NULL DEFAULT (0),
    [Tag] NVARCHAR(250) NULL,
    [Tp] INT NULL DEFAULT (0),
    [TransId] INT NULL DEFAULT (0),
    [WDays] INT NULL DEFAULT (0),
    [WDays2] INT NULL DEFAULT (0),
    [Wid] INT NULL DEFAULT (0),
    [XCenter] NVARCHAR(250) NULL
);
GO

CREATE TABLE [dbo].[tblMatSerials] (
    [IType] INT NULL DEFAULT (0),
    [MatID] INT NULL DEFAULT (0),
    [MID] INT NULL DEFAULT (0),
    [MovID] INT NULL DEFAULT (0),
    [MUID] INT NULL DEFAULT (0),
    [QuantS] FLOAT NULL DEFAULT (0),
    [Serial] NVARCHAR(250) NULL,
    [SerID] INT NULL DEFAULT (0),
    [UID] INT NULL DEFAULT (0),
    [WHID] INT NULL DEFAULT (0),
    [WID] INT NULL DEFAULT (0)
);
GO

-- Stock transfers and requisitions.
CREATE TABLE [dbo].[tblMatTransfer] (
    [AIDCredit] INT NULL DEFAULT (0),
    [AIDDebt] INT NULL DEFAULT (0),
    [AIDNum] NVARCHAR(250) NULL,
    [Book] NVARCHAR(250) NULL,
    [BranchID1] INT NULL DEFAULT (0),
    [BranchID2] INT NULL DEFAULT (0),
    [CID] INT NULL DEFAULT (0),
    [DRem] NVARCHAR(250) NULL,
    [DState] INT NULL DEFAULT (0),
    [FUserID] INT NULL DEFAULT (0),
    [GID] INT NULL DEFAULT (0),
    [GUID] UNIQUEIDENTIFIER NULL,
    [HowBill] INT NULL DEFAULT (0),
    [IsDelete] INT NULL DEFAULT (0),
    [IsPending] INT NULL DEFAULT (0),
    [IsPost] INT NULL DEFAULT (0),
    [ITime] DATETIME NULL,
    [Lic] INT NULL DEFAULT (0),
    [Ltotal] FLOAT NULL DEFAULT (0),
    [MatCnt] INT NULL DEFAULT (0),
    [MatTotal] FLOAT NULL DEFAULT (0),
    [Mtotal] FLOAT NULL DEFAULT (0),
    [MyNum] INT NULL DEFAULT (0),
    [MyVersion] NVARCHAR(250) NULL,
    [Note] NVARCHAR(250) NULL,
    [OrderID] INT NULL DEFAULT (0),
    [ProjID1] INT NULL DEFAULT (0),
    [ProjID2] INT NULL DEFAULT (0),
    [PropID] INT NULL DEFAULT (0),
    [RDate] DATETIME NULL,
    [RDoc] NVARCHAR(250) NULL,
    [RID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RNo] NVARCHAR(250) NULL,
    [SessionID] INT NULL DEFAULT (0),
    [Tag] NVARCHAR(250) NULL,
    [Total] FLOAT NULL DEFAULT (0),
    [TotDelivery] FLOAT NULL DEFAULT (0),
    [TUserID] INT NULL DEFAULT (0),
    [TUserID2] INT NULL DEFAULT (0),
    [Wid] INT NULL DEFAULT (0),
    [WithEntry] INT NULL DEFAULT (0),
    [XCenter] NVARCHAR(250) NULL
);
GO

-- Lines of stock transfers.
CREATE TABLE [dbo].[tblMatTransferTaf] (
    [Cu] FLOAT NULL DEFAULT (0),
    [ExpDate] DATETIME NULL,
    [Height] FLOAT NULL DEFAULT (0),
    [Length] FLOAT NULL DEFAULT (0),
    [Lic] INT NULL DEFAULT (0),
    [LnGuid] UNIQUEIDENTIFIER NULL,
    [Loc] NVARCHAR(250) NULL,
    [LPrice] FLOAT NULL DEFAULT (0),
    [MID] INT NULL DEFAULT (0),
    [MPrice] FLOAT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    [OGUID] UNIQUEIDENTIFIER NULL,
    [OOid] NVARCHAR(250) NULL,
    [Opt1] INT NULL DEFAULT (0),
    [Opt2] INT NULL DEFAULT (0),
    [Ord] INT NULL DEFAULT (0),
    [Price] FLOAT NULL DEFAULT (0),
    [ProjID1] INT NULL DEFAULT (0),
    [ProjID2] INT NULL DEFAULT (0),
    [Quant] FLOAT NULL DEFAULT (0),
    [Quant2] FLOAT NULL DEFAULT (0),
    [RID] INT NULL DEFAULT (0),
    [SubCode] NVARCHAR(250) NULL,
    [SubCodeID] INT NULL DEFAULT (0),
    [SupID] INT NULL DEFAULT (0),
    [Tag] NVARCHAR(250) NULL,
    [TDate] DATETIME NULL,
    [UID] INT NULL DEFAULT (0),
    [Unit] NVARCHAR(250) NULL,
    [VIDin] INT NULL DEFAULT (0),
    [VIDout] INT NULL DEFAULT (0),
    [Weight] FLOAT NULL DEFAULT (0),
    [WeightPrice] FLOAT NULL DEFAULT (0),
    [WIDin] INT NULL DEFAULT (0),
    [WIDout] INT NULL DEFAULT (0),
    [Width] FLOAT NULL DEFAULT (0),
    [XCenter] NVARCHAR(250) NULL
);
GO

-- Mobile devices asking for registration. A device counts as registered only when the server side sets MyActive and ExpDate; the app never does.
CREATE TABLE [dbo].[tblMobileDevices] (
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MyActive] INT NULL DEFAULT (0),
    [MyName] NVARCHAR(250) NULL,
    [MyDate] DATETIME NULL,
    [Guid] UNIQUEIDENTIFIER NULL,
    [ExpDate] DATETIME NULL,
    [Company] NVARCHAR(250) NULL,
    [DevName] NVARCHAR(250) NULL,
    [CountryName] NVARCHAR(250) NULL
);
GO

-- Sale orders.
CREATE TABLE [dbo].[tblOrders] (
    [AgentName] NVARCHAR(250) NULL,
    [AID] INT NULL DEFAULT (0),
    [Book] NVARCHAR(250) NULL,
    [BranchID] INT NULL DEFAULT (0),
    [CID] INT NULL DEFAULT (0),
    [CName] NVARCHAR(250) NULL,
    [DelegateID] INT NULL DEFAULT (0),
    [DisTot] FLOAT NULL DEFAULT (0),
    [DName] NVARCHAR(250) NULL,
    [DRem] NVARCHAR(250) NULL,
    [DState] INT NULL DEFAULT (0),
    [FUserID] INT NULL DEFAULT (0),
    [GUID] UNIQUEIDENTIFIER NULL,
    [HowBill] INT NULL DEFAULT (0),
    [IsBlocked] INT NULL DEFAULT (0),
    [IsDelete] INT NULL DEFAULT (0),
    [IsFinish] INT NULL DEFAULT (0),
    [IsInternal] INT NULL DEFAULT (0),
    [IsOrder] INT NULL DEFAULT (0),
    [IsPending] INT NULL DEFAULT (0),
    [IsReady] INT NULL DEFAULT (0),
    [IsStop] INT NULL DEFAULT (0),
    [LTotal] FLOAT NULL DEFAULT (0),
    [MatTransID] INT NULL DEFAULT (0),
    [MatTransTg] INT NULL DEFAULT (0),
    [MTotal] FLOAT NULL DEFAULT (0),
    [MyNum] INT NULL DEFAULT (0),
    [MyVersion] NVARCHAR(250) NULL,
    [Note] NVARCHAR(250) NULL,
    [ODate1] DATETIME NULL,
    [ODate2] DATETIME NULL,
    [ODoc] NVARCHAR(250) NULL,
    [OID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ONum] NVARCHAR(250) NULL,
    [OType] INT NULL DEFAULT (0),
    [Phone] NVARCHAR(250) NULL,
    [ProjID] INT NULL DEFAULT (0),
    [PropID] INT NULL DEFAULT (0),
    [SessionID] INT NULL DEFAULT (0),
    [SName] NVARCHAR(250) NULL,
    [Tag] NVARCHAR(250) NULL,
    [Total] FLOAT NULL DEFAULT (0),
    [TotQuant] FLOAT NULL DEFAULT (0),
    [Totweight] FLOAT NULL DEFAULT (0),
    [Tp] INT NULL DEFAULT (0),
    [TUserID] INT NULL DEFAULT (0)
);
GO

-- Lines of sale orders.
CREATE TABLE [dbo].[tblOrderTaf] (
    [Acc2] INT NULL DEFAULT (0),
    [Acc3] INT NULL DEFAULT (0),
    [ClassTax] INT NULL DEFAULT (0),
    [Cn] NVARCHAR(250) NULL,
    [CostAcc] INT NULL DEFAULT (0),
    [CostPrice] FLOAT NULL DEFAULT (0),
    [CPrice] FLOAT NULL DEFAULT (0),
    [Cu] FLOAT NULL DEFAULT (0),
    [Dis2] FLOAT NULL DEFAULT (0),
    [Height] FLOAT NULL DEFAULT (0),
    [Length] FLOAT NULL DEFAULT (0),
    [LnGuid] UNIQUEIDENTIFIER NULL,
    [LPrice] FLOAT NULL DEFAULT (0),
    [MatAcc] INT NULL DEFAULT (0),
    [MatG] INT NULL DEFAULT (0),
    [MatOp] INT NULL DEFAULT (0),
    [MID] INT NULL DEFAULT (0),
    [MPrice] FLOAT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    [ODate] DATETIME NULL,
    [OGUID] UNIQUEIDENTIFIER NULL,
    [OID] INT NULL DEFAULT (0),
    [OOid] NVARCHAR(250) NULL,
    [Opt1] INT NULL DEFAULT (0),
    [Opt2] INT NULL DEFAULT (0),
    [Ord] INT NULL DEFAULT (0),
    [OTID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Per2] FLOAT NULL DEFAULT (0),
    [Per3] FLOAT NULL DEFAULT (0),
    [PlanAcc] INT NULL DEFAULT (0),
    [Price] FLOAT NULL DEFAULT (0),
    [PrnReport] INT NULL DEFAULT (0),
    [Quant1] FLOAT NULL DEFAULT (0),
    [Quant2] FLOAT NULL DEFAULT (0),
    [Quant3] FLOAT NULL DEFAULT (0),
    [Rdate] DATETIME NULL,
    [Rem2] FLOAT NULL DEFAULT (0),
    [Rem3] FLOAT NULL DEFAULT (0),
    [SerialJSON] NVARCHAR(MAX) NULL,
    [SerialRow] INT NULL DEFAULT (0),
    [SubCode] NVARCHAR(250) NULL,
    [Sz] NVARCHAR(250) NULL,
    [Tag] NVARCHAR(250) NULL,
    [TaxRateLn] FLOAT NULL DEFAULT (0),
    [UID] INT NULL DEFAULT (0),
    [Vol2] FLOAT NULL DEFAULT (0),
    [Vol3] FLOAT NULL DEFAULT (0),
    [Volume] FLOAT NULL DEFAULT (0),
    [Weight] FLOAT NULL DEFAULT (0),
    [WeightPrice] FLOAT NULL DEFAULT (0),
    [WID] INT NULL DEFAULT (0),
    [Width] FLOAT NULL DEFAULT (0)
);
GO

CREATE TABLE [dbo].[tblPaymentClass] (
    [DiscRate] FLOAT NULL DEFAULT (0),
    [DueDays] INT NULL DEFAULT (0),
    [ID] INT NOT NULL DEFAULT (0),
    [PBalRequired] INT NULL DEFAULT (0),
    [tax1P] FLOAT NULL DEFAULT (0),
    [tax2P] FLOAT NULL DEFAULT (0),
    [tax1] INT NULL DEFAULT (0),
    [tax2] INT NULL DEFAULT (0),
    CONSTRAINT [PK_tblPaymentClass] PRIMARY KEY ([ID])
);
GO

-- Point-of-sale sessions of a user.
CREATE TABLE [dbo].[tblPOSsession] (
    [ANa] NVARCHAR(250) NULL,
    [IsFinished] INT NULL DEFAULT (0),
    [IsOpen] INT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    [PropID] INT NULL DEFAULT (0),
    [sDate] DATETIME NULL,
    [SID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Uid] INT NULL DEFAULT (0)
);
GO

CREATE TABLE [dbo].[tblproJarchsLastUpdated] (
    [lastupdated] DATETIME NULL
);
GO

CREATE TABLE [dbo].[tblPropDelivery] (
    [Ana] NVARCHAR(250) NULL,
    [Ena] NVARCHAR(250) NULL,
    [prid] INT NULL DEFAULT (0),
    [Tp] INT NULL DEFAULT (0),
    [zprid] INT NOT NULL DEFAULT (0),
    CONSTRAINT [PK_tblPropDelivery] PRIMARY KEY ([zprid])
);
GO

CREATE TABLE [dbo].[tblPropEntry] (
    [AIDadd] INT NULL DEFAULT (0),
    [AIDbox] INT NULL DEFAULT (0),
    [AIDcost] INT NULL DEFAULT (0),
    [AIDdis] INT NULL DEFAULT (0),
    [AIDEx] INT NULL DEFAULT (0),
    [AIDExCom] INT NULL DEFAULT (0),
    [Ana] NVARCHAR(250) NULL,
    [Book] NVARCHAR(250) NULL,
    [BranchID] INT NULL DEFAULT (0),
    [CID] INT NULL DEFAULT (0),
    [Ena] NVARCHAR(250) NULL,
    [Fld1] NVARCHAR(250) NULL,
    [Fld2] NVARCHAR(250) NULL,
    [Fnum] INT NULL DEFAULT (0),
    [IsMain] SMALLINT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    [Opt1] INT NULL DEFAULT (0),
    [Opt2] INT NULL DEFAULT (0),
    [Ord] INT NULL DEFAULT (0),
    [prid] INT NULL DEFAULT (0),
    [PrnFooter] NVARCHAR(250) NULL,
    [PrnHeader] NVARCHAR(250) NULL,
    [PRnum] INT NULL DEFAULT (0),
    [ProjID] INT NULL DEFAULT (0),
    [rptFile] NVARCHAR(250) NULL,
    [SANa] NVARCHAR(250) NULL,
    [SENa] NVARCHAR(250) NULL,
    [Tp] INT NULL DEFAULT (0),
    [UserID] INT NULL DEFAULT (0),
    [ZPRID] INT NOT NULL DEFAULT (0),
    CONSTRAINT [PK_tblPropEntry] PRIMARY KEY ([ZPRID])
);
GO

CREATE TABLE [dbo].[tblPropInvoice] (
    [AccDes] NVARCHAR(250) NULL,
    [AIDadd] INT NULL DEFAULT (0),
    [AIDBank] INT NULL DEFAULT (0),
    [AIDbox] INT NULL DEFAULT (0),
    [AIDcomp] INT NULL DEFAULT (0),
    [AIDcost] INT NULL DEFAULT (0),
    [AIDdis] INT NULL DEFAULT (0),
    [AIDinv] INT NULL DEFAULT (0),
    [AIDmat] INT NULL DEFAULT (0),
    [AIDpay] INT NULL DEFAULT (0),
    [AIDpurchase] INT NULL DEFAULT (0),
    [AIDsale] INT NULL DEFAULT (0),
    [AIDsuq] INT NULL DEFAULT (0),
    [AIDtax] INT NULL DEFAULT (0),
    [AIDTaxLn] INT NULL DEFAULT (0),
    [AIDVisa] INT NULL DEFAULT (0),
    [Ana] NVARCHAR(250) NULL,
    [BCM] INT NULL DEFAULT (0),
    [Book] NVARCHAR(250) NULL,
    [BranchID] INT NULL DEFAULT (0),
    [BranchIdF] INT NULL DEFAULT (0),
    [ChkPropID] INT NULL DEFAULT (0),
    [CID] INT NULL DEFAULT (0),
    [DName] NVARCHAR(250) NULL,
    [Ena] NVARCHAR(250) NULL,
    [Fnum] INT NULL DEFAULT (0),
    [HowBill] INT NULL DEFAULT (0),
    [IsInv] INT NULL DEFAULT (0),
    [MatAcc1] INT NULL DEFAULT (0),
    [MatAcc2] INT NULL DEFAULT (0),
    [MatAcc3] INT NULL DEFAULT (0),
    [MatAcc4] INT NULL DEFAULT (0),
    [MatAcc5] INT NULL DEFAULT (0),
    [MatAcc6] INT NULL DEFAULT (0),
    [MaxDis] FLOAT NULL DEFAULT (0),
    [MinVal] FLOAT NULL DEFAULT (0),
    [Opt1] INT NULL DEFAULT (0),
    [Opt2] INT NULL DEFAULT (0),
    [Opt3] INT NULL DEFAULT (0),
    [Opt4] INT NULL DEFAULT (0),
    [Opt5] INT NULL DEFAULT (0),
    [Opt6] INT NULL DEFAULT (0),
    [Opt7] INT NULL DEFAULT (0),
    [Opt8] INT NULL DEFAULT (0),
    [Opt9] INT NULL DEFAULT (0),
    [Payment_Class] INT NULL DEFAULT (0),
    [PComp] INT NULL DEFAULT (0),
    [PPrice3] FLOAT NULL DEFAULT (0),
    [Price] FLOAT NULL DEFAULT (0),
    [prid] INT NULL DEFAULT (0),
    [PrnFooter] NVARCHAR(250) NULL,
    [PrnHeader] NVARCHAR(250) NULL,
    [PRnum] INT NULL DEFAULT (0),
    [ProjID] INT NULL DEFAULT (0),
    [PSuq] INT NULL DEFAULT (0),
    [rptFile] NVARCHAR(250) NULL,
    [rptFile2] NVARCHAR(250) NULL,
    [rptFile3] NVARCHAR(250) NULL,
    [rptFile4] NVARCHAR(250) NULL,
    [rptFile5] NVARCHAR(250) NULL,
    [rptFile6] NVARCHAR(250) NULL,
    [rptFile7] NVARCHAR(250) NULL,
    [SANa] NVARCHAR(250) NULL,
    [SENa] NVARCHAR(250) NULL,
    [Short1] NVARCHAR(250) NULL,
    [Short2] NVARCHAR(250) NULL,
    [SName] NVARCHAR(250) NULL,
    [TaxID] INT NULL DEFAULT (0),
    [TaxRate] FLOAT NULL DEFAULT (0),
    [ToUser] INT NULL DEFAULT (0),
    [Tp] INT NULL DEFAULT (0),
    [Trust] INT NULL DEFAULT (0),
    [UserID] INT NULL DEFAULT (0),
    [VComp] INT NULL DEFAULT (0),
    [VSuq] INT NULL DEFAULT (0),
    [WID] INT NULL DEFAULT (0),
    [WithTax] INT NULL DEFAULT (0),
    [ZPRID] INT NOT NULL DEFAULT (0),
    CONSTRAINT [PK_tblPropInvoice] PRIMARY KEY ([ZPRID])
);
GO

CREATE TABLE [dbo].[tblPropOrders] (
    [Ana] NVARCHAR(250) NULL,
    [Ena] NVARCHAR(250) NULL,
    [Book] NVARCHAR(250) NULL,
    [BranchID] INT NULL DEFAULT (0),
    [CID] INT NULL DEFAULT (0),
    [WID] INT NULL DEFAULT (0),
    [Opt1] INT NULL DEFAULT (0),
    [Opt2] INT NULL DEFAULT (0),
    [Opt3] INT NULL DEFAULT (0),
    [prid] INT NULL DEFAULT (0),
    [Tp] INT NULL DEFAULT (0),
    [zprid] INT NOT NULL DEFAULT (0),
    CONSTRAINT [PK_tblPropOrders] PRIMARY KEY ([zprid])
);
GO

CREATE TABLE [dbo].[tblReportOfflineDetail] (
    [ReportOfflineId] UNIQUEIDENTIFIER NULL,
    [ColHeader] NVARCHAR(250) NULL,
    [ColName] NVARCHAR(250) NULL
);
GO

CREATE TABLE [dbo].[tblReportsOffline] (
    [ANa] NVARCHAR(250) NULL,
    [ENa] NVARCHAR(250) NULL,
    [Footer1] NVARCHAR(250) NULL,
    [Footer2] NVARCHAR(250) NULL,
    [Footer3] NVARCHAR(250) NULL,
    [FooterHi] INT NULL DEFAULT (0),
    [HeaderHi] INT NULL DEFAULT (0),
    [ID] UNIQUEIDENTIFIER NOT NULL,
    [LHead1] NVARCHAR(250) NULL,
    [MHead1] NVARCHAR(250) NULL,
    [ReportFooter] NVARCHAR(MAX) NULL,
    [ReportHeader] NVARCHAR(MAX) NULL,
    [RHead1] NVARCHAR(250) NULL,
    [Rid] INT NULL DEFAULT (0),
    [Rpt_Options1] NVARCHAR(MAX) NULL,
    CONSTRAINT [PK_tblReportsOffline] PRIMARY KEY ([ID])
);
GO

-- Sale invoices and returns.
CREATE TABLE [dbo].[tblSaleInvoice] (
    [AIDBank] INT NULL DEFAULT (0),
    [AIDcredit] INT NULL DEFAULT (0),
    [AIDdebt] INT NULL DEFAULT (0),
    [AIDdis] INT NULL DEFAULT (0),
    [AIDsnd] INT NULL DEFAULT (0),
    [AIDtax] INT NULL DEFAULT (0),
    [AIDVisa] INT NULL DEFAULT (0),
    [ApiCode] NVARCHAR(250) NULL,
    [ApiNumber] NVARCHAR(250) NULL,
    [Book] NVARCHAR(250) NULL,
    [BranchID] INT NULL DEFAULT (0),
    [Card] NVARCHAR(250) NULL,
    [CID] INT NULL DEFAULT (0),
    [CSAid] NVARCHAR(250) NULL,
    [DelegateID] INT NULL DEFAULT (0),
    [Dis] FLOAT NULL DEFAULT (0),
    [Dis2] FLOAT NULL DEFAULT (0),
    [DRem] NVARCHAR(250) NULL,
    [DRNoteID] INT NULL DEFAULT (0),
    [DState] INT NULL DEFAULT (0),
    [DueDate] DATETIME NULL,
    [EditCnt] INT NULL DEFAULT (0),
    [FUserID] INT NULL DEFAULT (0),
    [GID] INT NULL DEFAULT (0),
    [Guid] UNIQUEIDENTIFIER NULL,
    [HowBill] INT NULL DEFAULT (0),
    [IDate] DATETIME NULL,
    [Idoc] NVARCHAR(250) NULL,
    [IID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [InsuranceCompany] NVARCHAR(250) NULL,
    [InsuranceDis] FLOAT NULL DEFAULT (0),
    [InsuranceID] NVARCHAR(250) NULL,
    [InsuranceTxt] NVARCHAR(250) NULL,
    [INum] NVARCHAR(250) NULL,
    [IsClose] INT NULL DEFAULT (0),
    [IsDelete] INT NULL DEFAULT (0),
    [IsInOut] INT NULL DEFAULT (0),
    [IsPending] INT NULL DEFAULT (0),
    [IsPost] INT NULL DEFAULT (0),
    [Itime] DATETIME NULL,
    [IType] INT NULL DEFAULT (0),
    [LTotal] FLOAT NULL DEFAULT (0),
    [MatCnt] INT NULL DEFAULT (0),
    [MatTotal] FLOAT NULL DEFAULT (0),
    [MobileNum] NVARCHAR(250) NULL,
    [Mtotal] FLOAT NULL DEFAULT (0),
    [MyNum] INT NULL DEFAULT (0),
    [MyVersion] NVARCHAR(250) NULL,
    [NoEntry] INT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    [OrderID] INT NULL DEFAULT (0),
    [Payment] FLOAT NULL DEFAULT (0),
    [Pos_Bank] FLOAT NULL DEFAULT (0),
    [Pos_Bonus] FLOAT NULL DEFAULT (0),
    [Pos_Payment] FLOAT NULL DEFAULT (0),
    [Pos_Returned] FLOAT NULL DEFAULT (0),
    [Pos_Visa] FLOAT NULL DEFAULT (0),
    [PrintCnt] INT NULL DEFAULT (0),
    [Profit] FLOAT NULL DEFAULT (0),
    [ProjID] INT NULL DEFAULT (0),
    [PropID] INT NULL DEFAULT (0),
    [PubNum] INT NULL DEFAULT (0),
    [QrCode64] NVARCHAR(MAX) NULL,
    [Rate] FLOAT NULL DEFAULT (0),
    [RetInv_ID] INT NULL DEFAULT (0),
    [SessionID] INT NULL DEFAULT (0),
    [SubNum] INT NULL DEFAULT (0),
    [Tag] NVARCHAR(250) NULL,
    [TaxID] INT NULL DEFAULT (0),
    [TaxLtotal] FLOAT NULL DEFAULT (0),
    [TaxMtotal] FLOAT NULL DEFAULT (0),
    [TaxRate] FLOAT NULL DEFAULT (0),
    [TaxTotal] FLOAT NULL DEFAULT (0),
    [Total] FLOAT NULL DEFAULT (0),
    [TUserID] INT NULL DEFAULT (0),
    [UserName] NVARCHAR(250) NULL,
    [VatBuildAddNo] NVARCHAR(250) NULL,
    [VatBuildNo] NVARCHAR(250) NULL,
    [VatCityName] NVARCHAR(250) NULL,
    [VatCRN] NVARCHAR(250) NULL,
    [VatDistrictName] NVARCHAR(250) NULL,
    [VatIdentityNumber] NVARCHAR(250) NULL,
    [VatPoBox] NVARCHAR(250) NULL,
    [VatStreetName] NVARCHAR(250) NULL
);
GO

CREATE TABLE [dbo].[tblSalesMan] (
    [AreaID] INT NULL DEFAULT (0),
    [SID] INT NOT NULL DEFAULT (0),
    CONSTRAINT [PK_tblSalesMan] PRIMARY KEY ([SID])
);
GO

CREATE TABLE [dbo].[tblSettings] (
    [last_update] DATETIME NULL,
    [UpdatePostedJournals] INT NULL DEFAULT (0),
    [Version] NVARCHAR(250) NULL,
    [RouteNo] INT NULL DEFAULT (0)
);
GO

-- Stores (warehouses).
CREATE TABLE [dbo].[tblStocks] (
    [Aid] INT NULL DEFAULT (0),
    [ANa] NVARCHAR(250) NULL,
    [BranchID] INT NULL DEFAULT (0),
    [ENa] NVARCHAR(250) NULL,
    [IsMain] SMALLINT NULL DEFAULT (0),
    [IsStock] INT NULL DEFAULT (0),
    [Lic] INT NULL DEFAULT (0),
    [PWID] INT NULL DEFAULT (0),
    [StockAcc] INT NULL DEFAULT (0),
    [UserID] INT NULL DEFAULT (0),
    [Wid] INT NOT NULL DEFAULT (0),
    [WNo] NVARCHAR(250) NULL,
    CONSTRAINT [PK_tblStocks] PRIMARY KEY ([Wid])
);
GO

-- Receipt (PType 7) and payment (PType 8) vouchers.
CREATE TABLE [dbo].[tblTakePayment] (
    [AID181] INT NULL DEFAULT (0),
    [AIDdis] INT NULL DEFAULT (0),
    [Book] NVARCHAR(250) NULL,
    [BranchId] INT NULL DEFAULT (0),
    [CID] INT NULL DEFAULT (0),
    [Dis] FLOAT NULL DEFAULT (0),
    [DRem] NVARCHAR(250) NULL,
    [DState] INT NULL DEFAULT (0),
    [FUserID] INT NULL DEFAULT (0),
    [GUID] UNIQUEIDENTIFIER NULL,
    [IsDelete] INT NULL DEFAULT (0),
    [IsPost] INT NULL DEFAULT (0),
    [Lic] INT NULL DEFAULT (0),
    [Ltotal] FLOAT NULL DEFAULT (0),
    [Mtotal] FLOAT NULL DEFAULT (0),
    [MyNum] INT NULL DEFAULT (0),
    [MyVersion] NVARCHAR(250) NULL,
    [Note] NVARCHAR(250) NULL,
    [Pdate] DATETIME NULL,
    [Pdoc] NVARCHAR(250) NULL,
    [PID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Pnum] NVARCHAR(250) NULL,
    [ProjID] INT NULL DEFAULT (0),
    [PropID] INT NULL DEFAULT (0),
    [PType] INT NULL DEFAULT (0),
    [SessionID] INT NULL DEFAULT (0),
    [Total] FLOAT NULL DEFAULT (0),
    [TUserID] INT NULL DEFAULT (0),
    [IsPending] INT NULL DEFAULT (0),
    [PrintCnt] INT NULL DEFAULT (0)
);
GO

CREATE TABLE [dbo].[tblTakePaySnd] (
    [Note] NVARCHAR(250) NULL,
    [SID] INT NOT NULL DEFAULT (0),
    CONSTRAINT [PK_tblTakePaySnd] PRIMARY KEY ([SID])
);
GO

-- General ledger lines.
CREATE TABLE [dbo].[tblTeacher] (
    [AID] INT NULL DEFAULT (0),
    [AIDCredit] INT NULL DEFAULT (0),
    [BranchID] INT NULL DEFAULT (0),
    [Gid] INT NULL DEFAULT (0),
    [Lic] INT NULL DEFAULT (0),
    [Ltotal] FLOAT NULL DEFAULT (0),
    [MNo] NVARCHAR(250) NULL,
    [Mnum] NVARCHAR(250) NULL,
    [Mtotal] FLOAT NULL DEFAULT (0),
    [Mtype] INT NULL DEFAULT (0),
    [MyNum] INT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    [PlanID] INT NULL DEFAULT (0),
    [ProjID] INT NULL DEFAULT (0),
    [PropID] INT NULL DEFAULT (0),
    [Tdate] DATETIME NULL,
    [TDoc] NVARCHAR(250) NULL,
    [TOrd] INT NULL DEFAULT (0),
    [Total] FLOAT NULL DEFAULT (0),
    [Ttype] INT NULL DEFAULT (0)
);
GO

-- Units of measure.
CREATE TABLE [dbo].[tblUnits] (
    [ANa] NVARCHAR(250) NULL,
    [ENa] NVARCHAR(250) NULL,
    [UID] INT NOT NULL DEFAULT (0),
    [UNo] NVARCHAR(250) NULL,
    CONSTRAINT [PK_tblUnits] PRIMARY KEY ([UID])
);
GO

CREATE TABLE [dbo].[tblUploadInfo] (
    [ID] INT NULL DEFAULT (0),
    [TheTime] DATETIME NULL
);
GO

-- The accounts each user may work with.
CREATE TABLE [dbo].[tblUsersAccounts] (
    [UAID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UID] INT NULL DEFAULT (0),
    [AID] INT NULL DEFAULT (0),
    [AType] INT NULL DEFAULT (0),
    [Ord] INT NULL DEFAULT (0)
);
GO

-- The permissions of each user.
CREATE TABLE [dbo].[tblUsersPermission] (
    [PUID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UID] INT NULL DEFAULT (0),
    [TID] INT NULL DEFAULT (0),
    [Opt] INT NULL DEFAULT (0),
    [PType] INT NULL DEFAULT (0)
);
GO

-- Users of the app.
CREATE TABLE [dbo].[tblUsers] (
    [Aid] INT NULL DEFAULT (0),
    [ANa] NVARCHAR(250) NULL,
    [BranchID] INT NULL DEFAULT (0),
    [Email] NVARCHAR(250) NULL,
    [ENa] NVARCHAR(250) NULL,
    [ExpDate] DATETIME NULL,
    [ID] INT NULL DEFAULT (0),
    [IsMain] SMALLINT NULL DEFAULT (0),
    [Opt1] INT NULL DEFAULT (0),
    [Opt2] INT NULL DEFAULT (0),
    [Opt3] INT NULL DEFAULT (0),
    [Opt4] INT NULL DEFAULT (0),
    [Password] NVARCHAR(250) NULL,
    [Phone] NVARCHAR(250) NULL,
    [PropDelegateID] INT NULL DEFAULT (0),
    [PropRequist] INT NULL DEFAULT (0),
    [PropStock] INT NULL DEFAULT (0),
    [UID] INT NOT NULL DEFAULT (0),
    [Opt5] INT NULL DEFAULT (0),
    [PropSaleID] INT NULL DEFAULT (0),
    [PropSaleRetID] INT NULL DEFAULT (0),
    [PropSaleOrderID] INT NULL DEFAULT (0),
    [PropReceiveID] INT NULL DEFAULT (0),
    [PropPaymentID] INT NULL DEFAULT (0),
    [PropTransID] INT NULL DEFAULT (0),
    [PropWork] INT NULL DEFAULT (0),
    [ClientDistance] NVARCHAR(250) NULL,
    CONSTRAINT [PK_tblUsers] PRIMARY KEY ([UID])
);
GO

CREATE TABLE [dbo].[tblXCenter] (
    [ANa] NVARCHAR(250) NULL,
    [Category] NVARCHAR(250) NULL,
    [Code] NVARCHAR(250) NULL,
    [ColorID] INT NULL DEFAULT (0),
    [ENa] NVARCHAR(250) NULL,
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [IID] INT NULL DEFAULT (0),
    [iLocationID] INT NULL DEFAULT (0),
    [IsDelete] INT NULL DEFAULT (0),
    [IType] INT NULL DEFAULT (0),
    [Lic] INT NULL DEFAULT (0),
    [Mid] INT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    [Number] NVARCHAR(250) NULL,
    [Opt] INT NULL DEFAULT (0),
    [Quant] FLOAT NULL DEFAULT (0),
    [SizeID] INT NULL DEFAULT (0),
    [Tag] NVARCHAR(250) NULL,
    [Type] INT NULL DEFAULT (0),
    [vDate] DATETIME NULL,
    [WID] INT NULL DEFAULT (0),
    [WID2] INT NULL DEFAULT (0),
    [XCenter] NVARCHAR(250) NULL,
    [Date] DATETIME NULL
);
GO

CREATE TABLE [dbo].[tblXCenterDetails] (
    [ANa] NVARCHAR(250) NULL,
    [Code] NVARCHAR(250) NULL,
    [ENa] NVARCHAR(250) NULL,
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Lic] INT NULL DEFAULT (0),
    [Note] NVARCHAR(250) NULL,
    [Number] NVARCHAR(250) NULL,
    [Qty] FLOAT NULL DEFAULT (0),
    [Tag] NVARCHAR(250) NULL,
    [XId] INT NULL DEFAULT (0)
);
GO
-- Invoices as the balance functions see them: one row per sale invoice.
CREATE VIEW [dbo].[tblInvPrinV]
AS
SELECT i.[IID] AS [IPID],
       CASE WHEN ISNULL(i.[IsPending], 0) = 0 THEN 1 ELSE 0 END AS [IsApproved],
       ISNULL(i.[IsPost], 0) AS [IsSaved],
       ISNULL(i.[IsDelete], 0) AS [Opt2]
FROM [dbo].[tblSaleInvoice] i;
GO

-- Open invoice amounts of a customer up to a date (@CID is the 7th argument, @ToDate the 4th).
-- The other arguments are filters this database does not use; they are accepted as the callers send them.
CREATE FUNCTION [dbo].[Fn_GetInvPData] (@Kind INT, @Opt2 INT, @Opt3 INT, @ToDate DATETIME, @Opt5 INT, @Opt6 INT, @CID INT,
    @Opt8 INT, @Opt9 INT, @Opt10 INT, @Opt11 INT, @Opt12 INT, @Opt13 INT, @Opt14 INT, @Opt15 INT, @Opt16 INT,
    @Opt17 INT, @Opt18 INT, @Opt19 INT, @Opt20 INT, @Opt21 INT, @Opt22 INT)
RETURNS TABLE
AS
RETURN (
    SELECT i.[IID] AS [IPID],
           ISNULL(i.[IsPost], 0) AS [IsSaved],
           ISNULL(i.[Total], 0) AS [InvValue],
           0.0 AS [DiscValue],
           0.0 AS [TaxValue],
           0.0 AS [TaxValue2],
           ISNULL(i.[Payment], 0) AS [PaidValue],
           i.[IDate] AS [Ddate]
    FROM [dbo].[tblSaleInvoice] i
    WHERE i.[CID] = @CID AND ISNULL(i.[IsDelete], 0) = 0 AND i.[IDate] <= @ToDate
);
GO

-- 1 when the user may see the customer: a main user sees all; otherwise the customer's account must be
-- in the user's delegate workflow, unless no workflow is kept at all.
CREATE FUNCTION [dbo].[UserHasCustomerPerm] (@UserId INT, @CID INT)
RETURNS INT
AS
BEGIN
    RETURN (CASE
        WHEN EXISTS (SELECT 1 FROM [dbo].[tblUsers] u WHERE u.[UID] = @UserId AND u.[IsMain] = 1) THEN 1
        WHEN NOT EXISTS (SELECT 1 FROM [dbo].[tblDelegateWorkflow]) THEN 1
        WHEN EXISTS (SELECT 1 FROM [dbo].[tblDelegateWorkflow] w
                     INNER JOIN [dbo].[tblUsers] u ON u.[PropDelegateID] = w.[Did]
                     INNER JOIN [dbo].[tblCus] c ON c.[Aid] = w.[Aid]
                     WHERE u.[UID] = @UserId AND c.[CID] = @CID) THEN 1
        ELSE 0 END)
END
GO
