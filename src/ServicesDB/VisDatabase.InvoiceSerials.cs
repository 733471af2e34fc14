/*
 * Writes the serial-number records for one invoice, using the caller's open connection and
 * transaction for every command. In edit mode it first detaches the invoice from the serial rows
 * it already touched and deletes its movement rows. Then, for each serial, it resolves a line GUID
 * and a price from the invoice details. It checks whether the serial row exists and updates or
 * inserts a tblMatSerial row, choosing the columns by the invoice type code. A second pass
 * rewrites one tblMatMovesSerial row per serial and adds location data where a serial has a
 * location. The first pass writes the resolved LnGuid and Price back onto each serial object, and
 * the second pass reads them, so the two loops must stay in this order.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// IID is the invoice row id and is written into whichever link column the type code
        /// selects. iPrice goes into every Price column, while the per-serial price resolved below
        /// only reaches AddLocationData. Ed switches on the edit-mode clearing. ITp is passed only
        /// to AddLocationData. The Mid argument is used for the edit-mode clearing and is then
        /// overwritten inside the serial loop.
        /// </summary>
        private void SaveSerialData(List<clsMatSerial> MatSerials, VisInvoiceInfo Item, int IID, string mvNum,
            int wid, double iPrice, SqlConnection conObj, SqlTransaction mySqlTrans, bool Ed, int ITp,int Mid)
        {
            // sre and IID2 are filled by reference in GetIsSerialExist and then go into the WHERE
            // clause of the update statements. srno counts only the serial rows actually written,
            // starting at 1.
            bool bn = false;
            int sre = 0, IID2 = 0, ceSID = 0, srno = 0, itmord = 0;
            string ssql = string.Empty, LnGuid = string.Empty;
            double Price = 0;

            string sdt;
            // The invoice date becomes a MM/dd/yyyy string used for SDate1/SDate2 and for the
            // movement Date. An invalid or unset date falls back to today.
            if (clsDbase.IsDate(Item.GetIDate) == false)
            {
                sdt = DateTime.Today.ToString("MM/dd/yyyy");
            }
            else
            {
                sdt = Item.GetIDate.ToString("MM/dd/yyyy");
            }

            var dtb = new DataTable();
            var comm = conObj.CreateCommand();

            string dbconstring = clsModule.DB_ConnString;

        
            // Builds an IN-list of every serial in the input so that the edit-mode clearing and
            // the movement deletes touch only these serials. Each serial is quoted, and embedded
            // single quotes are doubled.
            string mysr = string.Empty;
            foreach (var myser in MatSerials)
            {
                if (mysr == "")
                {
                    // Example: the serials A1 and O'B yield 'A1','O''B'. A null Serial becomes an
                    // empty quoted entry '' because the null-conditional result concatenates as
                    // empty.
                    mysr = "'" + myser.Serial?.Replace("'", "''") + "'";
                }
                else
                {
                    mysr += ",'" + myser.Serial?.Replace("'", "''") + "'";
                }
            }
            // With no serials the filter stays empty, so the later UPDATE and DELETE statements
            // are restricted only by invoice id, type and Mid.
            if (mysr != "")
            {
                mysr = " AND(Serial IN(" + mysr + ")) ";
            }
            
            // Editing an existing invoice first frees its earlier links, so the loop below can
            // rewrite them without leftover references.
            if (Ed == true)
            {
                // For types 22 and 43 the invoice is stored in the second-side columns (IID2,
                // INum2, PropId2, IType2). Those are reset to 0/null and Blocked is cleared for
                // matching rows of this invoice.
                if (Item.GetIType == 22 || Item.GetIType == 43)
                {
                    ssql = string.Format("Update tblMatSerial Set IID2=0, INum2=null, PropId2=0, Blocked=0, IType2=0  WHERE IID2={0} AND Mid={1} {2}", IID, Mid, mysr);
                    clsDbase.SaveAnyDataTableAsync(conObj, mySqlTrans, ssql);

                }

                // For types 20 and 42 the first-side columns (IID, INum, PropId, IType) are reset
                // instead, again only for this invoice, this Mid and the listed serials.
                if (Item.GetIType == 20 || Item.GetIType == 42)
                {
                    ssql = string.Format("Update tblMatSerial Set IID=0, INum=null, PropId=0, Blocked=0, IType=0  WHERE IID={0} AND Mid={1} {2}", IID, Mid, mysr);
                    clsDbase.SaveAnyDataTableAsync(conObj, mySqlTrans, ssql);
                }

                clsDbase.SaveAnyDataTableAsync(conObj, mySqlTrans, ssql);
           

                // Movement rows for this invoice type, invoice id and Mid are removed for the
                // listed serials. They are written again at the end of the method.
                ssql = string.Format("DELETE FROM tblMatMovesSerial WHERE IType={0} AND IID={1} AND Mid={2} {3}", Item.GetIType, IID,Mid, mysr);
                clsDbase.SaveAnyDataTableAsync(conObj, mySqlTrans, ssql);


            }

            // Nothing is written when there are no serials or when the invoice id is not positive.
            // The edit-mode clearing above has still run in that case.
            if (MatSerials.Count > 0 && IID > 0)
            {
                // srno supplies both Ord and rLine of each written tblMatSerial row. It is
                // renumbered from 1 on every save rather than taken from the serial's own rLine.
                srno = 1;
                foreach (var ser in MatSerials)
                {
                    bn = false;
                    // Mid follows the current serial. After the loop it holds the MID of the last
                    // serial in the list, and that value is what the movement delete further down
                    // uses.
                    Mid = ser.MID;

                    // Serials with an empty number are skipped entirely and do not advance srno.
                    if (!string.IsNullOrEmpty(ser.Serial))
                    {
                        // Without its own LnGuid, a serial is matched to an invoice detail line by
                        // line order (rLine against GetOrd) and material id. If no detail matches,
                        // LnGuid keeps the value left by the previous serial in the loop.
                        if (string.IsNullOrEmpty(ser.LnGuid))
                        {
                            var dbi = Item.Details.Where(i => i.GetOrd == ser.rLine && i.GetMID == ser.MID).FirstOrDefault();
                            if (dbi != null)
                            {
                                LnGuid = dbi?.LnGuid;
                            }
                        }
                        else
                        {
                            LnGuid = ser.LnGuid;
                        }

                        // The price lookup runs only when the serial's price is zero or positive.
                        // If nothing matches, or the serial's price is negative, Price keeps the
                        // value from the previous serial (0 for the first).
                        if (ser.Price >= 0)
                        {
                            // This lookup uses the serial's original LnGuid, before the resolved
                            // value is assigned back, so a serial that arrived without a GUID
                            // falls through to the rLine match below.
                            var dbi = Item.Details.Where(i => i.LnGuid == ser.LnGuid && i.GetMID == ser.MID).FirstOrDefault();
                            if (dbi != null)
                            {
                                Price = dbi.GetPrice;
                            }
                            else
                            {
                                var dbn = Item.Details.Where(i => i.GetOrd == ser.rLine && i.GetMID == ser.MID).FirstOrDefault();
                                if (dbn != null)
                                {
                                    Price = dbn.GetPrice;
                                }
                            }

                        }

                        // The resolved GUID and price are stored on the serial object itself. The
                        // @LnGuid parameter below and the second loop's lookup and AddLocationData
                        // call all read these values.
                        ser.LnGuid = LnGuid;
                        ser.Price = Price;
                        // The return value decides between UPDATE and INSERT. The ids it sets by
                        // reference select which existing row the UPDATE targets: sre for types
                        // 20/42 and 21, IID2 for types 22/43 and 23.
                        bn = GetIsSerialExist(ser.Serial, conObj, mySqlTrans, ref sre, ref IID2, ref ceSID, ref itmord);

                        LnGuid = ser.LnGuid;

                        // Every serial's WID is forced to the warehouse passed in, so all @WID
                        // values and the movement rows use the same warehouse.
                        ser.WID = wid;

                        // Types 20 and 42 write the first-side columns: the invoice goes into
                        // IID/IType/INum/PropID with QIn=1 and the row left unblocked.
                        if (Item.GetIType == 20 || Item.GetIType == 42)
                        {
                            if (bn) //Update
                            {
                                // The existing row is found by the IID returned as sre plus the
                                // serial, and every listed column is overwritten with the values
                                // bound below.
                                ssql = "UPDATE tblMatSerial SET [IID]=@IID,[IType]=@IType,[INum]=@INum,[PropID]=@PropID,[Tp]=@Tp,[Serial]=@Serial,[SDate1]=@SDate1,[ColorID]=@ColorID,[SizeID]=@SizeID,[WID]=@WID,[MID]=@MID,[Quant]=@Quant,[QIn]=@QIn,[WDays]=@WDays,[Note]=@Note,[Ord]=@Ord,[Tag]=@Tag,[rLine]=@rLine,[XCenter]=@XCenter, [iLocationID]=@iLocationID,[LnGuid]=@LnGuid,[OnOrder]=@OnOrder,[Blocked]=@Blocked,[Price]=@Price,[Rate]=@Rate,[Expense]=@Expense,[SaleVal]=@SaleVal Where (IID =" + sre.ToString() + ")AND(Serial =@Serial)";
                            }
                            else//Insert
                            {
                                ssql = "INSERT INTO tblMatSerial ([IID],[IType],[INum],[PropID],[Tp],[Serial],[SDate1],[ColorID],[SizeID],[WID],[MID],[Quant],[QIn],[WDays],[Note],[Ord],[Tag],[rLine],[XCenter],[iLocationID],[LnGuid],[OnOrder],[Blocked],[Price],[Rate],[Expense],[SaleVal]) VALUES(@IID ,@IType ,@INum ,@PropID ,@Tp ,@Serial ,@SDate1 ,@ColorID ,@SizeID ,@WID ,@MID ,@Quant ,@QIn ,@WDays ,@Note ,@Ord ,@Tag ,@rLine, @XCenter, @iLocationID, @LnGuid,@OnOrder,@Blocked,@Price,@Rate,@Expense, @SaleVal)";
                            }

                            var comd = new SqlCommand(ssql, conObj, mySqlTrans);
                            comd.CommandType = CommandType.Text;
                            comd.Parameters.AddWithValue("@IID", IID);
                            comd.Parameters.AddWithValue("@IType", Item.GetIType);
                            comd.Parameters.AddWithValue("@INum", mvNum);
                            comd.Parameters.AddWithValue("@PropID", Item.GetPropID);
                            comd.Parameters.AddWithValue("@Tp", 1);
                            comd.Parameters.AddWithValue("@Serial", ser.Serial);
                            comd.Parameters.AddWithValue("@SDate1", sdt);
                            comd.Parameters.AddWithValue("@ColorID", ser.ColorID);
                            comd.Parameters.AddWithValue("@SizeID", ser.SizeID);
                            comd.Parameters.AddWithValue("@WID", wid);
                            comd.Parameters.AddWithValue("@MID", ser.MID);
                            comd.Parameters.AddWithValue("@Quant", 1);
                            comd.Parameters.AddWithValue("@QIn", 1);
                            comd.Parameters.AddWithValue("@WDays", ser.WDays);
                            // AddWithValue receives the SqlDbType enum as its value, but the
                            // assignment to .Value replaces it at once, so the parameter ends up
                            // holding the note or DBNull. The same pattern is used for XCenter and
                            // LnGuid.
                            comd.Parameters.AddWithValue("@Note", System.Data.SqlDbType.VarChar).Value = !string.IsNullOrEmpty(ser.Note) ? ser.Note : (object)System.DBNull.Value;
                            // Ord and rLine both take the running count. For example, with three
                            // serials where none is skipped, the rows get 1, 2 and 3.
                            comd.Parameters.AddWithValue("@Ord", srno);
                            comd.Parameters.AddWithValue("@Tag", System.DBNull.Value);
                            comd.Parameters.AddWithValue("@rLine", srno);
                            comd.Parameters.AddWithValue("@XCenter", System.Data.SqlDbType.VarChar).Value = !string.IsNullOrEmpty(ser.GetXCenter) ? ser.GetXCenter : (object)System.DBNull.Value;
                            comd.Parameters.AddWithValue("@iLocationID", ser.GetLocation);
                            comd.Parameters.AddWithValue("@LnGuid", System.Data.SqlDbType.VarChar).Value = !string.IsNullOrEmpty(ser.LnGuid) ? ser.LnGuid : (object)System.DBNull.Value;
                            comd.Parameters.AddWithValue("@OnOrder", 1);
                            comd.Parameters.AddWithValue("@Blocked", 0);
                            // The single price passed to the method is stored for every serial,
                            // not the per-serial Price resolved above.
                            comd.Parameters.AddWithValue("@Price", iPrice);
                            comd.Parameters.AddWithValue("@Rate", Item.GetRate);
                            comd.Parameters.AddWithValue("@Expense", ser.Expense);
                            comd.Parameters.AddWithValue("@SaleVal", ser.SaleVal);
                            
                            comd.ExecuteNonQuery();
                            comd.Parameters.Clear();
                            srno += 1;

                        }
                        else if (Item.GetIType == 22 || Item.GetIType == 43)
                        {
                            // Types 22 and 43 write only serials marked Selected whose IID is not
                            // negative. An unselected serial writes nothing and does not advance
                            // srno.
                            if (ser.Selected == true && ser.IID >= 0)
                            {
                                if (bn) //Update
                                {
                                    // The update targets the row whose IID2 was returned by
                                    // GetIsSerialExist. The first-side columns stay as they are,
                                    // so both links can coexist on one serial row.
                                    ssql = "UPDATE tblMatSerial SET [IID2]=@IID2,[IType2]=@IType2,[INum2]=@INum2,[PropID2]=@PropID2,[Tp]=@Tp,[Serial]=@Serial,[SDate2]=@SDate2,[ColorID]=@ColorID,[SizeID]=@SizeID,[WID]=@WID,[MID]=@MID,[Quant]=@Quant,[QOut]=@QOut,[WDays2]=@WDays2,[Note]=@Note,[Ord]=@Ord,[Tag]=@Tag,[rLine]=@rLine,[XCenter]=@XCenter, [iLocationID]=@iLocationID,[LnGuid]=@LnGuid,[OnOrder]=@OnOrder,[Blocked]=@Blocked,[Price]=@Price,[Rate]=@Rate,[Expense]=@Expense,[SaleVal]=@SaleVal Where (IID2 =" + IID2.ToString() + ")AND(Serial =@Serial)";
                                }
                                else//Insert
                                {
                                    ssql = "INSERT INTO tblMatSerial ([IID2],[IType2],[INum2],[PropID2],[Tp],[Serial],[SDate2],[ColorID],[SizeID],[WID],[MID],[Quant],[QOut],[WDays2],[Note],[Ord],[Tag],[rLine],[XCenter],[iLocationID],[LnGuid],[OnOrder],[Blocked],[Price],[Rate],[Expense],[SaleVal]) VALUES(@IID2 ,@IType2 ,@INum2 ,@PropID2 ,@Tp ,@Serial ,@SDate2 ,@ColorID ,@SizeID ,@WID ,@MID ,@Quant ,@QOut ,@WDays2 ,@Note ,@Ord ,@Tag ,@rLine, @XCenter ,@iLocationID, @LnGuid,@OnOrder,@Blocked,@Price,@Rate,@Expense,@SaleVal)";
                                }

                                var comd = new SqlCommand(ssql, conObj, mySqlTrans);
                                comd.CommandType = CommandType.Text;
                                comd.Parameters.AddWithValue("@IID2", IID);
                                comd.Parameters.AddWithValue("@IType2", Item.GetIType);
                                comd.Parameters.AddWithValue("@INum2", mvNum);
                                comd.Parameters.AddWithValue("@PropID2", Item.GetPropID);
                                comd.Parameters.AddWithValue("@Tp", 1);
                                comd.Parameters.AddWithValue("@Serial", ser.Serial);
                                comd.Parameters.AddWithValue("@SDate2", sdt);
                                comd.Parameters.AddWithValue("@ColorID", ser.ColorID);
                                comd.Parameters.AddWithValue("@SizeID", ser.SizeID);
                                // ser.WID was set to wid above, so this is the same value the
                                // 20/42 branch binds directly.
                                comd.Parameters.AddWithValue("@WID", ser.WID);
                                comd.Parameters.AddWithValue("@MID", ser.MID);
                                comd.Parameters.AddWithValue("@Quant", 1);
                                comd.Parameters.AddWithValue("@QOut", 1);
                                comd.Parameters.AddWithValue("@WDays2", ser.WDays2);
                                comd.Parameters.AddWithValue("@Note", System.Data.SqlDbType.VarChar).Value = !string.IsNullOrEmpty(ser.Note) ? ser.Note : (object)System.DBNull.Value;
                                comd.Parameters.AddWithValue("@Ord", srno);
                                comd.Parameters.AddWithValue("@Tag", System.DBNull.Value);
                                comd.Parameters.AddWithValue("@rLine", srno);
                                comd.Parameters.AddWithValue("@XCenter", System.Data.SqlDbType.VarChar).Value = !string.IsNullOrEmpty(ser.GetXCenter) ? ser.GetXCenter : (object)System.DBNull.Value;
                                comd.Parameters.AddWithValue("@iLocationID", ser.GetLocation);
                                comd.Parameters.AddWithValue("@LnGuid", System.Data.SqlDbType.VarChar).Value = !string.IsNullOrEmpty(ser.LnGuid) ? ser.LnGuid : (object)System.DBNull.Value;
                                comd.Parameters.AddWithValue("@OnOrder", 1);
                                // These types write Blocked as 1, the opposite of the other three
                                // branches. The edit-mode clearing resets it to 0 before the next
                                // save.
                                comd.Parameters.AddWithValue("@Blocked", 1);
                                comd.Parameters.AddWithValue("@Price", iPrice);
                                comd.Parameters.AddWithValue("@Rate", Item.GetRate);
                                comd.Parameters.AddWithValue("@Expense", ser.Expense);
                                comd.Parameters.AddWithValue("@SaleVal", ser.SaleVal);

                                comd.ExecuteNonQuery();
                                comd.Parameters.Clear();
                                srno += 1;

                            }
                        }

                        else if (Item.GetIType == 21)
                        {
                            // Type 21 links the invoice through RetBuyID instead of IID and is not
                            // gated by Selected. Every non-empty serial is written.
                            if (bn) //Update
                            {
                                ssql = "UPDATE tblMatSerial SET " +
                                      "[RetBuyID]=@RetBuyID,[IType]=@IType,[INum]=@INum,[PropID]=@PropID,[Tp]=@Tp,[Serial]=@Serial,[SDate1]=@SDate1," +
                                      "[ColorID]=@ColorID,[SizeID]=@SizeID,[WID]=@WID,[MID]=@MID,[Quant]=@Quant,[QIn]=@QIn,[WDays]=@WDays,[Note]=@Note,[Ord]=@Ord,[Tag]=@Tag,[rLine]=@rLine,[XCenter]=@XCenter, [iLocationID]=@iLocationID,[LnGuid]=@LnGuid,[OnOrder]=@OnOrder,[Blocked]=@Blocked,[Price]=@Price,[Rate]=@Rate,[Expense]=@Expense,[SaleVal]=@SaleVal " +
                                      "Where (RetBuyID =" + sre.ToString() + ")AND(Serial =@Serial)";
                            }
                            else//Insert
                            {
                                ssql = "INSERT INTO tblMatSerial ([RetBuyID],[IType],[INum],[PropID],[Tp],[Serial],[SDate1],[ColorID],[SizeID],[WID],[MID],[Quant],[QIn],[WDays],[Note],[Ord],[Tag],[rLine],[XCenter],[iLocationID],[LnGuid],[OnOrder],[Blocked],[Price],[Rate],[Expense],[SaleVal]) VALUES(@RetBuyID ,@IType ,@INum ,@PropID ,@Tp ,@Serial ,@SDate1 ,@ColorID ,@SizeID ,@WID ,@MID ,@Quant ,@QIn ,@WDays ,@Note ,@Ord ,@Tag ,@rLine, @XCenter, @iLocationID, @LnGuid,@OnOrder,@Blocked,@Price,@Rate,@Expense,@SaleVal )";
                            }
                            var comd = new SqlCommand(ssql, conObj, mySqlTrans);
                            comd.CommandType = CommandType.Text;
                            comd.Parameters.AddWithValue("@RetBuyID", IID);
                            comd.Parameters.AddWithValue("@IType", Item.GetIType);
                            comd.Parameters.AddWithValue("@INum", mvNum);
                            comd.Parameters.AddWithValue("@PropID", Item.GetPropID);
                            comd.Parameters.AddWithValue("@Tp", 1);
                            comd.Parameters.AddWithValue("@Serial", ser.Serial);
                            comd.Parameters.AddWithValue("@SDate1", sdt);
                            comd.Parameters.AddWithValue("@ColorID", ser.ColorID);
                            comd.Parameters.AddWithValue("@SizeID", ser.SizeID);
                            comd.Parameters.AddWithValue("@WID", ser.WID);
                            comd.Parameters.AddWithValue("@MID", ser.MID);
                            comd.Parameters.AddWithValue("@Quant", 1);
                            // QIn is written as 0 here, where types 20/42 write 1.
                            comd.Parameters.AddWithValue("@QIn", 0);
                            comd.Parameters.AddWithValue("@WDays", ser.WDays);
                            comd.Parameters.AddWithValue("@Note", System.Data.SqlDbType.VarChar).Value = !string.IsNullOrEmpty(ser.Note) ? ser.Note : (object)System.DBNull.Value;
                            comd.Parameters.AddWithValue("@Ord", srno);
                            comd.Parameters.AddWithValue("@Tag", System.DBNull.Value);
                            comd.Parameters.AddWithValue("@rLine", srno);
                            comd.Parameters.AddWithValue("@XCenter", System.Data.SqlDbType.VarChar).Value = !string.IsNullOrEmpty(ser.GetXCenter) ? ser.GetXCenter : (object)System.DBNull.Value;
                            comd.Parameters.AddWithValue("@iLocationID", ser.GetLocation);
                            comd.Parameters.AddWithValue("@LnGuid", System.Data.SqlDbType.VarChar).Value = !string.IsNullOrEmpty(ser.LnGuid) ? ser.LnGuid : (object)System.DBNull.Value;
                            comd.Parameters.AddWithValue("@OnOrder", 1);
                            comd.Parameters.AddWithValue("@Blocked", 0);
                            comd.Parameters.AddWithValue("@Price", iPrice);
                            comd.Parameters.AddWithValue("@Rate", Item.GetRate);
                            comd.Parameters.AddWithValue("@Expense", ser.Expense);
                            comd.Parameters.AddWithValue("@SaleVal", ser.SaleVal);
                            comd.ExecuteNonQuery();
                            comd.Parameters.Clear();
                            srno += 1;

                        }
                        else if (Item.GetIType == 23)
                        {
                            // Type 23 writes only Selected serials whose IID2 is not negative, and
                            // links the invoice through RetSaleID.
                            if (ser.Selected == true && ser.IID2 >= 0)
                            {
                                if (bn) //Update
                                {
                                    ssql = "UPDATE tblMatSerial SET [RetSaleID]=@RetSaleID,[IID2]=@IID2,[IType2]=@IType2,[INum2]=@INum2,[PropID2]=@PropID2,[Tp]=@Tp,[Serial]=@Serial,[SDate2]=@SDate2,[ColorID]=@ColorID,[SizeID]=@SizeID,[WID]=@WID,[MID]=@MID,[Quant]=@Quant,[QOut]=@QOut,[WDays2]=@WDays2,[Note]=@Note,[Ord]=@Ord,[Tag]=@Tag,[rLine]=@rLine,[XCenter]=@XCenter, [iLocationID]=@iLocationID,[LnGuid]=@LnGuid,[OnOrder]=@OnOrder,[Blocked]=@Blocked,[Price]=@Price,[Rate]=@Rate,[Expense]=@Expense,[SaleVal]=@SaleVal Where (IID2 =" + IID2.ToString() + ")AND(Serial =@Serial)";
                                }
                                else//Insert
                                {
                                    ssql = "INSERT INTO tblMatSerial ([RetSaleID],[IID2],[IType2],[INum2],[PropID2],[Tp],[Serial],[SDate2],[ColorID],[SizeID],[WID],[MID],[Quant],[QOut],[WDays2],[Note],[Ord],[Tag],[rLine],[XCenter],[iLocationID],[LnGuid],[OnOrder],[Blocked],[Price],[Rate],[Expense],[SaleVal]) VALUES(@RetSaleID,@IID2,@IType2 ,@INum2 ,@PropID2 ,@Tp ,@Serial ,@SDate2 ,@ColorID ,@SizeID ,@WID ,@MID ,@Quant ,@QOut ,@WDays2 ,@Note ,@Ord ,@Tag ,@rLine, @XCenter ,@iLocationID, @LnGuid,@OnOrder,@Blocked,@Price,@Rate,@Expense,@SaleVal)";
                                }

                                var comd = new SqlCommand(ssql, conObj, mySqlTrans);
                                comd.CommandType = CommandType.Text;
                                comd.Parameters.AddWithValue("@RetSaleID", IID);
                                // The second-side link (IID2, IType2, INum2, PropID2) is cleared
                                // on this row while RetSaleID records the invoice. QOut is also
                                // set to 0 below.
                                comd.Parameters.AddWithValue("@IID2", 0);
                                comd.Parameters.AddWithValue("@IType2", 0);
                                comd.Parameters.AddWithValue("@INum2", System.DBNull.Value);
                                comd.Parameters.AddWithValue("@PropID2", 0);
                                comd.Parameters.AddWithValue("@Tp", 1);
                                comd.Parameters.AddWithValue("@Serial", ser.Serial);
                                comd.Parameters.AddWithValue("@SDate2", sdt);
                                comd.Parameters.AddWithValue("@ColorID", ser.ColorID);
                                comd.Parameters.AddWithValue("@SizeID", ser.SizeID);
                                comd.Parameters.AddWithValue("@WID", ser.WID);
                                comd.Parameters.AddWithValue("@MID", ser.MID);
                                comd.Parameters.AddWithValue("@Quant", 1);
                                comd.Parameters.AddWithValue("@QOut", 0);
                                comd.Parameters.AddWithValue("@WDays2", ser.WDays2);
                                comd.Parameters.AddWithValue("@Note", System.Data.SqlDbType.VarChar).Value = !string.IsNullOrEmpty(ser.Note) ? ser.Note : (object)System.DBNull.Value;
                                comd.Parameters.AddWithValue("@Ord", srno);
                                comd.Parameters.AddWithValue("@Tag", System.DBNull.Value);
                                comd.Parameters.AddWithValue("@rLine", srno);
                                comd.Parameters.AddWithValue("@XCenter", System.Data.SqlDbType.VarChar).Value = !string.IsNullOrEmpty(ser.GetXCenter) ? ser.GetXCenter : (object)System.DBNull.Value;
                                comd.Parameters.AddWithValue("@iLocationID", ser.GetLocation);
                                comd.Parameters.AddWithValue("@LnGuid", System.Data.SqlDbType.VarChar).Value = !string.IsNullOrEmpty(ser.LnGuid) ? ser.LnGuid : (object)System.DBNull.Value;
                                comd.Parameters.AddWithValue("@OnOrder", 1);
                                // Blocked is written as 0 on a sale return, so the unit can be sold again.
                                comd.Parameters.AddWithValue("@Blocked", 0);
                                comd.Parameters.AddWithValue("@Price", iPrice);
                                comd.Parameters.AddWithValue("@Rate", Item.GetRate);
                                comd.Parameters.AddWithValue("@Expense", ser.Expense);
                                comd.Parameters.AddWithValue("@SaleVal", ser.SaleVal);

                                comd.ExecuteNonQuery();
                                comd.Parameters.Clear();
                                srno += 1;

                            }
                        }

                    }

                }

                

                // ID numbers the movement rows separately from srno, so it counts every non-empty
                // serial regardless of type or selection.
                int ID = 1;
                // This delete repeats the earlier one but uses Mid as left by the loop, which is
                // the last serial's MID. It therefore runs even when Ed is false.
                ssql = string.Format("DELETE FROM tblMatMovesSerial WHERE IType={0} AND IID={1} AND Mid={2} {3}", Item.GetIType, IID, Mid, mysr);
                clsDbase.SaveAnyDataTableAsync(conObj, mySqlTrans, ssql);
                // One insert statement is reused. A fresh SqlCommand is built for each serial with
                // its own parameters.
                ssql = "INSERT INTO tblMatMovesSerial ([IId],[IType],[INum],[PropID],[LnGuid],[Quant],[Price],[Serial],[MID],[WID],[ExDate], [ColorID],[SizeID],[WDays],[XCenter],[iLocationID],[Ord],[Tag],[Note],[Date],[Rate],[Expense],[SaleVal])VALUES(@IId ,@IType ,@INum ,@PropID ,@LnGuid ,@Quant ,@Price ,@Serial ,@MID ,@WID ,@ExDate , @ColorID ,@SizeID ,@WDays ,@XCenter ,@iLocationID ,@Ord ,@Tag ,@Note, @Date,@Rate,@Expense,@SaleVal)";

                // A movement row is written for every serial with a number, including serials the
                // type 22/43/23 branches skipped for not being selected.
                foreach (var ser in MatSerials)
                {
                    if (!string.IsNullOrEmpty(ser.Serial))
                    {
                        // Because ser.LnGuid was already resolved in the first loop, a match just
                        // returns that same GUID. When no detail matches, LnGuid keeps the
                        // previous serial's value from this or the earlier loop.
                        var dbi = Item.Details.Where(i => i.LnGuid == ser.LnGuid && i.GetMID == ser.MID).FirstOrDefault();
                        if (dbi != null)
                        {
                            LnGuid = dbi.LnGuid;
                        }
                        var comd = new SqlCommand(ssql, conObj, mySqlTrans);
                        comd.CommandType = CommandType.Text;
                        comd.Parameters.AddWithValue("@IID", IID);
                        comd.Parameters.AddWithValue("@IType", Item.GetIType);
                        comd.Parameters.AddWithValue("@Date", sdt);
                        comd.Parameters.AddWithValue("@INum", mvNum);
                        comd.Parameters.AddWithValue("@PropID", Item.GetPropID);
                        comd.Parameters.AddWithValue("@LnGuid", System.Data.SqlDbType.VarChar).Value = !string.IsNullOrEmpty(LnGuid) ? LnGuid : (object)System.DBNull.Value;
                        comd.Parameters.AddWithValue("@Quant", 1);
                        comd.Parameters.AddWithValue("@Price", iPrice);
                        comd.Parameters.AddWithValue("@Serial", ser.Serial);
                        comd.Parameters.AddWithValue("@MID", ser.MID);
                        comd.Parameters.AddWithValue("@WID", ser.WID);
                        // ExDate comes from the serial's own Sdate1 when it parses as a date.
                        // Otherwise the current date is used, not the invoice date.
                        comd.Parameters.AddWithValue("@ExDate", System.Data.SqlDbType.VarChar).Value = clsDbase.IsDate(ser.Sdate1) == false ? DateTime.Now.ToString("MM/dd/yyyy") : Convert.ToDateTime(ser.Sdate1).ToString("MM/dd/yyyy");
                        comd.Parameters.AddWithValue("@ColorID", ser.ColorID);
                        comd.Parameters.AddWithValue("@SizeID", ser.SizeID);
                        comd.Parameters.AddWithValue("@WDays", ser.WDays);
                        comd.Parameters.AddWithValue("@XCenter", System.Data.SqlDbType.VarChar).Value = !string.IsNullOrEmpty(ser.GetXCenter) ? ser.GetXCenter : (object)System.DBNull.Value;
                        comd.Parameters.AddWithValue("@iLocationID", ser.GetLocation);
                        // Ord here is the movement counter ID, so movement rows are numbered 1, 2,
                        // 3… in list order.
                        comd.Parameters.AddWithValue("@Ord", ID);
                        comd.Parameters.AddWithValue("@Tag", System.DBNull.Value);
                        comd.Parameters.AddWithValue("@Note", System.Data.SqlDbType.VarChar).Value = !string.IsNullOrEmpty(ser.Note) ? ser.Note : (object)System.DBNull.Value;
                        comd.Parameters.AddWithValue("@Rate", Item.GetRate);
                        comd.Parameters.AddWithValue("@Expense", ser.Expense);
                        comd.Parameters.AddWithValue("@SaleVal", ser.SaleVal);
                        comd.ExecuteNonQuery();
                        comd.Parameters.Clear();
                        ID += 1;
                        // Only serials with a positive location id get a location entry. It
                        // carries the per-serial price resolved in the first loop and a quantity
                        // of 1, on the same connection and transaction.
                        if (ser.GetLocation > 0)
                        {
                            AddLocationData(IID, ITp, ser.GetLocation, ser.MID, ser.WID, sdt, ser.Price, 1, 0, 0, "", ser.Note, ser.Serial, conObj, mySqlTrans);
                        }
                    }
                }


            }
        }
    }
}
