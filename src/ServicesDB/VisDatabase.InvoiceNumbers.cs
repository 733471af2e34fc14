/*
 * Reads invoice-property setup rows and item groups into model lists, and works out the next
 * sale-invoice number for a given property and invoice type. The two list readers first ask
 * DatabaseManager.Instance for a local table and fall back to the SQL Server named in Preferences
 * only when no local table comes back. Both number methods take the largest Inum in tblSaleInvoice
 * for the given PropID and IType and step it up by one. When no number exists they fall back to
 * the caller's FNum, or to "1". Every remote path builds the same connection string from stored
 * Preferences after clsDbase.GetConnectionData has had a chance to change server, user and
 * password. The list readers and NextInvoiceNumber use the shared clsModule.DB_SQLConn, while
 * GetInvoiceId opens and closes a connection of its own.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Text.Json;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Returns one VisPropInvoiceList per tblPropInvoice row, taken either from the local store
        /// or from the remote server; rows from the two sources are never merged. Nothing in the
        /// body is awaited, so the method runs to the end on the caller's thread and hands back an
        /// already completed task. A failure yields the list as filled so far, so callers get an
        /// empty or partial list rather than an exception.
        /// </summary>
        public async Task<List<VisPropInvoiceList>> GetAllPropInvoiceListAsync()
        {
            // The connection parts are filled in only on the remote path; they stay empty when the
            // local store answers.
            string srv = "";
            string db = "";
            string sqlUsr = "";
            string sqlPas = "";
            string IntS = "";
            string CnnStr = "";

            // Created up front so that both the normal return and the catch return a non-null
            // list.
            List<VisPropInvoiceList> ListToReturn = new List<VisPropInvoiceList>();

            DataTable dataTable = new DataTable();
            string sq;
            // Set as soon as a local table is returned, and it alone decides whether the remote
            // server is queried. A local table with zero rows therefore still blocks the remote
            // query, and the result is an empty list.
            bool IsLocal = false;
            try
            {
                // One query text serves both sources, so the local store must expose
                // tblPropInvoice with these same column names. The mapping below reads columns by
                // name, and a column missing from the result throws.
                sq = "SELECT " +
                                "PRID, " +
                                "ZPRID, " +
                                "PRnum, " +
                                "ANa, " +
                                "ENa, " +
                                "SANa, " +
                                "SENa, " +
                                "Book, " +
                                 "Fnum, " +
                                 "CID, " +
                                 "TP, " +
                                 "Price, " +
                                 "WID, " +
                                 "SName, " +
                                 "DName, " +
                                 "Opt1, " +
                                 "Opt2, " +
                                 "AIDmat, " +
                                 "AIDdis, " +
                                 "AIDadd, " +
                                 "AIDbox, " +
                                 "AIDcost, " +
                                 "AIDinv, " +
                                 "AIDsale, " +
                                 "AIDpurchase, " +
                                 "AIDtax, " +
                                 "TaxID, " +
                                 "TaxRate, " +
                                 "ProjID, " +
                                 "HowBill, " +
                                 "UserID, " +
                                 "ChkPropID, " +
                                 "rptFile, " +
                                 "AIDpay, " +
                                 "AIDBank, " +
                                 "AIDVisa, " +
                                 "AIDcomp, " +
                                 "AIDsuq, " +
                                 "PComp, " +
                                 "PSuq, " +
                                 "MinVal, " +
                                 "VComp, " +
                                 "VSuq, " +
                                 "Short1, " +
                                 "Short2, " +
                                 "Opt3, " +
                                 "Trust, " +
                                 "AccDes, " +
                                 "Opt4, " +
                                 "Opt5, " +
                                 "Opt6, " +
                                 "rptFile2, " +
                                 "rptFile3, " +
                                 "rptFile4, " +
                                 "MaxDis, " +
                                 "MatAcc1, " +
                                 "MatAcc2, " +
                                 "MatAcc3, " +
                                 "MatAcc4, " +
                                 "MatAcc5, " +
                                 "MatAcc6, " +
                                 "BCM, " +
                                 "PPrice3, " +
                                 "BranchID, " +
                                 "rptFile5, " +
                                 "AIDTaxLn, " +
                                 "WithTax, " +
                                 "Opt7, " +
                                 "rptFile6, " +
                                 "rptFile7, " +
                                 "Opt8, " +
                                 "Short1, " +
                                 "Opt9, " +
                                 "ToUser, " +
                                 "HowBill, " +
                                 "PrnHeader, " +
                                 "PrnFooter " +
                                 "FROM  tblPropInvoice ";

                // Exceptions from the local attempt are swallowed here. If GetData itself throws,
                // IsLocal stays false and the remote server is tried. If a row fails to map after
                // IsLocal was set, the remote query is skipped and only the rows added before the
                // failure are returned.
                try
                {
                    dataTable = DatabaseManager.Instance.GetData(sq);
                    // A null table means the local store had nothing to give, which is the signal
                    // to fall back to the server below.
                    if (dataTable != null)
                    {
                        // Marked before any row is read, so from here on the remote branch is
                        // ruled out whatever happens in the loop.
                        IsLocal = true;
                        // Each row becomes one model object, copied field by field; the
                        // conversions are left to clsDbase.ToString and clsDbase.ToInt32.
                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            var PropInvoiceList = new VisPropInvoiceList();


                            // Identity, naming, book and number columns of the property row.
                            PropInvoiceList.PRID = clsDbase.ToInt32(dataRow["PRID"]);
                            PropInvoiceList.ZPRID = clsDbase.ToInt32(dataRow["ZPRID"]);
                            PropInvoiceList.PRnum = clsDbase.ToString(dataRow["PRnum"]);
                            PropInvoiceList.ANa = clsDbase.ToString(dataRow["ANa"]);
                            PropInvoiceList.ENa = clsDbase.ToString(dataRow["ENa"]);
                            PropInvoiceList.SANa = clsDbase.ToString(dataRow["SANa"]);
                            PropInvoiceList.SENa = clsDbase.ToString(dataRow["SENa"]);
                            PropInvoiceList.Book = clsDbase.ToString(dataRow["Book"]);
                            PropInvoiceList.Fnum = clsDbase.ToString(dataRow["Fnum"]);
                            PropInvoiceList.CID = clsDbase.ToInt32(dataRow["CID"]);
                            PropInvoiceList.TP = clsDbase.ToInt32(dataRow["TP"]);
                            PropInvoiceList.Price = clsDbase.ToInt32(dataRow["Price"]);
                            PropInvoiceList.WID = clsDbase.ToInt32(dataRow["WID"]);
                            PropInvoiceList.SName = clsDbase.ToString(dataRow["SName"]);
                            PropInvoiceList.DName = clsDbase.ToString(dataRow["DName"]);

                            // This whole block is repeated word for word in the remote loop below.
                            // A column added here must also be added there and in the SELECT text.
                            PropInvoiceList.Opt1 = clsDbase.ToInt32(dataRow["Opt1"]);
                            PropInvoiceList.Opt2 = clsDbase.ToInt32(dataRow["Opt2"]);
                            PropInvoiceList.AIDmat = clsDbase.ToInt32(dataRow["AIDmat"]);
                            PropInvoiceList.AIDdis = clsDbase.ToInt32(dataRow["AIDdis"]);
                            PropInvoiceList.AIDbox = clsDbase.ToInt32(dataRow["AIDbox"]);
                            PropInvoiceList.AIDcost = clsDbase.ToInt32(dataRow["AIDcost"]);
                            PropInvoiceList.AIDinv = clsDbase.ToInt32(dataRow["AIDinv"]);
                            PropInvoiceList.AIDsale = clsDbase.ToInt32(dataRow["AIDsale"]);
                            PropInvoiceList.AIDpurchase = clsDbase.ToInt32(dataRow["AIDpurchase"]);
                            PropInvoiceList.AIDtax = clsDbase.ToInt32(dataRow["AIDtax"]);
                            PropInvoiceList.TaxID = clsDbase.ToInt32(dataRow["TaxID"]);
                            PropInvoiceList.TaxRate = clsDbase.ToInt32(dataRow["TaxRate"]);
                            PropInvoiceList.ProjID = clsDbase.ToInt32(dataRow["ProjID"]);
                            PropInvoiceList.rptFile = clsDbase.ToString(dataRow["rptFile"]);
                            PropInvoiceList.AIDpay = clsDbase.ToInt32(dataRow["AIDpay"]);
                            PropInvoiceList.AIDBank = clsDbase.ToInt32(dataRow["AIDBank"]);
                            PropInvoiceList.AIDVisa = clsDbase.ToInt32(dataRow["AIDVisa"]);
                            PropInvoiceList.AIDcomp = clsDbase.ToInt32(dataRow["AIDcomp"]);
                            PropInvoiceList.AIDsuq = clsDbase.ToInt32(dataRow["AIDsuq"]);

                            PropInvoiceList.Opt3 = clsDbase.ToInt32(dataRow["Opt3"]);
                            PropInvoiceList.AccDes = clsDbase.ToInt32(dataRow["AccDes"]);
                            PropInvoiceList.Opt4 = clsDbase.ToInt32(dataRow["Opt4"]);
                            PropInvoiceList.Opt5 = clsDbase.ToInt32(dataRow["Opt5"]);
                            PropInvoiceList.Opt6 = clsDbase.ToInt32(dataRow["Opt6"]);
                            PropInvoiceList.rptFile2 = clsDbase.ToString(dataRow["rptFile2"]);
                            PropInvoiceList.rptFile3 = clsDbase.ToString(dataRow["rptFile3"]);
                            PropInvoiceList.rptFile4 = clsDbase.ToString(dataRow["rptFile4"]);
                            PropInvoiceList.MaxDis = clsDbase.ToInt32(dataRow["MaxDis"]);
                            PropInvoiceList.MatAcc1 = clsDbase.ToInt32(dataRow["MatAcc1"]);
                            PropInvoiceList.MatAcc2 = clsDbase.ToInt32(dataRow["MatAcc2"]);
                            PropInvoiceList.MatAcc3 = clsDbase.ToInt32(dataRow["MatAcc3"]);
                            PropInvoiceList.MatAcc4 = clsDbase.ToInt32(dataRow["MatAcc4"]);
                            PropInvoiceList.MatAcc5 = clsDbase.ToInt32(dataRow["MatAcc5"]);
                            PropInvoiceList.MatAcc6 = clsDbase.ToInt32(dataRow["MatAcc6"]);
                            PropInvoiceList.BranchID = clsDbase.ToInt32(dataRow["BranchID"]);
                            PropInvoiceList.rptFile5 = clsDbase.ToString(dataRow["rptFile5"]);
                            PropInvoiceList.AIDTaxLn = clsDbase.ToInt32(dataRow["AIDTaxLn"]);
                            PropInvoiceList.Opt7 = clsDbase.ToInt32(dataRow["Opt7"]);
                            PropInvoiceList.rptFile6 = clsDbase.ToString(dataRow["rptFile6"]);
                            PropInvoiceList.rptFile7 = clsDbase.ToString(dataRow["rptFile7"]);
                            PropInvoiceList.Opt8 = clsDbase.ToInt32(dataRow["Opt8"]);
                            PropInvoiceList.Short1 = clsDbase.ToInt32(dataRow["Short1"]);
                            PropInvoiceList.Opt9 = clsDbase.ToInt32(dataRow["Opt9"]);
                            PropInvoiceList.ToUser = clsDbase.ToInt32(dataRow["ToUser"]);
                            // The HowBill column is stored in the GetHowBill property; the
                            // property name differs from the column name.
                            PropInvoiceList.GetHowBill = clsDbase.ToInt32(dataRow["HowBill"]);
                            PropInvoiceList.PrnHeader = clsDbase.ToString(dataRow["PrnHeader"]);
                            PropInvoiceList.PrnFooter = clsDbase.ToString(dataRow["PrnFooter"]);
                            if (ListToReturn == null)
                                ListToReturn = new List<VisPropInvoiceList>();
                            ListToReturn.Add(PropInvoiceList);
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Remote fallback: runs only when the local store returned no table or threw
                // before answering.
                if (IsLocal == false)
                {
                    // Server, database and SQL login come from device Preferences; each one
                    // defaults to an empty string when its key was never saved.
                    srv = Preferences.Get("visServerName", "");
                    db = Preferences.Get("visServerDataName", "");
                    sqlUsr = Preferences.Get("visSqlName", "");
                    sqlPas = Preferences.Get("visSqlPassword", "");
                    // Integrated security is added only when the stored flag is exactly "1". Any
                    // other value, including the default "0", leaves the SQL login as the only
                    // credentials.
                    IntS = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
                    // GetConnectionData receives server, user and password by reference and can
                    // replace them. The values put into the string may therefore differ from the
                    // stored ones.
                    clsDbase.GetConnectionData(ref srv, ref sqlUsr, ref sqlPas);
                    // Example: server S, database D, user u, password p and a timeout of 30 give
                    // "Data Source=S;Initial Catalog = D;User Id =u;Password =p;Connection
                    // Timeout=30". When the flag is set, ";Integrated Security=True" is added at
                    // the end.
                    CnnStr = "Data Source=" + srv + ";Initial Catalog = " + db + ";User Id =" + sqlUsr + ";Password =" + sqlPas + ";Connection Timeout=" + GetTimeOut() + IntS;


                    // Db_Connect works on the shared clsModule.DB_SQLConn. The connection's state,
                    // not a return value, tells whether the query may run.
                    clsDbase.Db_Connect(CnnStr);
                    // If the shared connection is not open, nothing is read and the method returns
                    // the empty list without raising an error.
                    if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                    {
                        // The same query text runs through clsDbase.GetData with the connection
                        // string just built; a null result leaves the list empty.
                        dataTable = clsDbase.GetData(CnnStr, sq);
                        if (dataTable != null)
                        {
                            // Same field-by-field mapping as the local loop, so both sources
                            // produce identical objects.
                            foreach (DataRow dataRow in dataTable.Rows)
                            {
                                var PropInvoiceList = new VisPropInvoiceList();


                                PropInvoiceList.PRID = clsDbase.ToInt32(dataRow["PRID"]);
                                PropInvoiceList.ZPRID = clsDbase.ToInt32(dataRow["ZPRID"]);
                                PropInvoiceList.PRnum = clsDbase.ToString(dataRow["PRnum"]);
                                PropInvoiceList.ANa = clsDbase.ToString(dataRow["ANa"]);
                                PropInvoiceList.ENa = clsDbase.ToString(dataRow["ENa"]);
                                PropInvoiceList.SANa = clsDbase.ToString(dataRow["SANa"]);
                                PropInvoiceList.SENa = clsDbase.ToString(dataRow["SENa"]);
                                PropInvoiceList.Book = clsDbase.ToString(dataRow["Book"]);
                                PropInvoiceList.Fnum = clsDbase.ToString(dataRow["Fnum"]);
                                PropInvoiceList.CID = clsDbase.ToInt32(dataRow["CID"]);
                                PropInvoiceList.TP = clsDbase.ToInt32(dataRow["TP"]);
                                PropInvoiceList.Price = clsDbase.ToInt32(dataRow["Price"]);
                                PropInvoiceList.WID = clsDbase.ToInt32(dataRow["WID"]);
                                PropInvoiceList.SName = clsDbase.ToString(dataRow["SName"]);
                                PropInvoiceList.DName = clsDbase.ToString(dataRow["DName"]);

                                PropInvoiceList.Opt1 = clsDbase.ToInt32(dataRow["Opt1"]);
                                PropInvoiceList.Opt2 = clsDbase.ToInt32(dataRow["Opt2"]);
                                PropInvoiceList.AIDmat = clsDbase.ToInt32(dataRow["AIDmat"]);
                                PropInvoiceList.AIDdis = clsDbase.ToInt32(dataRow["AIDdis"]);
                                PropInvoiceList.AIDbox = clsDbase.ToInt32(dataRow["AIDbox"]);
                                PropInvoiceList.AIDcost = clsDbase.ToInt32(dataRow["AIDcost"]);
                                PropInvoiceList.AIDinv = clsDbase.ToInt32(dataRow["AIDinv"]);
                                PropInvoiceList.AIDsale = clsDbase.ToInt32(dataRow["AIDsale"]);
                                PropInvoiceList.AIDpurchase = clsDbase.ToInt32(dataRow["AIDpurchase"]);
                                PropInvoiceList.AIDtax = clsDbase.ToInt32(dataRow["AIDtax"]);
                                PropInvoiceList.TaxID = clsDbase.ToInt32(dataRow["TaxID"]);
                                PropInvoiceList.TaxRate = clsDbase.ToInt32(dataRow["TaxRate"]);
                                PropInvoiceList.ProjID = clsDbase.ToInt32(dataRow["ProjID"]);
                                PropInvoiceList.rptFile = clsDbase.ToString(dataRow["rptFile"]);
                                PropInvoiceList.AIDpay = clsDbase.ToInt32(dataRow["AIDpay"]);
                                PropInvoiceList.AIDBank = clsDbase.ToInt32(dataRow["AIDBank"]);
                                PropInvoiceList.AIDVisa = clsDbase.ToInt32(dataRow["AIDVisa"]);
                                PropInvoiceList.AIDcomp = clsDbase.ToInt32(dataRow["AIDcomp"]);
                                PropInvoiceList.AIDsuq = clsDbase.ToInt32(dataRow["AIDsuq"]);

                                PropInvoiceList.Opt3 = clsDbase.ToInt32(dataRow["Opt3"]);
                                PropInvoiceList.AccDes = clsDbase.ToInt32(dataRow["AccDes"]);
                                PropInvoiceList.Opt4 = clsDbase.ToInt32(dataRow["Opt4"]);
                                PropInvoiceList.Opt5 = clsDbase.ToInt32(dataRow["Opt5"]);
                                PropInvoiceList.Opt6 = clsDbase.ToInt32(dataRow["Opt6"]);
                                PropInvoiceList.rptFile2 = clsDbase.ToString(dataRow["rptFile2"]);
                                PropInvoiceList.rptFile3 = clsDbase.ToString(dataRow["rptFile3"]);
                                PropInvoiceList.rptFile4 = clsDbase.ToString(dataRow["rptFile4"]);
                                PropInvoiceList.MaxDis = clsDbase.ToInt32(dataRow["MaxDis"]);
                                PropInvoiceList.MatAcc1 = clsDbase.ToInt32(dataRow["MatAcc1"]);
                                PropInvoiceList.MatAcc2 = clsDbase.ToInt32(dataRow["MatAcc2"]);
                                PropInvoiceList.MatAcc3 = clsDbase.ToInt32(dataRow["MatAcc3"]);
                                PropInvoiceList.MatAcc4 = clsDbase.ToInt32(dataRow["MatAcc4"]);
                                PropInvoiceList.MatAcc5 = clsDbase.ToInt32(dataRow["MatAcc5"]);
                                PropInvoiceList.MatAcc6 = clsDbase.ToInt32(dataRow["MatAcc6"]);
                                PropInvoiceList.BranchID = clsDbase.ToInt32(dataRow["BranchID"]);
                                PropInvoiceList.rptFile5 = clsDbase.ToString(dataRow["rptFile5"]);
                                PropInvoiceList.AIDTaxLn = clsDbase.ToInt32(dataRow["AIDTaxLn"]);
                                PropInvoiceList.Opt7 = clsDbase.ToInt32(dataRow["Opt7"]);
                                PropInvoiceList.rptFile6 = clsDbase.ToString(dataRow["rptFile6"]);
                                PropInvoiceList.rptFile7 = clsDbase.ToString(dataRow["rptFile7"]);
                                PropInvoiceList.Opt8 = clsDbase.ToInt32(dataRow["Opt8"]);
                                PropInvoiceList.Short1 = clsDbase.ToInt32(dataRow["Short1"]);
                                PropInvoiceList.Opt9 = clsDbase.ToInt32(dataRow["Opt9"]);
                                PropInvoiceList.ToUser = clsDbase.ToInt32(dataRow["ToUser"]);
                                PropInvoiceList.GetHowBill = clsDbase.ToInt32(dataRow["HowBill"]);
                                PropInvoiceList.PrnHeader = clsDbase.ToString(dataRow["PrnHeader"]);
                                PropInvoiceList.PrnFooter = clsDbase.ToString(dataRow["PrnFooter"]);
                                // The list is known to be empty before this loop starts, so it
                                // ends up holding remote rows only.
                                ListToReturn.Add(PropInvoiceList);
                            }
                        }
                    }

                }
                // Returns the local rows, the remote rows or an empty list.
                return ListToReturn;
            }
            catch (Exception ex)
            {
                // A failure in the remote path ends here and returns whatever rows were added
                // before the exception.
                return ListToReturn;
            }
        }
        /// <summary>
        /// Returns every tblItemGroup row as a LanreTorItemCategory, from the local store first and
        /// the remote server second, and replaces an empty Colors value with "Blue". Unlike the
        /// invoice-property reader, the local attempt has no inner try. A local failure therefore
        /// skips the remote server, and the outer catch returns a new empty list, dropping any rows
        /// already read.
        /// </summary>
        public async Task<List<LanreTorItemCategory>> GetItemListGroup()
        {
            try
            {
                string srv = "";
                string db = "";
                string sqlUsr = "";
                string sqlPas = "";
                string IntS = "";
                string CnnStr = "";

                List<LanreTorItemCategory> ListToReturn = new List<LanreTorItemCategory>();

                DataTable dataTable = new DataTable();
                string sq;
                // Set when the local store returns a table, even one with no rows; while false,
                // the remote branch below runs.
                bool IsLocal = false;
                // With select *, the columns come from the table itself. The mapping expects IGID,
                // ANa, Tp, GPLevel, ENa, PTp, Num, SANa, SENa, Colors and Hide to exist in both
                // sources.
                sq = "select * from tblItemGroup";

                {
                    // A null table sends control to the remote branch; any non-null table ends the
                    // lookup here.
                    dataTable = DatabaseManager.Instance.GetData(sq);
                    if (dataTable != null)
                    {
                        IsLocal = true;
                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            var ListGetItem = new LanreTorItemCategory();
                            ListGetItem.IGID = clsDbase.ToInt32(dataRow["IGID"]);
                            ListGetItem.ANa = clsDbase.ToString(dataRow["ANa"]);
                            ListGetItem.Tp = clsDbase.ToInt32(dataRow["Tp"]);
                            ListGetItem.GPLevel = clsDbase.ToInt32(dataRow["GPLevel"]);
                            ListGetItem.ENa = clsDbase.ToString(dataRow["ENa"]);
                            ListGetItem.PTp = clsDbase.ToInt32(dataRow["PTp"]);
                            ListGetItem.Num = clsDbase.ToString(dataRow["Num"]);
                            ListGetItem.SANa = clsDbase.ToString(dataRow["SANa"]);
                            ListGetItem.SENa = clsDbase.ToString(dataRow["SENa"]);
                            ListGetItem.Colors = clsDbase.ToString(dataRow["Colors"]);
                            // The Hide column is stored in the lower-case hide property.
                            ListGetItem.hide = clsDbase.ToInt32(dataRow["Hide"]);
                            // A colour that converts to an empty string is replaced with "Blue",
                            // so the caller has a colour to use.
                            if (ListGetItem.Colors == "")
                                ListGetItem.Colors = "Blue";


                            if (ListToReturn == null)
                                ListToReturn = new List<LanreTorItemCategory>();
                            ListToReturn.Add(ListGetItem);
                        }
                    }
                }

                // Remote fallback, with its connection string built exactly as in
                // GetAllPropInvoiceListAsync.
                if (IsLocal == false)
                {
                    srv = Preferences.Get("visServerName", "");
                    db = Preferences.Get("visServerDataName", "");
                    sqlUsr = Preferences.Get("visSqlName", "");
                    sqlPas = Preferences.Get("visSqlPassword", "");
                    IntS = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
                    clsDbase.GetConnectionData(ref srv, ref sqlUsr, ref sqlPas);
                    CnnStr = "Data Source=" + srv + ";Initial Catalog = " + db + ";User Id =" + sqlUsr + ";Password =" + sqlPas + ";Connection Timeout=" + GetTimeOut() + IntS;


                    clsDbase.Db_Connect(CnnStr);
                    // If the shared connection does not open, the returned list stays empty.
                    if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                    {
                        // The same select * text runs against the server, so the server table must
                        // carry the same column names.
                        dataTable = clsDbase.GetData(CnnStr, sq);
                        if (dataTable != null)
                        {
                            foreach (DataRow dataRow in dataTable.Rows)
                            {
                                var ListGetItem = new LanreTorItemCategory();
                                ListGetItem.IGID = clsDbase.ToInt32(dataRow["IGID"]);
                                ListGetItem.ANa = clsDbase.ToString(dataRow["ANa"]);
                                ListGetItem.Tp = clsDbase.ToInt32(dataRow["Tp"]);
                                ListGetItem.GPLevel = clsDbase.ToInt32(dataRow["GPLevel"]);
                                ListGetItem.ENa = clsDbase.ToString(dataRow["ENa"]);
                                ListGetItem.PTp = clsDbase.ToInt32(dataRow["PTp"]);
                                ListGetItem.Num = clsDbase.ToString(dataRow["Num"]);
                                ListGetItem.SANa = clsDbase.ToString(dataRow["SANa"]);
                                ListGetItem.SENa = clsDbase.ToString(dataRow["SENa"]);
                                ListGetItem.Colors = clsDbase.ToString(dataRow["Colors"]);
                                ListGetItem.hide = clsDbase.ToInt32(dataRow["Hide"]);
                                // Same default-colour rule as the local loop.
                                if (ListGetItem.Colors == "")
                                    ListGetItem.Colors = "Blue";
                                ListToReturn.Add(ListGetItem);
                            }
                        }
                    }

                }
                // Task.FromResult is already complete, so this await never yields and the method
                // finishes synchronously.
                return await Task.FromResult(ListToReturn);
            }
            catch (Exception ex)
            {
                // Any exception, local or remote, yields an empty list rather than the rows read
                // so far.
                return await Task.FromResult(new List<LanreTorItemCategory> { });
            }
        }

        /// <summary>
        /// Proposes the next sale-invoice number for property GetPropId and invoice type GetTp,
        /// using FNum only when no numbered invoice exists for that pair. It opens and disposes a
        /// SqlConnection of its own instead of the shared clsModule.DB_SQLConn and reads a single
        /// row. On failure it shows an alert and returns the number worked out so far.
        /// </summary>
        public async Task<string> GetInvoiceId(int GetPropId, int GetTp, string FNum)
        {
            string srv = "";
            string db = "";
            string sqlUsr = "";
            string sqlPas = "";
            string IntS = "";
            string CnnStr = "";

            string sql;
            // Default result: it stays "1" if no value is set before the method returns or fails.
            string Fnum1 = "1";
            sql = "";
            // The SQL converts each Inum to int before taking the maximum, so MaxNum comes back as
            // an integer, or NULL when no invoice matches. If any matching Inum cannot be
            // converted, the query fails and control goes to the catch.
            sql = "Select Max(Convert(int, [Inum])) As MaxNum From tblSaleInvoice Where PropID= " + GetPropId + " And IType=" + GetTp + ";";


            // Preferences are read before the try, so only the connection and query work below is
            // covered by the error alert.
            srv = Preferences.Get("visServerName", "");
            db = Preferences.Get("visServerDataName", "");
            sqlUsr = Preferences.Get("visSqlName", "");
            sqlPas = Preferences.Get("visSqlPassword", "");
            IntS = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            try
            {
                clsDbase.GetConnectionData(ref srv, ref sqlUsr, ref sqlPas);
                // Same connection-string layout and GetConnectionData step as the list readers.
                CnnStr = "Data Source=" + srv + ";Initial Catalog = " + db + ";User Id =" + sqlUsr + ";Password =" + sqlPas + ";Connection Timeout=" + GetTimeOut() + IntS;
                // The using blocks close the reader, the command and the connection on every way
                // out, including the goto to End1 and a thrown exception.
                using (SqlConnection conn = new SqlConnection(CnnStr))
                {
                    conn.Open(); // صرنا في مرحلة الاتصال
                    using (SqlCommand db_run = new SqlCommand(sql, conn))
                    {
                        using (SqlDataReader wop_Param = db_run.ExecuteReader())
                        {
                            // An aggregate query without GROUP BY returns exactly one row, so Read
                            // succeeds whenever the query itself runs.
                            if (wop_Param.Read())
                            {
                                // DBNull means no invoice exists yet for this property and type;
                                // that case goes to the FNum branch at the end.
                                if (wop_Param["MaxNum"] is DBNull == false)
                                {
                                    if (clsDbase.IsNumeric(wop_Param["MaxNum"]))
                                    {
                                        // Numeric maximum: add one. The value passes through
                                        // double, so 41 becomes "42".
                                        Fnum1 = Convert.ToString(Convert.ToDouble(wop_Param["MaxNum"]) + 1);
                                    }
                                    else
                                    {
                                        // Non-numeric value: the code increments the run of digits
                                        // at its right end, and irg is the width of the window
                                        // taken from the right.
                                        int irg = 1;
                                        string CFnum = clsDbase.Right(wop_Param["MaxNum"].ToString(), irg);
                                        // When the last character is not a digit, the else branch
                                        // appends "1", so "AB" becomes "AB1".
                                        if (clsDbase.IsNumeric(CFnum))
                                        {
                                            // The last digit is below 9, so it is raised in place
                                            // with no carry; "A7" becomes "A8". The goto then
                                            // skips the carry handling below.
                                            if (clsDbase.ToInt32(CFnum) < 9)
                                            {
                                                CFnum = (clsDbase.ToInt32(CFnum) + 1).ToString();
                                                Fnum1 = clsDbase.Left(wop_Param["MaxNum"].ToString(), clsDbase.ToInt32(wop_Param["MaxNum"].ToString().Length) - 1) + CFnum;
                                                goto End1;
                                            }


                                            // The last digit is 9, so the window widens one
                                            // character at a time while it stays numeric.
                                            while (clsDbase.IsNumeric(CFnum) && irg <= clsDbase.ToInt32(wop_Param["MaxNum"].ToString().Length))
                                            {

                                                irg = irg + 1;
                                                CFnum = clsDbase.Right(wop_Param["MaxNum"].ToString(), irg);

                                                // Once the window takes in a non-digit, it shrinks
                                                // back by one. That leaves irg as the count of
                                                // trailing digits and CFnum as those digits.
                                                if (!(clsDbase.IsNumeric(CFnum)))
                                                {
                                                    {
                                                        irg = irg - 1;
                                                        CFnum = clsDbase.Right(wop_Param["MaxNum"].ToString(), irg);
                                                        break;
                                                    }

                                                }

                                            }

                                            // irg is at least 1 here, because the window started
                                            // at one numeric character.
                                            if (irg > 0)
                                            {
                                                CFnum = (clsDbase.ToInt32(CFnum) + 1).ToString();
                                                // Left keeps the first irg characters of the value,
                                                // and the incremented run is appended to them.
                                                // Example: "AB19" gives irg 2 and run 19, so the
                                                // result is "AB" + "20" = "AB20".
                                                Fnum1 = clsDbase.Left(wop_Param["MaxNum"].ToString(), irg) + CFnum;
                                            }
                                            else
                                                Fnum1 = wop_Param["MaxNum"].ToString() + "1";
                                        }
                                        else
                                            Fnum1 = wop_Param["MaxNum"].ToString() + "1";
                                    }


                                }
                                else
                                {
                                    // No matching invoice: the caller's FNum is used, or "1" when
                                    // FNum is empty.
                                    Fnum1 = FNum == "" ? "1" : FNum;
                                }

                            }
                        // Target of the goto above. The empty statement gives the label something
                        // to mark, and leaving the reader's using block here still disposes the
                        // reader.
                        End1: ;
                        }
                    }




                }

                // Nothing is written to the database; the result is computed only from the current
                // maximum.
                return await Task.FromResult(Fnum1);
            }
            catch (Exception ex)
            {
                // Three literal substrings of the error text are swapped for generic words before
                // it is shown. The await returns only when the user dismisses the alert.
                await Application.Current.MainPage.DisplayAlert("Error saving", ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<SQL_USER>", "User").Replace("<SQL_PASSWORD>", "Pass"), "Ok");
                // Fnum1 holds "1" or whatever value was set before the failure.
                return await Task.FromResult(Fnum1);
            }

        }

        /// <summary>
        /// Applies the same numbering rule as GetInvoiceId, but through the shared
        /// clsModule.DB_SQLConn and clsDbase.GetData. The result is also stored in
        /// clsModule.GetInvoiceNumber so other code can read it.
        /// </summary>
        public async Task<string> NextInvoiceNumber(string Book, int GetTp, int GetPropId, string FNum)
        {

            string srv = "";
            string db = "";
            string sqlUsr = "";
            string sqlPas = "";
            string IntS = "";
            string CnnStr = "";

            string sql;

            srv = Preferences.Get("visServerName", "");
            db = Preferences.Get("visServerDataName", "");
            sqlUsr = Preferences.Get("visSqlName", "");
            sqlPas = Preferences.Get("visSqlPassword", "");
            IntS = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
            sql = "";
            // The result stays empty if the shared connection does not open, and that empty value
            // is what gets stored and returned.
            string Fnum = "";
            try
            {
                clsDbase.GetConnectionData(ref srv, ref sqlUsr, ref sqlPas);
                CnnStr = "Data Source=" + srv + ";Initial Catalog = " + db + ";User Id =" + sqlUsr + ";Password =" + sqlPas + ";Connection Timeout=" + GetTimeOut() + IntS;

                // Db_Connect and the state check decide whether any lookup happens; a connection
                // that is not open skips straight to End1 with Fnum still empty.
                clsDbase.Db_Connect(CnnStr);
                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    // Same MAX query as GetInvoiceId, returned here as a DataTable.
                    sql = "Select Max(Convert(int, [Inum])) As MaxNum From tblSaleInvoice Where PropID= " + GetPropId + " And IType=" + GetTp + ";";

                    DataTable dataTable = clsDbase.GetData(CnnStr, sql);

                    if (dataTable != null)
                    {

                        // The aggregate returns one row, which Rows[0] reads. A table with no rows
                        // would throw here and end in the catch.
                        if (dataTable.Rows[0]["MaxNum"] is DBNull == false)
                        {
                            if (clsDbase.IsNumeric((dataTable.Rows[0]["MaxNum"])))
                            {
                                // Numeric maximum plus one, passed through double: 41 gives "42".
                                Fnum = Convert.ToString(Convert.ToDouble(dataTable.Rows[0]["MaxNum"]) + 1);
                            }
                            else
                            {
                                // Increments the trailing digits of a non-numeric maximum, exactly
                                // as in GetInvoiceId. "A7" gives "A8", "AB19" gives "AB20", and a
                                // value that does not end in a digit, such as "AB", gives "AB1".
                                int irg = 1;
                                string CFnum = clsDbase.Right(dataTable.Rows[0]["MaxNum"].ToString(), irg);
                                if (clsDbase.IsNumeric(CFnum))
                                {
                                    if (clsDbase.ToInt32(CFnum) < 9)
                                    {
                                        CFnum = (clsDbase.ToInt32(CFnum) + 1).ToString();
                                        Fnum = clsDbase.Left(dataTable.Rows[0]["MaxNum"].ToString(), clsDbase.ToInt32(dataTable.Rows[0]["MaxNum"].ToString().Length) - 1) + CFnum;
                                        // Jumps to End1, which still stores the result in
                                        // clsModule.GetInvoiceNumber before returning.
                                        goto End1;
                                    }


                                    // The window widens while it stays numeric; the check inside
                                    // steps back one character at the first non-digit.
                                    while (clsDbase.IsNumeric(CFnum) && irg <= clsDbase.ToInt32(dataTable.Rows[0]["MaxNum"].ToString().Length))
                                    {

                                        irg = irg + 1;
                                        CFnum = clsDbase.Right(dataTable.Rows[0]["MaxNum"].ToString(), irg);

                                        if (!(clsDbase.IsNumeric(CFnum)))
                                        {
                                            {
                                                irg = irg - 1;
                                                CFnum = clsDbase.Right(dataTable.Rows[0]["MaxNum"].ToString(), irg);
                                                break;
                                            }

                                        }

                                    }

                                    if (irg > 0)
                                    {
                                        CFnum = (clsDbase.ToInt32(CFnum) + 1).ToString();
                                        // Keeps the first irg characters of the maximum and
                                        // appends the incremented digit run.
                                        Fnum = clsDbase.Left(dataTable.Rows[0]["MaxNum"].ToString(), irg) + CFnum;
                                    }
                                    else
                                        Fnum = dataTable.Rows[0]["MaxNum"].ToString() + "1";
                                }
                                else
                                    Fnum = dataTable.Rows[0]["MaxNum"].ToString() + "1";
                            }


                        }
                        else
                        {
                            // No matching invoice: FNum is used, or "1" when FNum is empty.
                            Fnum = FNum == "" ? "1" : FNum;
                        }
                    }
                    else
                    {
                        // A null table from GetData is treated the same as no matching invoice.
                        Fnum = FNum == "" ? "1" : FNum;
                    }
                }
            End1: ;
                // Every normal exit passes here, so clsModule.GetInvoiceNumber always matches the
                // value returned.
                clsModule.GetInvoiceNumber = Fnum;
                return Fnum;

            }
            catch (Exception ex)
            {
                // On any exception the caller's FNum is stored and returned as it is, even when
                // empty, instead of the "1" default used on the other paths.
                clsModule.GetInvoiceNumber = FNum;
                return FNum;
            }
        }
    }
}
