/*
 * Loads one sale invoice by its GUID from a SQL Server database, together with its line items.
 * Connection settings come from Xamarin.Essentials Preferences and are passed through
 * clsDbase.GetConnectionData. The code then builds a connection string and opens it with
 * clsDbase.Db_Connect, and it only queries when the shared clsModule.DB_SQLConn reports Open. A
 * matching header row fills a VisInvoiceInfo and sets a local flag, and that flag gates a second
 * query whose rows become VisMatMoves in Invoice.Details. Any exception shows an alert on the main
 * page and returns the invoice as filled up to that point.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace lanreTor.ServicesDB
{
	public partial class VisDatabase : IVisDatabase
	{
		/// <summary>
		/// Never returns null: when no row matches, the connection is not open, or an error occurs,
		/// the caller gets a VisInvoiceInfo with whatever fields were set so far, and Details is
		/// assigned only when a header row was found.
		/// </summary>
		public async Task<VisInvoiceInfo> GetInvoiceGuidAsync(Guid gid)
		{
			string SqlConn = "";
			bool isOkLocal = false;
			string vSrv = "";
			string pSrv = "";
			string uSrv = "";
			string passSrv = "";
			// IID and IType are read from the header row and reused as the only filters of the
			// line-item query, so that query depends on them being set first.
			int IID = 0, IType = 0;
			VisInvoiceInfo Invoice = new VisInvoiceInfo();
			// Each setting defaults to an empty string when missing, which leaves an empty value
			// after its key in the connection string rather than dropping the key.
			vSrv = Preferences.Get("visServerName", "");
			pSrv = Preferences.Get("visServerDataName", "");
			uSrv = Preferences.Get("visSqlName", "");
			passSrv = Preferences.Get("visSqlPassword", "");
			string Integrated = "";

			// Only the stored text "1" turns this on; it then adds ";Integrated Security=True" at
			// the end of the string, while the User Id and Password keys are still written.
			Integrated = Preferences.Get("visIntSecurity", "0") == "1" ? ";" + "Integrated Security=True" : "";

			try
			{
				// Server, user and password go in by ref, so whatever GetConnectionData leaves in
				// them is what the connection string uses; the catalog name pSrv is not passed and
				// always comes straight from Preferences.
				clsDbase.GetConnectionData(ref vSrv, ref uSrv, ref passSrv);
				// For example, server "srv", catalog "db", user "u", password "p" and a timeout of
				// 30 give "Data Source=srv;Initial Catalog = db;User Id =u;Password =p;Connection
				// Timeout=30", with the integrated-security part appended last when enabled.
				SqlConn = "Data Source=" + vSrv + ";" + "Initial Catalog = " + pSrv + ";" + "User Id =" + uSrv + ";" + "Password =" + passSrv + ";" + "Connection Timeout=" + GetTimeOut().ToString() + Integrated;

				// Db_Connect works on the shared clsModule.DB_SQLConn that the next line checks,
				// and this method never closes that connection.
				clsDbase.Db_Connect(SqlConn);

				// If the connection is not open, no query runs and no alert is shown; the freshly
				// constructed invoice is returned as is.
				if (clsModule.DB_SQLConn.State == ConnectionState.Open)
				{
					string Sql = "";
					// A Guid's text holds only hex digits and dashes, so it stays inside the SQL
					// string literal.
					Sql = string.Format("Select * from tblSaleInvoice Where GUID='{0}'", gid);
					// GetData receives the connection string rather than the shared connection
					// object and hands back a DataTable.
					System.Data.DataTable dt = clsDbase.GetData(SqlConn, Sql);
					// A null table or zero rows leaves isOkLocal false, so the line-item query is
					// skipped; when several rows match, only the first is used.
					if (dt != null && dt.Rows.Count >= 1)
					{
						// Kept in locals because the detail query below is built from them; the
						// same values are also copied into the invoice a few lines down.
						IID = clsDbase.ToInt32(dt.Rows[0]["IID"]);
						IType = clsDbase.ToInt32(dt.Rows[0]["Itype"]);
						Invoice.GetGUID = clsDbase.ToGuid(dt.Rows[0]["GUID"]);
						Invoice.GetIID = clsDbase.ToInt32(dt.Rows[0]["IID"]);
						Invoice.GetINum = Convert.ToString(dt.Rows[0]["Inum"]);
						Invoice.GetPubNum = clsDbase.ToInt32(dt.Rows[0]["PubNum"]);
						Invoice.GetPubNum = Convert.ToInt32(dt.Rows[0]["PubNum"]);
						// Text columns tested for DBNull become "" and numeric ones become 0;
						// columns read without that test rely on the clsDbase helpers or Convert.
						Invoice.GetIDoc = (dt.Rows[0]["Idoc"] is DBNull) ? "" : dt.Rows[0]["Idoc"].ToString();
						// Convert.ToDateTime throws InvalidCastException on DBNull, so a null
						// Idate sends control to the catch and returns the partly filled invoice.
						Invoice.GetIDate = Convert.ToDateTime(dt.Rows[0]["Idate"]);
						// An empty Itime falls back to the current local time as a short time
						// string, for example "14:05" in a 24-hour culture.
						if (clsDbase.ToString(dt.Rows[0]["Itime"]) == "")
						{
							Invoice.GetC_Time = Convert.ToDateTime(DateTime.Now).ToShortTimeString();
						}
						else
						{
							Invoice.GetC_Time = clsDbase.ToString(dt.Rows[0]["Itime"]);
						}
						Invoice.GetTotal = clsDbase.ToDouble(dt.Rows[0]["Total"]);
						Invoice.GetLTotal = clsDbase.ToDouble(dt.Rows[0]["Ltotal"]);
						Invoice.GetMTotal = clsDbase.ToDouble(dt.Rows[0]["Mtotal"]);
						Invoice.GetCID = clsDbase.ToInt32(dt.Rows[0]["CID"]);
						Invoice.GetIsDel = Convert.ToBoolean(dt.Rows[0]["IsDelete"]);
						Invoice.GetIsPost = Convert.ToBoolean(dt.Rows[0]["IsPost"]);
						Invoice.GetBook = Convert.ToString(dt.Rows[0]["Book"]);
						Invoice.GetIType = clsDbase.ToInt32(dt.Rows[0]["Itype"]);
						Invoice.GetDebt = clsDbase.ToInt32(dt.Rows[0]["AIDDebt"]);
						Invoice.GetCredit = clsDbase.ToInt32(dt.Rows[0]["AIDCredit"]);
						Invoice.GetAccDis = clsDbase.ToInt32(dt.Rows[0]["AIDdis"]);
						Invoice.GetTaxID = clsDbase.ToInt32(dt.Rows[0]["AIDtax"]);
						Invoice.GetDis = clsDbase.ToDouble(dt.Rows[0]["Dis"]);
						Invoice.GetTotDis2 = (dt.Rows[0]["Dis2"] is DBNull) ? 0 : clsDbase.ToDouble(dt.Rows[0]["Dis2"]);
						Invoice.GetHowBill = clsDbase.ToInt32(dt.Rows[0]["HowBill"]);
						Invoice.GetMatTotal = clsDbase.ToDouble(dt.Rows[0]["MatTotal"]);
						Invoice.GetMatCnt = clsDbase.ToInt32(dt.Rows[0]["MatCnt"]);
						Invoice.GetRate = clsDbase.ToDouble(dt.Rows[0]["Rate"]);
						Invoice.GetProfit = clsDbase.ToDouble(dt.Rows[0]["Profit"]);
						Invoice.GetSnd = clsDbase.ToInt32(dt.Rows[0]["AIDsnd"]);
						Invoice.GetOrderID = clsDbase.ToInt32(dt.Rows[0]["OrderID"]);
						Invoice.GetDRNoteID = clsDbase.ToInt32(dt.Rows[0]["DRNoteID"]);
						Invoice.GetTaxTotal = clsDbase.ToDouble(dt.Rows[0]["TaxTotal"]);
						Invoice.GetTaxLtotal = clsDbase.ToDouble(dt.Rows[0]["TaxLtotal"]);
						Invoice.GetTaxMtotal = clsDbase.ToDouble(dt.Rows[0]["TaxMtotal"]);
						Invoice.GetTaxRate = clsDbase.ToDouble(dt.Rows[0]["TaxRate"]);
						// GetTax and GetTaxID are both read from the AIDtax column.
						Invoice.GetTax = clsDbase.ToInt32(dt.Rows[0]["AIDtax"]);
						Invoice.GetProjId = clsDbase.ToInt32(dt.Rows[0]["ProjID"]);
						Invoice.GetOrderID = clsDbase.ToInt32(dt.Rows[0]["OrderID"]);
						Invoice.GetDueDate = (dt.Rows[0]["DueDate"] is DBNull) ? "" : Convert.ToString(dt.Rows[0]["DueDate"]);
						Invoice.GetMyNum = clsDbase.ToDouble(dt.Rows[0]["MyNum"]);
						Invoice.GetCard = (dt.Rows[0]["Card"] is DBNull) ? "" : Convert.ToString(dt.Rows[0]["Card"]);
						Invoice.GetNote = (dt.Rows[0]["Note"] is DBNull) ? "" : Convert.ToString(dt.Rows[0]["Note"]);
						Invoice.GetTag = (dt.Rows[0]["Tag"] is DBNull) ? "" : Convert.ToString(dt.Rows[0]["Tag"]);
						Invoice.GetPayment = clsDbase.ToDouble(dt.Rows[0]["Payment"]);
						Invoice.GetPropID = clsDbase.ToInt32(dt.Rows[0]["PropID"]);
						Invoice.GetGID = clsDbase.ToInt32(dt.Rows[0]["GID"]);
						Invoice.GetPrintCnt = (dt.Rows[0]["PrintCnt"] is DBNull) ? 0 : clsDbase.ToInt32(dt.Rows[0]["PrintCnt"]);
						Invoice.GetEditCnt = (dt.Rows[0]["EditCnt"] is DBNull) ? 0 : clsDbase.ToInt32(dt.Rows[0]["EditCnt"]);
						Invoice.GetIsClose = clsDbase.ToInt32(dt.Rows[0]["IsClose"]);
						Invoice.GetBranchID = (dt.Rows[0]["BranchID"] is DBNull) ? 0 : clsDbase.ToInt32(dt.Rows[0]["BranchID"]);
						Invoice.GetNoEntry = (dt.Rows[0]["NoEntry"] is DBNull) ? 0 : clsDbase.ToInt32(dt.Rows[0]["NoEntry"]);
						Invoice.GetFUserID = (dt.Rows[0]["FUserID"] is DBNull) ? 0 : clsDbase.ToInt32(dt.Rows[0]["FUserID"]);
						Invoice.GetTUserID = (dt.Rows[0]["TUserID"] is DBNull) ? 0 : clsDbase.ToInt32(dt.Rows[0]["TUserID"]);
						Invoice.GetDState = (dt.Rows[0]["DState"] is DBNull) ? 0 : clsDbase.ToInt32(dt.Rows[0]["DState"]);
						Invoice.GetDrem = (dt.Rows[0]["DRem"] is DBNull) ? "" : Convert.ToString(dt.Rows[0]["DRem"]);
						Invoice.GetDelegateID = (dt.Rows[0]["DelegateID"] is DBNull) ? 0 : clsDbase.ToInt32(dt.Rows[0]["DelegateID"]);
						Invoice.GetPOS_Payment = (dt.Rows[0]["Pos_Payment"] is DBNull) ? 0 : clsDbase.ToInt32(dt.Rows[0]["Pos_Payment"]);
						Invoice.GetPOS_Returned = (dt.Rows[0]["Pos_Returned"] is DBNull) ? 0 : clsDbase.ToInt32(dt.Rows[0]["Pos_Returned"]);
						Invoice.GetPOS_Visa = (dt.Rows[0]["Pos_Visa"] is DBNull) ? 0 : clsDbase.ToInt32(dt.Rows[0]["Pos_Visa"]);
						Invoice.GetPOS_Banks = (dt.Rows[0]["Pos_Bank"] is DBNull) ? 0 : clsDbase.ToInt32(dt.Rows[0]["Pos_Bank"]);
						Invoice.GetInsuranceID = (dt.Rows[0]["InsuranceID"] is DBNull) ? 0 : clsDbase.ToInt32(dt.Rows[0]["InsuranceID"]);
						Invoice.GetInsuranceDis = (dt.Rows[0]["InsuranceDis"] is DBNull) ? 0 : clsDbase.ToDouble(dt.Rows[0]["InsuranceDis"]);
						Invoice.GetInsuranceTXT = (dt.Rows[0]["InsuranceTxt"] is DBNull) ? "" : Convert.ToString(dt.Rows[0]["InsuranceTxt"]);
						Invoice.GetInsuranceCompany = (dt.Rows[0]["InsuranceCompany"] is DBNull) ? "" : Convert.ToString(dt.Rows[0]["InsuranceCompany"]);
						Invoice.GetCSAID = (dt.Rows[0]["CSAid"] is DBNull) ? 0 : clsDbase.ToInt32(dt.Rows[0]["CSAid"]);
						Invoice.GetIsInOut = clsDbase.ToInt32(dt.Rows[0]["IsInOut"]);
						Invoice.GetSessionID = clsDbase.ToInt32(dt.Rows[0]["SessionID"]);
						Invoice.GetApiCode = (dt.Rows[0]["ApiCode"] is DBNull) ? "" : Convert.ToString(dt.Rows[0]["ApiCode"]);
						Invoice.GetApiNumber = (dt.Rows[0]["ApiNumber"] is DBNull) ? "" : Convert.ToString(dt.Rows[0]["ApiNumber"]);
						Invoice.GetAIDVisa = clsDbase.ToInt32(dt.Rows[0]["AIDVisa"]);
						Invoice.GetAIDBank = clsDbase.ToInt32(dt.Rows[0]["AIDBank"]);
						Invoice.GetIsPending = clsDbase.ToInt32(dt.Rows[0]["IsPending"]);
						// The Vat fields pass through clsDbase.ToString without a DBNull test of
						// their own.
						Invoice.QrCode64 = clsDbase.ToString(dt.Rows[0]["QrCode64"]);
						Invoice.VatPoBox = clsDbase.ToString(dt.Rows[0]["VatPoBox"]);
						Invoice.VatBuildNo = clsDbase.ToString(dt.Rows[0]["VatBuildNo"]);
						Invoice.VatBuildAddNo = clsDbase.ToString(dt.Rows[0]["VatBuildAddNo"]);
						Invoice.VatCRN = clsDbase.ToString(dt.Rows[0]["VatCRN"]);
						Invoice.VatStreetName = clsDbase.ToString(dt.Rows[0]["VatStreetName"]);
						Invoice.VatCityName = clsDbase.ToString(dt.Rows[0]["VatCityName"]);
						Invoice.VatDistrictName = clsDbase.ToString(dt.Rows[0]["VatDistrictName"]);
						Invoice.VatIdentityNumber = clsDbase.ToString(dt.Rows[0]["VatIdentityNumber"]);
						// RetInv_ID is the last header field; isOkLocal is set only after every
						// read above succeeded, because any failed conversion jumps to the catch
						// first.
						Invoice.GetRetInv_ID = (dt.Rows[0]["RetInv_ID"] is DBNull) ? 0 : clsDbase.ToInt32(dt.Rows[0]["RetInv_ID"]);
						isOkLocal = true;
					}
					// The list is created even when no header was found, but it reaches the
					// invoice only inside the isOkLocal branch.
					VisMatMoves Vis_Mat_Move = null;
					List<VisMatMoves> Vis_Mat_Moves = new List<VisMatMoves>();
					if (isOkLocal == true)
					{
						// Joins each move row to its material, the material's class, and three
						// aliases of tblUnits for UID, UID2 and UID3. ExprN aliases name the
						// joined columns, and Prz1–Prz4 are subqueries taking one Price1–Price4
						// value from tblMatPrices per material. The WHERE uses the header's IID
						// and IType, which are integers, so the concatenated text is digits only.
						// ORDER BY Ord then VID sets the order of Details.
						Sql = "" +
							"SELECT distinct tblMatMoves.*, tblMats.MNo As Expr1, tblMats.Code As Expr2, tblMats.ANa As Expr3, tblMats.ENa As Expr4, tblUnits.UNo As Expr5, tblUnits.ANa As Expr6, tblUnits.ENa As Expr7, TblMats.Loc As Expr8, tblUnits_1.UNo As Expr9, tblUnits_1.ANa As Expr10, tblUnits_1.ENa As Expr11, tblUnits_2.UNo As Expr12, tblUnits_2.ANa As Expr13," +
							" tblUnits_2.ENa As Expr14, tblMats.Des, tblMatClass.Opt2 As O2, tblMatClass.Addpcent As Ap, tblMatClass.Addtot As Aa, tblMatClass.Dispcent As Dp, tblMatClass.Distot As Da, tblMatClass.Max As Mx, tblMatClass.Min As Mn," +
							" tblMats.Balance as MBal, tblMats.IsMat as Ismat,tblMats.MatColor as matcolor,tblMats.Photo as Photo,tblMatClass.Opt as C_Opt, Prz1 = (select top(1) Price1 from tblMatPrices Where tblMatPrices.MID = tblMatMoves.MID), Prz2 = (select top(1) Price2 from tblMatPrices Where tblMatPrices.MID = tblMatMoves.MID), Prz3 = (select top(1) Price3 from tblMatPrices Where tblMatPrices.MID = tblMatMoves.MID), Prz4 = (select top(1) Price4 from tblMatPrices Where tblMatPrices.MID = tblMatMoves.MID) from (((((tblMatMoves LEFT OUTER JOIN tblMats ON tblMatMoves.MID = tblMats.MID) LEFT OUTER JOIN tblUnits ON tblMats.UID = tblUnits.UID) LEFT OUTER JOIN tblUnits AS tblUnits_1 ON tblMats.UID2 = tblUnits_1.UID) LEFT JOIN tblMatClass ON tblMats.CLAID = tblMatClass.CLAID LEFT OUTER JOIN tblUnits AS tblUnits_2 ON  tblMats.UID3 = tblUnits_2.UID)) " +
							" Where (((tblMatMoves.IID) = " + IID.ToString() + ") And ((tblMatMoves.IType) = " + IType.ToString() + ")) ORDER BY tblMatMoves.Ord, tblMatMoves.VID;";
						// A null or empty result still reaches the Details assignment below, so a
						// found invoice without lines gets an empty list rather than null.
						System.Data.DataTable dm = clsDbase.GetData(SqlConn, Sql);
						if (dm != null && dm.Rows.Count >= 1)
						{
							foreach (System.Data.DataRow Row in dm.Rows)
							{
								Vis_Mat_Move = new VisMatMoves();
								// Each line gets a new random GUID here instead of one read from
								// the row, so loading the same invoice twice yields different line
								// GUIDs.
								Vis_Mat_Move.GetGUID = Guid.NewGuid();
								// Expr1 to Expr4 are the material's MNo, Code, ANa and ENa from
								// the joined tblMats; they are DBNull when the LEFT JOIN finds no
								// material.
								Vis_Mat_Move.GetCode = (Row["Expr2"] is DBNull) ? "" : Row["Expr2"].ToString();
								Vis_Mat_Move.GetNum = (Row["Expr1"] is DBNull) ? "" : Row["Expr1"].ToString();
								Vis_Mat_Move.GetENa = (Row["Expr4"] is DBNull) ? "" : Row["Expr4"].ToString();
								Vis_Mat_Move.GetANa = (Row["Expr3"] is DBNull) ? "" : Row["Expr3"].ToString();
								Vis_Mat_Move.GetOpt2 = clsDbase.ToInt32(Row["Opt2"]);
								Vis_Mat_Move.GetOpt1 = clsDbase.ToInt32(Row["Opt1"]);
								Vis_Mat_Move.GetWeightPrice = clsDbase.ToDouble(Row["WeightPrice"]);
								Vis_Mat_Move.GetWeight = clsDbase.ToDouble(Row["Weight"]);
								Vis_Mat_Move.GetTaxRate = clsDbase.ToDouble(Row["TaxRate"]);
								Vis_Mat_Move.GetTaxTotal = clsDbase.ToDouble(Row["TaxTotal"]);
								Vis_Mat_Move.GetTaxID = clsDbase.ToInt32(Row["TaxID"]);
								Vis_Mat_Move.GetMode = clsDbase.ToInt32(Row["Mode"]);
								Vis_Mat_Move.GetOrd = clsDbase.ToInt32(Row["Ord"]);
								Vis_Mat_Move.GetExpDate = (Row["ExpDate"] is DBNull) ? "" : Row["ExpDate"].ToString();
								Vis_Mat_Move.GetCu = clsDbase.ToDouble(Row["Cu"]);
								Vis_Mat_Move.GetUnit = clsDbase.ToInt32(Row["Unit"]);
								// A ProjID of 0 is stored as -1, while any other value passes
								// through: 0 becomes -1 and 7 stays 7; ProjId1 and PlanID below
								// use the same mapping.
								Vis_Mat_Move.GetProjId = clsDbase.ToInt32(Row["ProjID"]) == 0 ? -1 : clsDbase.ToInt32(Row["ProjID"]);
								Vis_Mat_Move.GetOrderID = clsDbase.ToInt32(Row["OrderID"]);
								Vis_Mat_Move.GetPrice = clsDbase.ToDouble(Row["Price"]);
								Vis_Mat_Move.GetQuant = clsDbase.ToDouble(Row["Quant"]);
								Vis_Mat_Move.GetUID = clsDbase.ToInt32(Row["Uid"]);
								Vis_Mat_Move.GetAID = clsDbase.ToInt32(Row["AID"]);
								Vis_Mat_Move.GetWID = clsDbase.ToInt32(Row["Wid"]);
								Vis_Mat_Move.GetMID = clsDbase.ToInt32(Row["MID"]);
								Vis_Mat_Move.GetProfit = clsDbase.ToDouble(Row["Profit"]);
								Vis_Mat_Move.GetRate = clsDbase.ToDouble(Row["Rate"]);
								Vis_Mat_Move.GetLic = clsDbase.ToInt32(Row["Lic"]);
								Vis_Mat_Move.GetBook = (Row["Book"] is DBNull) ? "" : Row["Book"].ToString();
								// GetTag takes the material's Des column from tblMats, not a tag
								// column of the move row.
								Vis_Mat_Move.GetTag = (Row["Des"] is DBNull) ? "" : Row["Des"].ToString();
								Vis_Mat_Move.GetNote = (Row["Note"] is DBNull) ? "" : Row["Note"].ToString();
								Vis_Mat_Move.GetDis = clsDbase.ToDouble(Row["Dis"]);
								Vis_Mat_Move.GetVdate = (Row["VDate"] is DBNull) ? "" : Row["VDate"].ToString();
								Vis_Mat_Move.GetDoc = (Row["Doc"] is DBNull) ? "" : Row["Doc"].ToString();
								Vis_Mat_Move.GetItype = clsDbase.ToInt32(Row["IType"]);
								Vis_Mat_Move.GetINum = (Row["INum"] is DBNull) ? "" : Row["INum"].ToString();
								Vis_Mat_Move.GetIID = clsDbase.ToInt32(Row["IID"]);
								Vis_Mat_Move.GetLoc = (Row["Expr8"] is DBNull) ? "" : Row["Expr8"].ToString();
								Vis_Mat_Move.GetWidth = clsDbase.ToDouble(Row["Width"]);
								Vis_Mat_Move.GetLength = clsDbase.ToDouble(Row["Length"]);
								Vis_Mat_Move.GetHeight = clsDbase.ToDouble(Row["Height"]);
								Vis_Mat_Move.GetVolume = clsDbase.ToDouble(Row["Volume"]);
								Vis_Mat_Move.GetCh = clsDbase.ToDouble(Row["Ch"]);
								// The line total subtracts Ch from the quantity before
								// multiplying: Price 2.5, Quant 10 and Ch 2 give 2.5 × (10 − 2) =
								// 20.
								Vis_Mat_Move.GetTot = clsDbase.ToDouble(Row["Price"]) * (clsDbase.ToDouble(Row["Quant"]) - clsDbase.ToDouble(Row["Ch"]));
								Vis_Mat_Move.GetAIDpurchase = clsDbase.ToInt32(Row["AIDpurchase"]);
								Vis_Mat_Move.GetAIDpurchRet = clsDbase.ToInt32(Row["AIDpurchRet"]);
								Vis_Mat_Move.GetAIDsale = clsDbase.ToInt32(Row["AIDsale"]);
								Vis_Mat_Move.GetAIDsaleRet = clsDbase.ToInt32(Row["AIDsaleRet"]);
								Vis_Mat_Move.GetAIDinv = clsDbase.ToInt32(Row["AIDinv"]);
								Vis_Mat_Move.GetAIDCost = clsDbase.ToInt32(Row["AIDcost"]);
								Vis_Mat_Move.GetAID1 = clsDbase.ToInt32(Row["AID1"]);
								Vis_Mat_Move.GetAid2 = clsDbase.ToInt32(Row["AID2"]);
								Vis_Mat_Move.GetIsOk = clsDbase.ToInt32(Row["IsOk"]);
								// Expr6/7, Expr10/11 and Expr13/14 are the ANa/ENa names of the
								// first, second and third unit aliases in the join.
								Vis_Mat_Move.GetUANa = (Row["Expr6"] is DBNull) ? "" : Row["Expr6"].ToString();
								Vis_Mat_Move.GetUENa = (Row["Expr7"] is DBNull) ? "" : Row["Expr7"].ToString();
								Vis_Mat_Move.GetUANa2 = (Row["Expr10"] is DBNull) ? "" : Row["Expr10"].ToString();
								Vis_Mat_Move.GetUENa2 = (Row["Expr11"] is DBNull) ? "" : Row["Expr11"].ToString();
								Vis_Mat_Move.GetUANa3 = (Row["Expr13"] is DBNull) ? "" : Row["Expr13"].ToString();
								Vis_Mat_Move.GetUENa3 = (Row["Expr14"] is DBNull) ? "" : Row["Expr14"].ToString();
								Vis_Mat_Move.GetLread = clsDbase.ToDouble(Row["Lread"]);
								Vis_Mat_Move.GetCread = clsDbase.ToDouble(Row["Cread"]);
								Vis_Mat_Move.GetcOpt2 = clsDbase.ToInt32(Row["cOpt2"]);
								// Ap, Aa, Dp, Da, Mx and Mn are the class columns from
								// tblMatClass; when the material has no class, the LEFT JOIN gives
								// DBNull and each becomes 0.
								Vis_Mat_Move.GetAddPcent = (Row["Ap"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Ap"]);
								Vis_Mat_Move.GetAddtot = (Row["Aa"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Aa"]);
								Vis_Mat_Move.GetDisPcent = (Row["Dp"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Dp"]);
								Vis_Mat_Move.GetDistot = (Row["Da"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Da"]);
								Vis_Mat_Move.GetMax = (Row["Mx"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Mx"]);
								Vis_Mat_Move.GetMin = (Row["Mn"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Mn"]);
								Vis_Mat_Move.GetProjID1 = clsDbase.ToInt32(Row["ProjId1"]) == 0 ? -1 : clsDbase.ToInt32(Row["ProjId1"]);
								// Price1 and Price3 come from the move row itself (tblMatMoves.*),
								// whereas the Prz1–Prz4 aliases hold the material's price-list
								// values.
								Vis_Mat_Move.GetCPrice = clsDbase.ToDouble(Row["Price1"]);
								Vis_Mat_Move.GetLCprice = clsDbase.ToDouble(Row["Price3"]);
								Vis_Mat_Move.GetColorID = clsDbase.ToInt32(Row["ColorID"]) == 0 ? 0 : clsDbase.ToInt32(Row["ColorID"]);
								Vis_Mat_Move.GetSizeID = clsDbase.ToInt32(Row["SizeID"]) == 0 ? 0 : clsDbase.ToInt32(Row["SizeID"]);
								Vis_Mat_Move.GetVID = clsDbase.ToInt32(Row["Vid"]);
								Vis_Mat_Move.GetAcc2 = (Row["Acc2"] is DBNull) ? 0 : clsDbase.ToInt32(Row["Acc2"]);
								Vis_Mat_Move.GetVol2 = (Row["Vol2"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Vol2"]);
								Vis_Mat_Move.GetPer2 = (Row["Per2"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Per2"]);
								Vis_Mat_Move.GetAcc3 = (Row["Acc3"] is DBNull) ? 0 : clsDbase.ToInt32(Row["Acc3"]);
								Vis_Mat_Move.GetVol3 = (Row["Vol3"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Vol3"]);
								Vis_Mat_Move.GetPer3 = (Row["Per3"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Per3"]);
								Vis_Mat_Move.GetMatGrp = (Row["MatG"] is DBNull) ? 0 : clsDbase.ToInt32(Row["MatG"]);
								Vis_Mat_Move.GetSupID = (Row["SupID"] is DBNull) ? 0 : clsDbase.ToInt32(Row["SupID"]);
								Vis_Mat_Move.GetDesId = (Row["DesID"] is DBNull) ? 0 : clsDbase.ToInt32(Row["DesID"]);
								Vis_Mat_Move.GetDesPrice = (Row["DesPrice"] is DBNull) ? 0 : clsDbase.ToDouble(Row["DesPrice"]);
								Vis_Mat_Move.GetTect = (Row["Tect"] is DBNull) ? "" : Row["Tect"].ToString();
								// GetSalePrice is read from the Mn alias, the class Min column.
								Vis_Mat_Move.GetSalePrice = (Row["Mn"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Mn"]);
								Vis_Mat_Move.GetFPrnt = (Row["PrnReport"] is DBNull) ? "" : Row["PrnReport"].ToString();
								Vis_Mat_Move.GetIIgnore = (Row["IIgnore"] is DBNull) ? 0 : clsDbase.ToInt32(Row["IIgnore"]);
								Vis_Mat_Move.GetExp1 = (Row["Expn1"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Expn1"]);
								Vis_Mat_Move.GetExp2 = (Row["Expn2"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Expn2"]);
								Vis_Mat_Move.GetExp3 = (Row["Expn3"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Expn3"]);
								Vis_Mat_Move.GetExp4 = (Row["Expn4"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Expn4"]);
								Vis_Mat_Move.GetcAid = (Row["clsAID"] is DBNull) ? 0 : clsDbase.ToInt32(Row["clsAID"]);
								Vis_Mat_Move.GetExpDate2 = (Row["ExpDate2"] is DBNull) ? 0 : clsDbase.ToInt32(Row["ExpDate2"]);
								Vis_Mat_Move.GetOrderDate = (Row["OrderDate"] is DBNull) ? 0 : clsDbase.ToInt32(Row["OrderDate"]);
								// GetRDNote also reads the Mn alias, converted to an integer.
								Vis_Mat_Move.GetRDNote = (Row["Mn"] is DBNull) ? 0 : clsDbase.ToInt32(Row["Mn"]);
								Vis_Mat_Move.GetSubCode = (Row["SubCode"] is DBNull) ? "" : Row["SubCode"].ToString();
								Vis_Mat_Move.GetOrderOrd = (Row["OrderOrd"] is DBNull) ? 0 : clsDbase.ToInt32(Row["OrderOrd"]);
								Vis_Mat_Move.GetPlan = clsDbase.ToInt32(Row["PlanID"]) == 0 ? -1 : clsDbase.ToInt32(Row["PlanID"]);
								Vis_Mat_Move.GetMatAcc = (Row["MatAcc"] is DBNull) ? 0 : clsDbase.ToInt32(Row["MatAcc"]);
								Vis_Mat_Move.GetInvRentFDate = (Row["FDateRent"] is DBNull) ? "" : Row["FDateRent"].ToString();
								Vis_Mat_Move.GetInvRentTDate = (Row["TDateRent"] is DBNull) ? "" : Row["TDateRent"].ToString();
								Vis_Mat_Move.GetSubCodeID = (Row["SubCodeID"] is DBNull) ? 0 : clsDbase.ToInt32(Row["SubCodeID"]);
								Vis_Mat_Move.GetMatBalance = (Row["MBal"] is DBNull) ? 0 : clsDbase.ToInt32(Row["MBal"]);
								Vis_Mat_Move.GetUANa = (Row["Expr6"] is DBNull) ? "" : Convert.ToString(Row["Expr6"]);
								Vis_Mat_Move.GetUENa = (Row["Expr7"] is DBNull) ? "" : Convert.ToString(Row["Expr7"]);
								// The query aliases the colour column as matcolor while this reads
								// MatColor; DataRow name lookup falls back to a case-insensitive
								// match, so both refer to the same column.
								Vis_Mat_Move.GetPQ1 = (Row["Ismat"] is DBNull) ? 0 : clsDbase.ToInt32(Row["Ismat"]);
								Vis_Mat_Move.GetPQ2 = (Row["C_Opt"] is DBNull) ? 0 : clsDbase.ToInt32(Row["C_Opt"]);
								Vis_Mat_Move.GetPQ3 = (Row["MatColor"] is DBNull) ? 0 : clsDbase.ToInt32(Row["MatColor"]);
								Vis_Mat_Move.GetFoto = (Row["Photo"] is DBNull) ? "" : Convert.ToString(Row["Photo"]);
								Vis_Mat_Move.GetPrice01 = (Row["Price1"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Price1"]);
								Vis_Mat_Move.GetPrice02 = (Row["Price2"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Price2"]);
								Vis_Mat_Move.GetPrice03 = (Row["Price3"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Price3"]);
								// GetPrice04 takes Prz1, the first price-list value from
								// tblMatPrices, and GetPrz1 below reads the same column.
								Vis_Mat_Move.GetPrice04 = (Row["Prz1"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Prz1"]);
								Vis_Mat_Move.GetInsurancePer = (Row["Insurance_Pr"] is DBNull) ? 0 : clsDbase.ToInt32(Row["Insurance_Pr"]);
								Vis_Mat_Move.GetBonus = (Row["Bonus"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Bonus"]);
								Vis_Mat_Move.GetDisLs2 = (Row["DisLn2"] is DBNull) ? 0 : clsDbase.ToDouble(Row["DisLn2"]);
								Vis_Mat_Move.GetDisLs3 = (Row["DisLn3"] is DBNull) ? 0 : clsDbase.ToDouble(Row["DisLn3"]);
								Vis_Mat_Move.GetPrz1 = (Row["Prz1"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Prz1"]);
								Vis_Mat_Move.GetPrz2 = (Row["Prz2"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Prz2"]);
								Vis_Mat_Move.GetPrz3 = (Row["Prz3"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Prz3"]);
								Vis_Mat_Move.GetPrz4 = (Row["Prz4"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Prz4"]);
								// A null SuppCode becomes the text "0", unlike the other text
								// columns, which default to "".
								Vis_Mat_Move.GetSuppCode = (Row["SuppCode"] is DBNull) ? "0" : Row["SuppCode"].ToString();
								Vis_Mat_Move.GetTaxRateLn = (Row["TaxRateLn"] is DBNull) ? 0 : clsDbase.ToDouble(Row["TaxRateLn"]);
								Vis_Mat_Move.GetDis2 = (Row["Dis2"] is DBNull) ? 0 : clsDbase.ToDouble(Row["Dis2"]);
								Vis_Mat_Move.GetClassTax = (Row["ClassTax"] is DBNull) ? 0 : clsDbase.ToInt32(Row["ClassTax"]);
								Vis_Mat_Move.GetMatTax = (Row["AIDTax"] is DBNull) ? 0 : clsDbase.ToInt32(Row["AIDTax"]);
								Vis_Mat_Move.GetTermTax = (Row["TermTax"] is DBNull) ? 0 : clsDbase.ToInt32(Row["TermTax"]);
								// Lines are appended in the query's Ord, VID order, which becomes
								// the order of Details.
								Vis_Mat_Moves.Add(Vis_Mat_Move);
							}
						}
						// Runs only when a header row was found, so an invoice that was not found
						// keeps whatever Details its constructor gave it.
						Invoice.Details = Vis_Mat_Moves;
					}
				}
				// Nothing before this point awaits, so all database work runs synchronously on the
				// caller's thread and the awaited task is already complete.
				return await Task.FromResult(Invoice);
			}
			catch (Exception ex)
			{
				// Reached for any exception from connecting, querying or converting a column;
				// Invoice holds only the fields assigned before the failure.
				string Message = ex.Message;
				// Replaces fixed substrings with the labels "Server 3", "User" and "Pass", so the
				// alert shows those labels in place of the matched text.
				Message = Message.Replace("203.0.113.10,1803", "Server 3");
				Message = Message.Replace("@SQL_USER#", "User");
				Message = Message.Replace("@SQL_PASSWORD#", "Pass");
				// The alert is awaited on Application.Current.MainPage before returning, so the
				// caller resumes only after the user dismisses it.
				await Application.Current.MainPage.DisplayAlert("Error", Message, "Ok");
				// The partly filled invoice is returned instead of rethrowing, so callers cannot
				// tell a failure from a missing invoice except by its fields.
				return Invoice;
			}
		}
	}

}
