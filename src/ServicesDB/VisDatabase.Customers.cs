/*
 * Loads customer rows (tblCustSupp rows with MType = 1) into VisMobileCustomer lists in three
 * ways. GetCustomers and GetCustomersByDeliverer first ask DatabaseManager.Instance for a
 * DataTable. Only when that gives no table, or throws before returning one, do they open their own
 * SqlConnection from connection settings kept in Preferences and read the same query with a data
 * reader. LoadCustomersList instead goes through clsDbase.Db_Connect and the shared
 * clsModule.DB_SQLConn, and returns quietly on any error. The UBranchPropId preference narrows the
 * customer query in GetCustomers and LoadCustomersList, while GetCustomersByDeliverer selects
 * customers through tblDelegateWorkflow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Returns the customers visible to the current branch, sorted by ANa and then ENa. The
        /// rows come from DatabaseManager when it returns a table, and from a direct connection
        /// otherwise. If that fallback fails, an alert is shown and the list built up to the
        /// failure is returned; it is empty when the connection itself could not be opened.
        /// </summary>
        public async Task<List<VisMobileCustomer>> GetCustomers()
        {
            List<VisMobileCustomer> aries = null;
            try
            {
                string Con, VisSrv, VisDB, VisUID, VisPWD, Sqlstr = "";
                Con = VisSrv = VisDB = VisUID = VisPWD = "";
                int pnBranchPropId = 0;
                // UBranchPropId is stored as a string. If converting it throws, the exception is
                // dropped and pnBranchPropId stays 0, which selects the unfiltered query below.
                try
                {
                    pnBranchPropId = clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
                }
                catch (Exception em) { }
                DataTable odtTable = new DataTable();
                // zfbok records whether DatabaseManager produced a table, and it alone decides
                // whether the direct-connection fallback further down runs.
                bool zfbok = false;

                // With branch id 0 every customer is listed. Otherwise only customers whose
                // BranchID is 0 or equals the branch id are listed: with UBranchPropId "4" the
                // clause reads BranchID =0 OR BranchID=4. Both forms select the same 17 columns in
                // the same order, so one row mapping serves either.
                if (pnBranchPropId == 0)
                    Sqlstr = "SELECT MID, ANa, ENa, MNo, TaxNum, EMail, Code, AID, IdentityNumber,IdentityType,PostalCode,StreetName,AddStreetNumber,BuildingNumber,CityName,DistrictName, Phone FROM tblCustSupp WHERE MType = 1 ORDER BY ANa, ENa";
                else
                    Sqlstr = $@"SELECT MID, ANa, ENa, MNo, TaxNum, EMail, Code, AID, IdentityNumber,IdentityType,PostalCode,StreetName,AddStreetNumber,
                                 BuildingNumber,CityName,DistrictName, Phone FROM tblCustSupp WHERE MType = 1 AND(BranchID =0 OR BranchID={pnBranchPropId}) 
                                ORDER BY ANa, ENa";

                if (aries == null)
                {
                    aries = new List<VisMobileCustomer>();
                    try
                    {
                        // The DatabaseManager path is tried first. An exception from it, or from
                        // mapping any row, is caught by the empty catch after this block.
                        odtTable = DatabaseManager.Instance.GetData(Sqlstr);
                        if (odtTable != null)
                        {
                            // zfbok is set before any row is converted. Once a table exists, the
                            // fallback is skipped even if a later row fails to map, and the
                            // customers added up to that row are what the method returns.
                            zfbok = true;
                            foreach (DataRow customerDataRow in odtTable.Rows)
                            {
                                VisMobileCustomer customer = new VisMobileCustomer();
                                // Column to property mapping: MID becomes Id, ANa NameOther, ENa
                                // NameEnglish, MNo Number, TaxNum TaxIdNumber and Phone Mobile;
                                // the remaining columns keep their own names.
                                customer.Id = clsDbase.ToInt32(customerDataRow["MID"]);
                                customer.NameOther = clsDbase.ToString(customerDataRow["ANa"]);
                                customer.NameEnglish = clsDbase.ToString(customerDataRow["ENa"]);
                                customer.Number = clsDbase.ToString(customerDataRow["MNo"]);
                                customer.TaxIdNumber = clsDbase.ToString(customerDataRow["TaxNum"]);
                                customer.Email = clsDbase.ToString(customerDataRow["EMail"]);
                                customer.Code = clsDbase.ToString(customerDataRow["Code"]);
                                // The query names this column AID. Reading it as "Aid" relies on
                                // DataRow column lookup matching a name without regard to case
                                // when no exact match exists.
                                customer.Aid = clsDbase.ToInt32(customerDataRow["Aid"]);
                                customer.IdentityNumber = clsDbase.ToString(customerDataRow["IdentityNumber"]);
                                customer.IdentityType = clsDbase.ToString(customerDataRow["IdentityType"]);
                                customer.PostalCode = clsDbase.ToString(customerDataRow["PostalCode"]);
                                customer.StreetName = clsDbase.ToString(customerDataRow["StreetName"]);
                                customer.AddStreetNumber = clsDbase.ToString(customerDataRow["AddStreetNumber"]);
                                customer.BuildingNumber = clsDbase.ToString(customerDataRow["BuildingNumber"]);
                                customer.CityName = clsDbase.ToString(customerDataRow["CityName"]);
                                customer.DistrictName = clsDbase.ToString(customerDataRow["DistrictName"]);
                                customer.Mobile = clsDbase.ToString(customerDataRow["Phone"]);

                                if (aries == null)
                                {
                                    aries = new List<VisMobileCustomer>();
                                }
                                aries.Add(customer);
                            }
                        }
                    }
                    catch (Exception em) { }

                    // Fallback path: it rebuilds the connection settings from Preferences and
                    // reads the same Sqlstr straight from SQL Server.
                    if (!zfbok)
                    {
                        VisSrv = Preferences.Get("visServerName", "");
                        VisDB = Preferences.Get("visServerDataName", "");
                        VisUID = Preferences.Get("visSqlName", "");
                        VisPWD = Preferences.Get("visSqlPassword", "");
                        // When visIntSecurity is "1", ";Integrated Security=True" is appended
                        // after the timeout. Any other value, or a missing key (default "0"),
                        // appends nothing.
                        string lastChar = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

                        // The list starts fresh here. Nothing was added on the first path, because
                        // zfbok is set ahead of the first row and is false at this point.
                        aries = new List<VisMobileCustomer>();
                        // GetConnectionData receives server, user and password by reference, so
                        // the connection string holds whatever values it leaves in them. The
                        // database name is not passed and is used exactly as read from
                        // Preferences.
                        clsDbase.GetConnectionData(ref VisSrv, ref VisUID, ref VisPWD);
                        // The string is built by plain concatenation: GetTimeOut supplies the
                        // Connection Timeout value and lastChar is appended at the very end.
                        Con = "Data Source=" + VisSrv + ";Initial Catalog = " + VisDB + ";User Id =" + VisUID + ";Password =" + VisPWD + ";Connection Timeout=" + GetTimeOut() + lastChar;

                        // The using block closes the connection on exit. A failure to open or read
                        // propagates to the outer catch, which reports it.
                        using (SqlConnection sqlDbConn = new SqlConnection(Con))
                        {
                            sqlDbConn.Open();
                            SqlDataReader sqlReader = new SqlCommand(Sqlstr, sqlDbConn).ExecuteReader();
                            // Each reader row is mapped the same way as the DataTable path above.
                            // SqlDataReader's indexer also resolves "Aid" against the AID column
                            // by falling back to a case-insensitive match.
                            while (sqlReader.Read())
                            {
                                VisMobileCustomer customer = new VisMobileCustomer();
                                customer.Id = clsDbase.ToInt32(sqlReader["MID"]);
                                customer.NameOther = clsDbase.ToString(sqlReader["ANa"]);
                                customer.NameEnglish = clsDbase.ToString(sqlReader["ENa"]);
                                customer.Number = clsDbase.ToString(sqlReader["MNo"]);
                                customer.TaxIdNumber = clsDbase.ToString(sqlReader["TaxNum"]);
                                customer.Email = clsDbase.ToString(sqlReader["EMail"]);
                                customer.Code = clsDbase.ToString(sqlReader["Code"]);
                                customer.Aid = clsDbase.ToInt32(sqlReader["Aid"]);
                                customer.IdentityNumber = clsDbase.ToString(sqlReader["IdentityNumber"]);
                                customer.IdentityType = clsDbase.ToString(sqlReader["IdentityType"]);
                                customer.PostalCode = clsDbase.ToString(sqlReader["PostalCode"]);
                                customer.StreetName = clsDbase.ToString(sqlReader["StreetName"]);
                                customer.AddStreetNumber = clsDbase.ToString(sqlReader["AddStreetNumber"]);
                                customer.BuildingNumber = clsDbase.ToString(sqlReader["BuildingNumber"]);
                                customer.CityName = clsDbase.ToString(sqlReader["CityName"]);
                                customer.DistrictName = clsDbase.ToString(sqlReader["DistrictName"]);
                                customer.Mobile = clsDbase.ToString(sqlReader["Phone"]);
                                aries.Add(customer);
                            }
                        }
                    }
                }
                return await Task.FromResult(aries);
            }
            catch (Exception threY)
            {
                // Before the alert, three fixed substrings of the exception message are swapped
                // for the short labels Server 3, User and Pass, so the displayed text carries the
                // labels in their place.
                string mstr = threY.Message;
                mstr = mstr.Replace("203.0.113.10,1803", "Server 3");
                mstr = mstr.Replace("SQL_USER_PLACEHOLDER", "User");
                mstr = mstr.Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                // The alert is awaited before returning. aries then holds whatever was built
                // before the failure.
                await Application.Current.MainPage.DisplayAlert("Error saving", mstr, "Ok");
                return await Task.FromResult(aries);
            }
        }

        /// <summary>
        /// Reads the customers for the current branch through clsDbase's shared connection instead
        /// of DatabaseManager. Unlike GetCustomers, the query has no ORDER BY, so row order is left
        /// to the server. Any failure returns the list collected so far without an alert.
        /// </summary>
        public async Task<List<VisMobileCustomer>> LoadCustomersList()
        {
            string Con = "";
            string VisSrv = "";
            string VisDB = "";
            string VisUID = "";
            string VisPWD = "";
            string Sqlstr = "";
            int pnBranchPropId = 0;
            List<VisMobileCustomer> aries = new List<VisMobileCustomer>();

            // The four connection settings are read from Preferences before the try; a missing key
            // yields an empty string.
            VisSrv = Preferences.Get("visServerName", "");
            VisDB = Preferences.Get("visServerDataName", "");
            VisUID = Preferences.Get("visSqlName", "");
            VisPWD = Preferences.Get("visSqlPassword", "");
            // A failed conversion leaves pnBranchPropId at 0, which selects the query without a
            // branch filter below.
            try
            {
                pnBranchPropId = clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
            }
            catch (Exception em) { }
            // As in GetCustomers, only a stored "1" adds integrated security to the connection
            // string.
            string lastChar = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            try
            {
                // Server, user and password may be replaced by GetConnectionData before the
                // connection string is assembled.
                clsDbase.GetConnectionData(ref VisSrv, ref VisUID, ref VisPWD);
                Con = "Data Source=" + VisSrv + ";Initial Catalog = " + VisDB + ";User Id =" + VisUID + ";Password =" + VisPWD + ";Connection Timeout=" + GetTimeOut() + lastChar;
                // Db_Connect is given the connection string, and its outcome is judged through
                // clsModule.DB_SQLConn. If that connection is not Open, no query runs and the
                // empty list is returned.
                clsDbase.Db_Connect(Con);

                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    // Same branch rule as GetCustomers: id 0 lists all customers, any other id
                    // adds BranchID =0 OR BranchID equal to it.
                    if (pnBranchPropId == 0)
                        Sqlstr = "SELECT MID, ANa, ENa, MNo, TaxNum, EMail, Code, AID, IdentityNumber,IdentityType,PostalCode,StreetName,AddStreetNumber,BuildingNumber,CityName,DistrictName, Phone FROM tblCustSupp WHERE MType = 1";
                    else
                        Sqlstr = $@"SELECT MID, ANa, ENa, MNo, TaxNum, EMail, Code, AID, IdentityNumber,IdentityType,PostalCode,StreetName,AddStreetNumber,
                                 BuildingNumber,CityName,DistrictName, Phone FROM tblCustSupp WHERE MType = 1 AND(BranchID =0 OR BranchID={pnBranchPropId})";

                    // clsDbase.GetData takes the connection string as well as the SQL. A null
                    // table leaves the list empty.
                    DataTable odtTable = clsDbase.GetData(Con, Sqlstr);
                    if (odtTable != null)
                    {
                        foreach (DataRow customerDataRow in odtTable.Rows)
                        {
                            VisMobileCustomer customer = new VisMobileCustomer();
                            customer.Id = clsDbase.ToInt32(customerDataRow["MID"]);
                            customer.NameOther = clsDbase.ToString(customerDataRow["ANa"]);
                            customer.NameEnglish = clsDbase.ToString(customerDataRow["ENa"]);
                            customer.Number = clsDbase.ToString(customerDataRow["MNo"]);
                            customer.TaxIdNumber = clsDbase.ToString(customerDataRow["TaxNum"]);
                            customer.Email = clsDbase.ToString(customerDataRow["EMail"]);
                            customer.Code = clsDbase.ToString(customerDataRow["Code"]);
                            customer.Aid = clsDbase.ToInt32(customerDataRow["Aid"]);
                            customer.IdentityNumber = clsDbase.ToString(customerDataRow["IdentityNumber"]);
                            customer.IdentityType = clsDbase.ToString(customerDataRow["IdentityType"]);
                            customer.PostalCode = clsDbase.ToString(customerDataRow["PostalCode"]);
                            customer.StreetName = clsDbase.ToString(customerDataRow["StreetName"]);
                            customer.AddStreetNumber = clsDbase.ToString(customerDataRow["AddStreetNumber"]);
                            customer.BuildingNumber = clsDbase.ToString(customerDataRow["BuildingNumber"]);
                            customer.CityName = clsDbase.ToString(customerDataRow["CityName"]);
                            customer.DistrictName = clsDbase.ToString(customerDataRow["DistrictName"]);
                            customer.Mobile = clsDbase.ToString(customerDataRow["Phone"]);
                            // No null check is needed here, because aries was created at the start
                            // of the method.
                            aries.Add(customer);
                        }
                    }
                }
                return aries;
            }
            catch (Exception)
            {
                // Any exception from connecting, querying or mapping is dropped. Rows mapped
                // before it stay in the returned list.
                return aries;
            }
        }

        /// <summary>
        /// Returns the customers linked to deliverer did through tblDelegateWorkflow, with their
        /// coordinates, sorted by ANa and then ENa. Like GetCustomers, it tries DatabaseManager
        /// first, falls back to a direct connection, and shows an alert if the fallback fails.
        /// </summary>
        public async Task<List<VisMobileCustomer>> GetCustomersByDeliverer(int did)
        {
            List<VisMobileCustomer> aries = null;
            try
            {
                string Con, VisSrv, VisDB, VisUID, VisPWD, Sqlstr = "";
                Con = VisSrv = VisDB = VisUID = VisPWD = "";
                int pnBranchPropId = 0;
                try
                {
                    pnBranchPropId = clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
                }
                catch (Exception em) { }

                // Joins workflow rows to customers on c.AID = d.Aid and keeps the rows whose Did
                // equals did. DISTINCT collapses repeats: if deliverer 7 has three workflow rows
                // for Aid 12, that customer appears once, because every selected column is then
                // identical.
                Sqlstr = $@"SELECT DISTINCT
                                d.Did, d.Aid, c.MID, c.ANa, c.ENa, c.MNo, c.TaxNum, c.EMail, c.Code, c.IdentityNumber,c.IdentityType,
	                            c.PostalCode,c.StreetName,c.AddStreetNumber, c.BuildingNumber,c.CityName,c.DistrictName, c.Phone,
                                c.Latitude, c.Longitude
                            FROM tblDelegateWorkflow d
                            INNER JOIN tblCustSupp c ON c.AID = d.Aid
                            WHERE d.Did = {did}
                            ORDER BY c.ANa, c.ENa";

                DataTable odtTable = new DataTable();
                bool zfbok = false;
                if (aries == null)
                {
                    aries = new List<VisMobileCustomer>();
                    try
                    {
                        odtTable = DatabaseManager.Instance.GetData(Sqlstr);
                        if (odtTable != null)
                        {
                            // As in GetCustomers, zfbok is set before mapping. A mapping failure
                            // keeps the rows added so far and skips the fallback.
                            zfbok = true;
                            foreach (DataRow customerDataRow in odtTable.Rows)
                            {
                                VisMobileCustomer customer = new VisMobileCustomer();

                                customer.Id = clsDbase.ToInt32(customerDataRow["MID"]);
                                customer.NameOther = clsDbase.ToString(customerDataRow["ANa"]);
                                customer.NameEnglish = clsDbase.ToString(customerDataRow["ENa"]);
                                customer.Number = clsDbase.ToString(customerDataRow["MNo"]);
                                customer.TaxIdNumber = clsDbase.ToString(customerDataRow["TaxNum"]);
                                customer.Email = clsDbase.ToString(customerDataRow["EMail"]);
                                customer.Code = clsDbase.ToString(customerDataRow["Code"]);
                                // Here "Aid" resolves to d.Aid, the only Aid column selected,
                                // which the join makes equal to the customer's AID.
                                customer.Aid = clsDbase.ToInt32(customerDataRow["Aid"]);
                                customer.IdentityNumber = clsDbase.ToString(customerDataRow["IdentityNumber"]);
                                customer.IdentityType = clsDbase.ToString(customerDataRow["IdentityType"]);
                                customer.PostalCode = clsDbase.ToString(customerDataRow["PostalCode"]);
                                customer.StreetName = clsDbase.ToString(customerDataRow["StreetName"]);
                                customer.AddStreetNumber = clsDbase.ToString(customerDataRow["AddStreetNumber"]);
                                customer.BuildingNumber = clsDbase.ToString(customerDataRow["BuildingNumber"]);
                                customer.CityName = clsDbase.ToString(customerDataRow["CityName"]);
                                customer.DistrictName = clsDbase.ToString(customerDataRow["DistrictName"]);
                                customer.Mobile = clsDbase.ToString(customerDataRow["Phone"]);
                                // Latitude and Longitude are read only by this method; the other
                                // two methods leave them unset.
                                customer.Latitude = clsDbase.ToDouble(customerDataRow["Latitude"]);
                                customer.Longitude = clsDbase.ToDouble(customerDataRow["Longitude"]);

                                if (aries == null)
                                {
                                    aries = new List<VisMobileCustomer>();
                                }
                                aries.Add(customer);
                            }
                        }
                    }
                    catch (Exception em) { }

                    // The fallback matches GetCustomers, except that the two coordinate columns
                    // are also mapped.
                    if (!zfbok)
                    {
                        VisSrv = Preferences.Get("visServerName", "");
                        VisDB = Preferences.Get("visServerDataName", "");
                        VisUID = Preferences.Get("visSqlName", "");
                        VisPWD = Preferences.Get("visSqlPassword", "");
                        string lastChar = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

                        aries = new List<VisMobileCustomer>();
                        // As in GetCustomers, GetConnectionData may rewrite server, user and
                        // password before the connection string is built from them.
                        clsDbase.GetConnectionData(ref VisSrv, ref VisUID, ref VisPWD);
                        Con = "Data Source=" + VisSrv + ";Initial Catalog = " + VisDB + ";User Id =" + VisUID + ";Password =" + VisPWD + ";Connection Timeout=" + GetTimeOut() + lastChar;

                        using (SqlConnection sqlDbConn = new SqlConnection(Con))
                        {
                            // If the connection does not open here, the exception goes to the
                            // outer catch and aries stays the empty list created just above.
                            sqlDbConn.Open();
                            SqlDataReader sqlReader = new SqlCommand(Sqlstr, sqlDbConn).ExecuteReader();
                            
                            while (sqlReader.Read())
                            {
                                VisMobileCustomer customer = new VisMobileCustomer();
                                customer.Id = clsDbase.ToInt32(sqlReader["MID"]);
                                customer.NameOther = clsDbase.ToString(sqlReader["ANa"]);
                                customer.NameEnglish = clsDbase.ToString(sqlReader["ENa"]);
                                customer.Number = clsDbase.ToString(sqlReader["MNo"]);
                                customer.TaxIdNumber = clsDbase.ToString(sqlReader["TaxNum"]);
                                customer.Email = clsDbase.ToString(sqlReader["EMail"]);
                                customer.Code = clsDbase.ToString(sqlReader["Code"]);
                                customer.Aid = clsDbase.ToInt32(sqlReader["Aid"]);
                                customer.IdentityNumber = clsDbase.ToString(sqlReader["IdentityNumber"]);
                                customer.IdentityType = clsDbase.ToString(sqlReader["IdentityType"]);
                                customer.PostalCode = clsDbase.ToString(sqlReader["PostalCode"]);
                                customer.StreetName = clsDbase.ToString(sqlReader["StreetName"]);
                                customer.AddStreetNumber = clsDbase.ToString(sqlReader["AddStreetNumber"]);
                                customer.BuildingNumber = clsDbase.ToString(sqlReader["BuildingNumber"]);
                                customer.CityName = clsDbase.ToString(sqlReader["CityName"]);
                                customer.DistrictName = clsDbase.ToString(sqlReader["DistrictName"]);
                                customer.Mobile = clsDbase.ToString(sqlReader["Phone"]);
                                customer.Latitude = clsDbase.ToDouble(sqlReader["Latitude"]);
                                customer.Longitude = clsDbase.ToDouble(sqlReader["Longitude"]);
                                aries.Add(customer);
                            }
                        }
                    }
                }
                return await Task.FromResult(aries);
            }
            catch (Exception threY)
            {
                // The same message masking and alert as GetCustomers. aries is the fallback's list
                // here, possibly empty or only partly filled.
                string mstr = threY.Message;
                mstr = mstr.Replace("203.0.113.10,1803", "Server 3");
                mstr = mstr.Replace("SQL_USER_PLACEHOLDER", "User");
                mstr = mstr.Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");

                await Application.Current.MainPage.DisplayAlert("Error saving", mstr, "Ok");
                return await Task.FromResult(aries);
            }
        }
    }
}
