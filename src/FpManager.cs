/*
 * Stores invoicing data in an OleDb database: invoice types (dm_fp), issued invoices (kpxx,
 * kpxx_ncp) with their items (fpmx), stock ranges (kcxx), item names (pm), system parameters
 * (xtcs), and the yjd_table and yjd_log_table records. Every public method is static. Database
 * work follows one pattern: DBCon.createCon, work on the shared DBCon.oleDbCon connection, close
 * it in finally, then call DBCon.EncryptDB on fp.db before returning. Writers mostly return 1 on
 * success, 0 when a duplicate is found and nothing is written, and -1 on failure, while most
 * readers return lists and wrap unexpected errors in MyException. Issuing an invoice writes
 * kcxx.fpkjh, which SelectFpkjh later reads, and UpdateVersion copies an older database in through
 * OldFpManager and six Update* methods.
 */
using System;
using System.Collections;
using System.Text;
using System.Data.OleDb;
using System.Data;

namespace dnkp
{
	public class FpManager
    {
        /// <summary>
        /// Holds the base directory of the running application, read once when the class is first
        /// used.
        /// </summary>
        public static string cpath = System.AppDomain.CurrentDomain.BaseDirectory;

        //转义SQL字符串中的单引号
        private static string SqlText(string s)
        {
            // Doubles every single quote so the value can sit inside a quoted SQL literal built by
            // concatenation; for example it's becomes it''s. Null is returned as null, and
            // concatenating null in C# adds nothing, so a null argument ends up compared with the
            // empty literal ''.
            return s == null ? s : s.Replace("'", "''");
        }
        
		//取系统参数
        public static bool GetCS(ref xtcs sxtcs)
        {

            // Reads every xtcs row and copies the values of the names nsrsbh, orien and lock into
            // the caller's xtcs through ref. Rows with other names are skipped, and a name that is
            // absent leaves the matching field as the caller set it.
            DBCon.createCon();
            bool b = false;
            OleDbDataReader dr = null;
            try
            {
                // The query is built from a fixed text, so no escaping is involved here.
                dr = DBCon.QueryDb("select csmc,csz from xtcs ");
                while (dr.Read())
                {
                    // Names are matched with ordinal Equals, so case and surrounding spaces must
                    // match exactly; a csmc that is not text throws, which ends the read and gives
                    // false.
                    if (dr.GetString(0).Equals("nsrsbh"))
                    {
                        // csz is read with GetValue and ToString, so a non-text value becomes its
                        // text form, and a null csz gives an empty string because DBNull turns
                        // into "".
                        sxtcs.nsrsbh = dr.GetValue(1).ToString();
                    }
                    else if (dr.GetString(0).Equals("orien"))
                    {
                        sxtcs.orientation = dr.GetValue(1).ToString();
                    }
                    else if (dr.GetString(0).Equals("lock"))
                    {
                        sxtcs.lockvalue = dr.GetValue(1).ToString();
                    }
                }

                // true is set only after the loop has read every row without an exception.
                b = true;

            }
            catch
            {

                // The exception is swallowed; the caller learns only that the read failed, and
                // fields already copied before the failure keep their new values.
                b = false;


            }
            finally
            {
                // The reader is closed before the connection, on both the success and the failure
                // path.
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            // EncryptDB runs only after the connection is closed, here and in every other method
            // of this class that calls it.
            DBCon.EncryptDB("fp.db");

            return b;

        }

        //修改纳税人识别号
        public static int ModifyCS(string nsrsbh)
        {
            // i starts at 1 because the only failure path throws, so the caller sees either 1 or a
            // MyException, never -1.
            int i = 1;

            DBCon.createCon();
            
            OleDbCommand cmd = null;

            try
            {


                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                // This method opens the connection itself, unlike the methods that begin with a
                // QueryDb call.
                DBCon.oleDbCon.Open();

                // The value is escaped with SqlText and placed in a literal. Every xtcs row named
                // nsrsbh is updated, and if no such row exists nothing changes and 1 is still
                // returned.
                cmd.CommandText = "update xtcs set csz='"+SqlText(nsrsbh)+"' where csmc='nsrsbh'";
                cmd.ExecuteNonQuery();


            }
            catch (Exception ex)
            {
                i=-1;
                // The original exception is kept as the inner exception; because the throw leaves
                // the method, EncryptDB below is reached only on the success path.
                throw new MyException("设置纳税人识别号出错", ex);
            }
            finally
            {
                DBCon.oleDbCon.Close();

            }

            DBCon.EncryptDB("fp.db");
            return i;
        }


        //增加发票种类
        public static int AddFp(string fpdm, string fpmc)
        {
            // Returns 1 after inserting a new invoice type, 0 if a dm_fp row with the same fpdm
            // already exists, and -1 on any exception.
            int i = -1;

            DBCon.createCon();
       
            OleDbDataReader dr = null;
            OleDbCommand cmd = null;
            try
            {
                // The existence check concatenates the escaped code, while the insert below uses
                // parameters. The insert runs on the same connection without calling Open, so it
                // depends on QueryDb having left that connection open.
                dr = DBCon.QueryDb("select * from dm_fp where fpdm='"+SqlText(fpdm)+"'");
                if (dr.HasRows)
                {
                    i = 0;
                }
                else
                {
                    cmd = new OleDbCommand();
                    cmd.Connection = DBCon.oleDbCon;
                    // The OleDb provider binds parameters by position, not by name, so the Add
                    // order must follow the column order of dm_fp: code, name, then fpxe, kz1 and
                    // kz2, which are all stored as empty strings.
                    cmd.CommandText = "insert into dm_fp values(@fpdm,@fpmc,@fpxe,@kz1,@kz2)";
                    cmd.Parameters.Add("@fpdm", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fpmc", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@fpxe", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@kz1", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@kz2", OleDbType.VarChar, 50);
                    cmd.Parameters[0].Value = fpdm;
                    cmd.Parameters[1].Value = fpmc;
                    cmd.Parameters[2].Value = "";
                    cmd.Parameters[3].Value = "";
                    cmd.Parameters[4].Value = "";
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    // 1 is set only after ExecuteNonQuery returned without throwing.
                    i = 1;
                }

            }
            catch
            {
                // Any error, including a failed existence query, is reported only as -1, and the
                // exception itself is discarded.
                i = -1;
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");

            return i;
        }

        //开具发票
        public static int KJFP(string nsrsbh,string fpdm,string fphm,string fpzl,string gfdw,DateTime ssqq,DateTime ssqz,
                                DateTime kprq,string spmc,double fpje,string skr,string kpr,ArrayList mxxx,string fpqh,
                                string hyfl,string bz)
        {
            // Issues one invoice. Returns 0 if kpxx already holds the same fpdm and fphm. Returns
            // 1 after the header, all items and the stock update were committed together. Returns
            // -1 if any of them failed and the transaction was rolled back.
            int i = -1;                      

            DBCon.createCon();
            
            OleDbDataReader dr = null;
            OleDbCommand cmd = null;
            // The duplicate check and BeginTransaction sit before the try, so an error in either
            // leaves the method as an exception instead of -1.
            dr = DBCon.QueryDb("select * from kpxx where fpdm='" +SqlText(fpdm)+"' and fphm='"+SqlText(fphm)+"'");
            // The transaction is opened on the connection that QueryDb used, and every command
            // below is attached to it through cmd.Transaction.
            OleDbTransaction tran = DBCon.oleDbCon.BeginTransaction();
            try
            {
                
                // On a duplicate nothing is written, and the transaction is neither committed nor
                // rolled back here; it ends when the connection is closed in finally.
                if (dr.HasRows)
                {
                    i = 0;
                }
                else
                {
                    cmd = new OleDbCommand();
                    cmd.Connection = DBCon.oleDbCon;
                    cmd.Transaction = tran;
                    // The sixteen values are bound by position in the order of the kpxx columns,
                    // so adding or moving a column means changing both the statement and the Add
                    // sequence.
                    cmd.CommandText = "insert into kpxx values(@nsrsbh,@fpdm,@fphm,@fpzl,@gfdw,@ssqq,@ssqz,@kprq,@tbrq,@spmc,@fpje,@zf,@skr,@kpr,@hyfl,@bz)";
                    
                    cmd.Parameters.Add("@nsrsbh", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fpdm", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fphm", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fpzl", OleDbType.VarChar, 2);
                    cmd.Parameters.Add("@gfdw", OleDbType.VarChar, 100);
                    cmd.Parameters.Add("@ssqq", OleDbType.Date);
                    cmd.Parameters.Add("@ssqz", OleDbType.Date);
                    cmd.Parameters.Add("@kprq", OleDbType.Date);
                    cmd.Parameters.Add("@tbrq", OleDbType.Date);
                    cmd.Parameters.Add("@spmc", OleDbType.VarChar, 100);
                    cmd.Parameters.Add("@fpje", OleDbType.Numeric);
                    cmd.Parameters.Add("@zf", OleDbType.VarChar, 1);
                    cmd.Parameters.Add("@skr", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@kpr", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@hyfl", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@bz", OleDbType.VarChar, 100);

                    cmd.Parameters[0].Value = nsrsbh;
                    cmd.Parameters[1].Value = fpdm;
                    cmd.Parameters[2].Value = fphm;
                    cmd.Parameters[3].Value = fpzl;
                    cmd.Parameters[4].Value = gfdw;
                    cmd.Parameters[5].Value = ssqq;
                    cmd.Parameters[6].Value = ssqz;
                    cmd.Parameters[7].Value = kprq;
                    // tbrq takes the same value as kprq; no separate date is passed in for it.
                    cmd.Parameters[8].Value = kprq;
                    cmd.Parameters[9].Value = spmc;
                    cmd.Parameters[10].Value=fpje;
                    // zf is always written as N for a newly issued invoice.
                    cmd.Parameters[11].Value = "N";
                    cmd.Parameters[12].Value = skr;
                    cmd.Parameters[13].Value = kpr;
                    cmd.Parameters[14].Value=hyfl;
                    cmd.Parameters[15].Value = bz;
                    cmd.ExecuteNonQuery();
                    // Clearing the parameters lets the same command object, still inside the
                    // transaction, be reused for the detail inserts with a different parameter
                    // list.
                    cmd.Parameters.Clear();

                    // Each element of mxxx must be an fpmx; any other element throws
                    // InvalidCastException, which rolls back the whole invoice. An empty list
                    // writes a header with no items.
                    for (int j = 0; j < mxxx.Count; j++)
                    {
                        // The detail rows carry fpdm and fphm as their only link to the header,
                        // and GetFpmx reads them back by those same two values.
                        cmd.CommandText = "insert into fpmx values(@fpdm,@fphm,@pm,@gg,@dw,@sl,@dj,@je)";
                        cmd.Parameters.Add("@fpdm", OleDbType.VarChar, 20);
                        cmd.Parameters.Add("@fphm", OleDbType.VarChar, 20);
                        cmd.Parameters.Add("@pm", OleDbType.VarChar, 100);
                        cmd.Parameters.Add("@gg", OleDbType.VarChar, 20);
                        cmd.Parameters.Add("@dw", OleDbType.VarChar, 20);
                        // Quantity, unit price and amount go in as Double here, while KJFP_Ncp
                        // binds the same three fpmx columns as Numeric.
                        cmd.Parameters.Add("@sl", OleDbType.Double);
                        cmd.Parameters.Add("@dj", OleDbType.Double );
                        cmd.Parameters.Add("@je", OleDbType.Double);
                        cmd.Parameters[0].Value = fpdm;
                        cmd.Parameters[1].Value = fphm;
                        cmd.Parameters[2].Value = ((fpmx)mxxx[j]).pm;
                        cmd.Parameters[3].Value = ((fpmx)mxxx[j]).gg;
                        cmd.Parameters[4].Value = ((fpmx)mxxx[j]).dw;
                        cmd.Parameters[5].Value = ((fpmx)mxxx[j]).sl;
                        cmd.Parameters[6].Value = ((fpmx)mxxx[j]).dj;
                        cmd.Parameters[7].Value = ((fpmx)mxxx[j]).je;
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                    }
                    // Records the number just issued as fpkjh on the stock range with this fpdm
                    // and start number fpqh. SelectFpkjh treats a range as used up once fpkjh
                    // equals fpzh, so issuing the last number of a range moves later lookups to
                    // the next range. If no range matches, no row changes and the commit still
                    // happens.
                    cmd.CommandText = "update kcxx set fpkjh='" + SqlText(fphm) + "' where fpdm='" + SqlText(fpdm) +"' and fpqh='"+SqlText(fpqh)+"'" ;
                    cmd.ExecuteNonQuery();


                    // The commit comes after all three kinds of writes, so a failure in any item
                    // or in the stock update leaves no part of the invoice behind.
                    tran.Commit();
                    i = 1;
                    


                }

            }
            catch
            {

                // Rollback is reached for exceptions thrown anywhere in the try, including the
                // casts of mxxx elements and the stock update.
                tran.Rollback();
                i = -1;
                

            }

            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }
        //开具农产品发票
        public static int KJFP_Ncp(string nsrsbh, string fpdm, string fphm, string fpzl, string gfdw_csr, DateTime ssqq, DateTime ssqz,
                                DateTime kprq, string spmc, double fpje, string skr, string kpr, ArrayList mxxx, string fpqh,
                                string sfzh_sh,string dh,string dz,double jsje,double kcl,double se,string bz)
        {
            // Same flow as KJFP, but for the table kpxx_ncp: a duplicate check on fpdm and fphm,
            // then header, items and stock update in one transaction, returning 0, 1 or -1 as KJFP
            // does.
            int i = -1;

            DBCon.createCon();

            OleDbDataReader dr = null;
            OleDbCommand cmd = null;
            // Duplicates are checked only in kpxx_ncp, so the same fpdm and fphm can exist once in
            // kpxx and once here.
            dr = DBCon.QueryDb("select * from kpxx_ncp where fpdm='" + SqlText(fpdm) + "' and fphm='" + SqlText(fphm) + "'");
            OleDbTransaction tran = DBCon.oleDbCon.BeginTransaction();
            try
            {

                if (dr.HasRows)
                {
                    i = 0;
                }
                else
                {
                    cmd = new OleDbCommand();
                    cmd.Connection = DBCon.oleDbCon;
                    cmd.Transaction = tran;
                    // Twenty-one columns are bound by position. The first fourteen follow KJFP,
                    // with gfdw_csr in gfdw's place and hyfl left out, then come sfzh_sh, dh, dz,
                    // jsje, kcl, se and bz. As in KJFP, tbrq copies kprq and zf is N.
                    cmd.CommandText = "insert into kpxx_ncp values(@nsrsbh,@fpdm,@fphm,@fpzl,@gfdw_csr,@ssqq,@ssqz,@kprq,@tbrq,@spmc,@fpje,@zf,@skr,@kpr,@sfzh_sh,@dh,@dz,@jsje,@kcl,@se,@bz)";

                    cmd.Parameters.Add("@nsrsbh", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fpdm", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fphm", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fpzl", OleDbType.VarChar, 2);
                    cmd.Parameters.Add("@gfdw_csr", OleDbType.VarChar, 100);
                    cmd.Parameters.Add("@ssqq", OleDbType.Date);
                    cmd.Parameters.Add("@ssqz", OleDbType.Date);
                    cmd.Parameters.Add("@kprq", OleDbType.Date);
                    cmd.Parameters.Add("@tbrq", OleDbType.Date);
                    cmd.Parameters.Add("@spmc", OleDbType.VarChar, 100);
                    cmd.Parameters.Add("@fpje", OleDbType.Numeric);
                    cmd.Parameters.Add("@zf", OleDbType.VarChar, 1);
                    cmd.Parameters.Add("@skr", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@kpr", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@sfzh_sh", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@dh", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@dz", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@jsje", OleDbType.Numeric);
                    cmd.Parameters.Add("@kcl", OleDbType.Numeric);
                    cmd.Parameters.Add("@se", OleDbType.Numeric);
                    cmd.Parameters.Add("@bz", OleDbType.VarChar, 100);

                    cmd.Parameters[0].Value = nsrsbh;
                    cmd.Parameters[1].Value = fpdm;
                    cmd.Parameters[2].Value = fphm;
                    cmd.Parameters[3].Value = fpzl;
                    cmd.Parameters[4].Value = gfdw_csr;
                    cmd.Parameters[5].Value = ssqq;
                    cmd.Parameters[6].Value = ssqz;
                    cmd.Parameters[7].Value = kprq;
                    cmd.Parameters[8].Value = kprq;
                    cmd.Parameters[9].Value = spmc;
                    cmd.Parameters[10].Value = fpje;
                    cmd.Parameters[11].Value = "N";
                    cmd.Parameters[12].Value = skr;
                    cmd.Parameters[13].Value = kpr;
                    cmd.Parameters[14].Value = sfzh_sh;
                    cmd.Parameters[15].Value = dh;
                    cmd.Parameters[16].Value = dz;
                    cmd.Parameters[17].Value = jsje;
                    cmd.Parameters[18].Value = kcl;
                    cmd.Parameters[19].Value = se;
                    cmd.Parameters[20].Value = bz;
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();

                    // Items go into the same fpmx table as KJFP's items, keyed only by fpdm and
                    // fphm, so GetFpmx returns them the same way.
                    for (int j = 0; j < mxxx.Count; j++)
                    {
                        cmd.CommandText = "insert into fpmx values(@fpdm,@fphm,@pm,@gg,@dw,@sl,@dj,@je)";
                        cmd.Parameters.Add("@fpdm", OleDbType.VarChar, 20);
                        cmd.Parameters.Add("@fphm", OleDbType.VarChar, 20);
                        cmd.Parameters.Add("@pm", OleDbType.VarChar, 100);
                        cmd.Parameters.Add("@gg", OleDbType.VarChar, 20);
                        cmd.Parameters.Add("@dw", OleDbType.VarChar, 20);
                        cmd.Parameters.Add("@sl", OleDbType.Numeric);
                        cmd.Parameters.Add("@dj", OleDbType.Numeric);
                        cmd.Parameters.Add("@je", OleDbType.Numeric);
                        cmd.Parameters[0].Value = fpdm;
                        cmd.Parameters[1].Value = fphm;
                        cmd.Parameters[2].Value = ((fpmx)mxxx[j]).pm;
                        cmd.Parameters[3].Value = ((fpmx)mxxx[j]).gg;
                        cmd.Parameters[4].Value = ((fpmx)mxxx[j]).dw;
                        cmd.Parameters[5].Value = ((fpmx)mxxx[j]).sl;
                        cmd.Parameters[6].Value = ((fpmx)mxxx[j]).dj;
                        cmd.Parameters[7].Value = ((fpmx)mxxx[j]).je;
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                    }
                    // This stock update matches KJFP's and marks the same kcxx range, so both
                    // invoice kinds draw their numbers from the shared stock table.
                    cmd.CommandText = "update kcxx set fpkjh='" + SqlText(fphm) + "' where fpdm='" + SqlText(fpdm) + "' and fpqh='" + SqlText(fpqh) + "'";
                    cmd.ExecuteNonQuery();

                    tran.Commit();
                    i = 1;

                }

            }
            catch
            {

                tran.Rollback();
                i = -1;
            }

            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }
        //获取发票种类信息
        public static ArrayList GetDmFp()
        {
            // Returns one dm_fp per row of the dm_fp table, in the order the provider returns
            // them; an empty table gives an empty list.
            ArrayList al = new ArrayList();
            dm_fp fp;
            fp = new dm_fp();

            DBCon.createCon();
            
            OleDbDataReader dr = null;
            try
            {

                dr = DBCon.QueryDb("select * from dm_fp ");
                while (dr.Read())
                {
                    fp.fpdm = dr.GetString(0);
                    if (dr.GetString(1) == null) { fp.fpmc = ""; }
                    else { fp.fpmc=dr.GetString(1); }
                    al.Add(fp);
                }

            }
            catch(MyException ex)
            {
                // A MyException raised inside the try is passed on unchanged, and any other
                // exception is wrapped with a message, so errors from the read reach the caller as
                // MyException.
                throw ex;

            }
            catch (Exception ex)
            {
                throw new MyException("取发票代码出错！", ex);
                

            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return al;

        }

        //根据发票名称获取发票种类信息
        public static ArrayList GetDmFpByMc(string fpmc)
        {
            // Reads all of dm_fp and keeps the rows whose name equals fpmc by C# string equality,
            // which is case-sensitive and ordinal; since the comparison happens in code, fpmc
            // needs no escaping. A name that matches nothing gives an empty list.
            ArrayList al = new ArrayList();
            dm_fp fp;
            fp = new dm_fp();

            DBCon.createCon();
            
            OleDbDataReader dr = null;
            try
            {

                dr = DBCon.QueryDb("select * from dm_fp");
                while (dr.Read())
                {
                    fp.fpdm = dr.GetString(0);
                    if (dr.GetString(1) == null) { fp.fpmc = ""; }
                    else { fp.fpmc = dr.GetString(1); }
                    if (fp.fpmc == fpmc) { al.Add(fp); }
                }

            }
            catch (MyException ex)
            {
                throw ex;

            }
            catch (Exception ex)
            {
                throw new MyException("取发票代码出错！", ex);


            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return al;

        }

        //获取发票明细
        public static ArrayList GetFpmx(string fpdm,string fphm)
        {
            // Returns the items of one invoice, matched on fpdm and fphm, as fpmx objects; columns
            // are read by position in the order KJFP inserts them.
            ArrayList al = new ArrayList();
            fpmx mx;
            mx = new fpmx();

            DBCon.createCon();
            
            OleDbDataReader dr = null;
            try
            {
                
                // Both keys are escaped with SqlText before being placed in the literals.
                dr = DBCon.QueryDb("select * from fpmx where fpdm='"+SqlText(fpdm)+"' and fphm='"+SqlText(fphm)+"'");
                while (dr.Read())
                {
                    mx.pm = dr.GetString(2);
                    mx.gg = dr.GetString(3);
                    mx.dw = dr.GetString(4);
                    // sl is read with GetFloat, which performs no conversion, so the column must
                    // hold single-precision numbers; any other type throws and reaches the caller
                    // as MyException.
                    mx.sl = dr.GetFloat(5);
                    mx.dj = dr.GetDouble(6);
                    mx.je = dr.GetDouble(7);
                    al.Add(mx);
                }

            }
            catch(MyException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new MyException("取发票明细出错！", ex);
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return al;

        }

        //获取品名
        public static ArrayList GetPm()
        {
            // Returns the first column of every pm row as a string, in provider order.
            ArrayList al = new ArrayList();

            DBCon.createCon();
            
            OleDbDataReader dr = null;
            try
            {

                dr = DBCon.QueryDb("select * from pm " );
                while (dr.Read())
                {
                    al.Add(dr.GetString(0));
                }

            }
            catch (MyException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new MyException("取发票代码出错！", ex);
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return al;

        }

		//增加品名
        public static int AddPm(string pm)
        {
            // Adds an item name to pm unless the same name already exists. Returns 1 when it is
            // inserted, 0 for an existing name and -1 on any error. The check uses = in SQL, so
            // whether case matters is up to the database.
            int i = -1;

            DBCon.createCon();
            
            OleDbDataReader dr = null;
            OleDbCommand cmd = null;
            try
            {

                dr = DBCon.QueryDb("select * from pm where pm='" + SqlText(pm) + "'");
                if (dr.HasRows)
                {
                    i = 0;
                }
                else
                {
                    cmd = new OleDbCommand();
                    cmd.Connection = DBCon.oleDbCon;
                    cmd.CommandText = "insert into pm values(@pm)";
                    cmd.Parameters.Add("@pm", OleDbType.VarChar, 50);
                    cmd.Parameters[0].Value = pm;                    
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    i = 1;
                }

            }
            catch
            {
                i = -1;
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }

        //取系统参数方法二
        public static ArrayList GetCS1(string csmc)
        {
            // Returns every csz stored under one parameter name. The result is a list because xtcs
            // may hold several rows per name: AddCs refuses only repeats of the full name and
            // value pair, and Updatextcspm stores each copied item name as its own pm row.
            ArrayList al = new ArrayList();


            DBCon.createCon();
            
            OleDbDataReader dr = null;
            try
            {

                // The name is escaped; an unknown name returns an empty list rather than an error.
                dr = DBCon.QueryDb("select csz from xtcs where csmc='" + SqlText(csmc) + "' ");
                while (dr.Read())
                {
                    al.Add(dr.GetString(0));
                }

            }
            catch (MyException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new MyException("取参数出错！", ex);
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return al;

        }
		
		//增加系统参数
        public static int AddCs(string csmc,string csz)
        {
            // Returns 0 when the exact pair of name and value already exists, 1 after inserting
            // it, and -1 on any error. The same name with a different value is inserted as a new
            // row, which GetCS1 then returns alongside the old one.
            int i = -1;

            DBCon.createCon();
            
            OleDbDataReader dr = null;
            OleDbCommand cmd = null;
            try
            {

                // Both name and value take part in the duplicate check, so this does not replace
                // an existing value.
                dr = DBCon.QueryDb("select * from xtcs where csmc='" + SqlText(csmc) + "' and csz='"+SqlText(csz)+"'");
                if (dr.HasRows)
                {
                    i = 0;
                }
                else
                {
                    cmd = new OleDbCommand();
                    cmd.Connection = DBCon.oleDbCon;
                    cmd.CommandText = "insert into xtcs values(@csmc,@csz)";
                    cmd.Parameters.Add("@csmc", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@csz", OleDbType.VarChar, 100);
                    cmd.Parameters[0].Value = csmc;
                    cmd.Parameters[1].Value = csz;
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    i = 1;
                }

            }
            catch
            {
                i = -1;
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }


        //删除系统参数
        public static int DelCs(string csmc, string csz)
        {
            // Deletes every xtcs row with this name and value. The count from ExecuteNonQuery is
            // not read, so 1 is returned whether or not a row matched, and -1 means only that the
            // command failed.
            int i = -1;

            DBCon.createCon();

            OleDbCommand cmd = null;
            try
            {

                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                cmd.CommandText = "delete * from xtcs where csmc=@csmc and csz=@csz";
                cmd.Parameters.Add("@csmc", OleDbType.VarChar, 50);
                cmd.Parameters.Add("@csz", OleDbType.VarChar, 100);
                cmd.Parameters[0].Value = csmc;
                cmd.Parameters[1].Value = csz;
                // The connection is opened only after the command is built; no QueryDb call
                // precedes it here, so opening it is this method's own job.
                DBCon.oleDbCon.Open();
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                i = 1;

            }
            catch
            {
                i = -1;
            }
            finally
            {
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }

        //手动修改打印方向
        public static int UpdateOrien(string orien)
        {
            // Works like ModifyCS for the orien row: it returns 1 or throws MyException, and an
            // absent orien row is not created.
            int i = 1;
            
            DBCon.createCon();
            OleDbCommand cmd = null;
           
            try
            {
                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                DBCon.oleDbCon.Open();

                cmd.CommandText = "update xtcs set csz='"+SqlText(orien)+"' where csmc='orien'";
                cmd.ExecuteNonQuery();                

                
            }
            catch (Exception ex)
            {
                i = -1;
                throw new MyException("设置打印方向出错！",ex);
            }
            finally
            {
                DBCon.oleDbCon.Close();
            }

            DBCon.EncryptDB("fp.db");
            return i;
        }

        //增加发票库存
        public static int AddFpkc(string fpdm, string fpqh,string fpzh)
        {
            // Adds a stock range with no duplicate check, unlike AddDownFpkc. fpkjh starts as an
            // empty string, which SelectFpkjh counts as not used up because it differs from fpzh,
            // and lrrq and xgrq both get the current local time.
            int i = -1;

            DBCon.createCon();

            OleDbCommand cmd = null;
            try
            {
                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                DBCon.oleDbCon.Open();
                // The eight values follow the kcxx column order; kz1 and kz2 are empty strings.
                cmd.CommandText = "insert into kcxx values(@fpdm,@fpqh,@fpzh,@fpkjh,@lrrq,@xgrq,@kz1,@kz2)";
                cmd.Parameters.Add("@fpdm", OleDbType.VarChar, 20);
                cmd.Parameters.Add("@fpqh", OleDbType.VarChar, 20);
                cmd.Parameters.Add("@fpzh", OleDbType.VarChar, 20);
                cmd.Parameters.Add("@fpkjh", OleDbType.VarChar, 20);
                cmd.Parameters.Add("@lrrq", OleDbType.Date);
                cmd.Parameters.Add("@xgrq", OleDbType.Date);
                cmd.Parameters.Add("@kz1", OleDbType.VarChar, 50);
                cmd.Parameters.Add("@kz2", OleDbType.VarChar, 50);
                cmd.Parameters[0].Value = fpdm;
                cmd.Parameters[1].Value = fpqh;
                cmd.Parameters[2].Value = fpzh;
                cmd.Parameters[3].Value = "";
                cmd.Parameters[4].Value = DateTime.Now;
                cmd.Parameters[5].Value = DateTime.Now;
                cmd.Parameters[6].Value = "";
                cmd.Parameters[7].Value = "";
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                i = 1;

            }
            catch
            {
                i = -1;
            }
            finally
            {
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }

        /// <summary>
        /// 增量下载
        /// </summary>
        public static int AddDownFpkc(string fpdm, string fpqh, string fpzh,string lrrq ,string xgrq)
        {
            // Adds a stock range whose two dates are given as text. Returns 0 when a kcxx row
            // already has the same fpdm, fpqh and fpzh, 1 after inserting, and -1 on any error,
            // including text that does not parse as a date.
            int i = -1;

            DBCon.createCon();

            OleDbDataReader dr = null;
            OleDbCommand cmd = null;
            try
            {
                #region   根据发票代码，发票起号，发票止号查重
                // All three keys must match for a range to count as a duplicate; the same code
                // with a different end number is inserted.
                dr = DBCon.QueryDb("select * from kcxx where fpdm='" + SqlText(fpdm) + "' and fpqh = '" + SqlText(fpqh) + "' and fpzh = '" + SqlText(fpzh) + "'");
                if (dr.HasRows)
                {
                    i = 0;
                }
        
               #endregion

                else
                {
                    
                    cmd = new OleDbCommand();
                    cmd.Connection = DBCon.oleDbCon;
                    cmd.CommandText = "insert into kcxx values(@fpdm,@fpqh,@fpzh,@fpkjh,@lrrq,@xgrq,@kz1,@kz2)";
                    cmd.Parameters.Add("@fpdm", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fpqh", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fpzh", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fpkjh", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@lrrq", OleDbType.Date);
                    cmd.Parameters.Add("@xgrq", OleDbType.Date);
                    cmd.Parameters.Add("@kz1", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@kz2", OleDbType.VarChar, 50);
                    cmd.Parameters[0].Value = fpdm;
                    cmd.Parameters[1].Value = fpqh;
                    cmd.Parameters[2].Value = fpzh;
                    cmd.Parameters[3].Value = "";
		            // Convert.ToDateTime parses with the current culture, and a null string yields
		            // DateTime.MinValue rather than an error.
		            cmd.Parameters[4].Value = Convert.ToDateTime(lrrq);
		            cmd.Parameters[5].Value = Convert.ToDateTime(xgrq);
                    cmd.Parameters[6].Value = "";
                    cmd.Parameters[7].Value = "";
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    i = 1;
                    
                }

            }
            catch (Exception)
            {
                i = -1;
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }

        //修改发票库存
        public static int UpdateFpkc(string fpdm, string fpqh, string fpzh,string fpkjh)
        {
            // Sets the last issued number fpkjh of one stock range and stamps xgrq with the
            // current time. Returns -1 without touching the database when fpkjh lies outside the
            // range, 1 after the update even if no row matched, and -1 on error.
            int i = -1;

            // The range test compares strings, not numbers, so it follows numeric order only when
            // all three have the same length. With fpqh 00000100 and fpzh 00000199, 00000150
            // passes and 00000200 is refused, while 150 is refused because it sorts after
            // 00000199. This early return also skips createCon and EncryptDB.
            if (fpkjh.CompareTo(fpqh) < 0 || fpkjh.CompareTo(fpzh) > 0)
            {
                return i;               
            }

            DBCon.createCon();

            OleDbCommand cmd = null;
            try
            {
                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                DBCon.oleDbCon.Open();
                // The parameters are added as fpkjh, xgrq, fpdm, fpqh, fpzh, matching their order
                // in the statement text, as positional binding needs.
                cmd.CommandText = "update kcxx set fpkjh=@fpkjh,xgrq=@xgrq where fpdm=@fpdm and fpqh=@fpqh and fpzh=@fpzh";
                cmd.Parameters.Add("@fpkjh", OleDbType.VarChar, 20);
                cmd.Parameters.Add("@xgrq", OleDbType.Date);
                cmd.Parameters.Add("@fpdm", OleDbType.VarChar, 20);
                cmd.Parameters.Add("@fpqh", OleDbType.VarChar, 20);
                cmd.Parameters.Add("@fpzh", OleDbType.VarChar, 20);
                cmd.Parameters[0].Value = fpkjh;
                cmd.Parameters[1].Value = DateTime.Now;
                cmd.Parameters[2].Value = fpdm;
                cmd.Parameters[3].Value = fpqh;
                cmd.Parameters[4].Value = fpzh;
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                i = 1;

            }
            catch
            {
                i = -1;
            }
            finally
            {
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }

        //删除发票库存
        public static int DelFpkc(string fpdm,string fpqh,string fpzh)
        {
            // Deletes every kcxx row with this code and range; like DelCs, it returns 1 whether or
            // not a row matched.
            int i = -1;
            DBCon.createCon();
            OleDbCommand cmd = null;
            try
            {
                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                DBCon.oleDbCon.Open();
                cmd.CommandText = "delete * from kcxx where fpdm=@fpdm and fpqh=@fpqh and fpzh=@fpzh";
                cmd.Parameters.Add("@fpdm", OleDbType.VarChar, 20);
                cmd.Parameters.Add("@fpqh", OleDbType.VarChar, 20);
                cmd.Parameters.Add("@fpzh", OleDbType.VarChar, 20);
                cmd.Parameters[0].Value = fpdm;
                cmd.Parameters[1].Value = fpqh;
                cmd.Parameters[2].Value = fpzh;
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                i = 1;

            }
            catch
            {
                i = -1;
            }
            finally
            {
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }

        //查询开具发票代码
        public static int SelectFpkjh(string fpdm,out string fpqh,out string fpkjh)
        {
            // Finds the current stock range for an invoice code. Among the kcxx rows of fpdm whose
            // fpkjh is null or differs from fpzh, it takes the smallest fpqh and returns that
            // range's start and last issued numbers through the out values. Returns 1 when a range
            // is found, 0 when no range of the code is left, and -1 on error.
            int i = -1;

            DBCon.createCon();

            OleDbDataReader dr = null;
            // Both outputs are set before the try, so they are empty strings unless a row is read.
            fpqh = "";
            fpkjh = "";
            try
            {
                // min is taken over text, so with start numbers of equal length the lowest number
                // wins; for example, of ranges starting at 00000100 and 00000200, the first is
                // chosen until its fpkjh reaches its fpzh.
                dr = DBCon.QueryDb("SELECT fpqh,fpkjh FROM kcxx WHERE fpdm='" + SqlText(fpdm) + "' and fpqh in (SELECT min(fpqh) FROM kcxx WHERE fpdm='" + SqlText(fpdm) + "' And (fpkjh Is Null Or fpkjh<>fpzh))");
                if (dr.HasRows)
                {

                    // Only the first returned row is read.
                    if (dr.Read())
                    {
                        fpqh = dr.GetString(0);
                        fpkjh = dr.GetString(1);
                    }
                    i=1;

                }
                else
                {
                    i = 0;
                }
               
            }
            catch
            {
                i = -1;
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }

        //增加已缴单数据
        public static int AddYjdData(string fpdm,string tkny,string fs,string qshm,string zzhm,string xse,string bz)
        {
            // Stores one row in yjd_table: tkny goes to fprq as a date, fs to fpfs as an integer,
            // and xse to fpxse as a double. All three conversions run inside the try, so text that
            // is not a date or a number returns -1 and nothing is written.
            int i = -1;

            DBCon.createCon();
            OleDbCommand cmd = null;
            try
            {
                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                DBCon.oleDbCon.Open();
                // The statement names its target columns, so the parameter order only has to
                // follow this list, not the table layout.
                cmd.CommandText = "insert into yjd_table(fpdm,fprq,fpfs,fpqh,fpzh,fpxse,fpbz) values(@fpdm,@fprq,@fpfs,@fpqh,@fpzh,@fpxse,@fpbz)";
                cmd.Parameters.Add("@fpdm", OleDbType.VarChar, 50);
                cmd.Parameters.Add("@fprq", OleDbType.Date);
                cmd.Parameters.Add("@fpfs", OleDbType.Integer);
                cmd.Parameters.Add("@fpqh", OleDbType.VarChar,20);
                cmd.Parameters.Add("@fpzh", OleDbType.VarChar, 20);
                cmd.Parameters.Add("@fpxse", OleDbType.Double);
                cmd.Parameters.Add("@fpbz", OleDbType.VarChar, 50);
                cmd.Parameters[0].Value = fpdm;
                cmd.Parameters[1].Value = Convert.ToDateTime(tkny);
                cmd.Parameters[2].Value = Convert.ToInt32(fs);
                cmd.Parameters[3].Value = qshm;
                cmd.Parameters[4].Value = zzhm;
                cmd.Parameters[5].Value = Convert.ToDouble(xse);
                cmd.Parameters[6].Value = bz;
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                i = 1;

            }
            catch (Exception)
            {
                i = -1;
            }
            finally
            {
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }

        //获取已缴单数据
        public static ArrayList GetYjdData(string kpny)
        {
            // Returns the yjd_table rows whose fprq falls between kpny and the same day one month
            // later, excluding that later day; with kpny on the first of a month, this covers
            // exactly that month.
            ArrayList al = new ArrayList();
            fpyjd yjd;
            yjd = new fpyjd();

            DBCon.createCon();

            OleDbDataReader dr = null;
            // kpny is parsed before the try, so text that is not a date escapes as the
            // conversion's own exception, not as MyException.
            DateTime dtime = Convert.ToDateTime(kpny);
            // AddMonths keeps the day and clamps it to the length of the next month, so a kpny on
            // the 31st ends the range at the last day of a shorter month.
            string date2 = dtime.AddMonths(1).ToString("yyyy-MM-dd");
            try
            {

                // kpny goes into the #...# date literal exactly as the caller gave it, while the
                // upper bound uses the yyyy-MM-dd form.
                dr = DBCon.QueryDb("select fpdm, fpfs, fpqh, fpzh, fpxse, fpbz from yjd_table where fprq >= #" + kpny + "# and fprq < #" + date2 + "#");
                while (dr.Read())
                {
                    yjd.dm = dr.GetString(0);
                    // fpfs and fpxse are returned as text, formatted with the current culture.
                    yjd.fs = dr.GetInt32(1).ToString();
                    yjd.qh = dr.GetString(2);
                    yjd.zh = dr.GetString(3);
                    yjd.xse = dr.GetDouble(4).ToString();
                    yjd.bz = dr.GetString(5);
                    al.Add(yjd);
                }

            }
            catch (MyException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new MyException("取发票明细出错！", ex);
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return al;

        }

        //取已缴单初始数据
        public static ArrayList GetYjdInitialData(string kpny)
        {
            // Returns fpdm, fphm and fpje of the kpxx invoices issued in the month starting at
            // kpny, ordered by code and then number, with month bounds built as in GetYjdData.
            // Only kpxx is read, so invoices written by KJFP_Ncp are not included.
            ArrayList al = new ArrayList();
            kpxx hxx;
            hxx = new kpxx();

            DBCon.createCon();

            OleDbDataReader dr = null;
            DateTime dtime = Convert.ToDateTime(kpny);
            string date2 = dtime.AddMonths(1).ToString("yyyy-MM-dd");
            try
            {

                // The order by clause gives callers the invoices grouped by code and ascending by
                // number within each code, compared as the column type dictates.
                dr = DBCon.QueryDb("select fpdm, fphm, fpje from kpxx where kprq >= #" + kpny + "# and kprq < #" + date2 + "# order by fpdm, fphm");
                while (dr.Read())
                {
                    hxx.dm = dr.GetString(0);
                    hxx.hm = dr.GetString(1);
                    hxx.je = dr.GetDouble(2).ToString();
                    al.Add(hxx);
                }

            }
            catch (MyException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new MyException("取发票明细出错！", ex);
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return al;

        }

        //删除已缴单
        public static int DelYjd(string kpny)
        {
            // Deletes the yjd_table rows of the month starting at kpny, using the same bounds as
            // GetYjdData. The date is parsed before the try, so a bad kpny throws; otherwise the
            // result is 1 even when nothing matched, or -1 on error.
            int i = -1;

            DBCon.createCon();

            OleDbCommand cmd = null;
            string date2 = Convert.ToDateTime(kpny).AddMonths(1).ToString("yyyy-MM-dd");
            try
            {

                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                cmd.CommandText = "delete * from yjd_table where fprq >= #" + kpny + "# and fprq < #" + date2 + "#";
                DBCon.oleDbCon.Open();
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                i = 1;

            }
            catch
            {
                i = -1;
            }
            finally
            {
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
	}

        //增加已缴单操作记录
        public static int AddYjdLog(string tbr, string tbrq, string tkrq,string opflag)
        {
            // Logs one operation in yjd_log_table. The parameter named tkrq fills the column tkyf,
            // which GetUploadOpCounts counts by month. Both date strings are parsed inside the
            // try, so bad input returns -1.
            int i = -1;

            DBCon.createCon();
            OleDbCommand cmd = null;
            try
            {
                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                DBCon.oleDbCon.Open();
                cmd.CommandText = "insert into yjd_log_table(tbr,tbrq,tkyf,opflag) values(@tbr,@tbrq,@tkrq,@opflag)";
                cmd.Parameters.Add("@tbr", OleDbType.VarChar, 50);
                cmd.Parameters.Add("@tbrq", OleDbType.Date);
                cmd.Parameters.Add("@tkrq", OleDbType.Date);
                cmd.Parameters.Add("@opflag", OleDbType.VarChar, 1);
                cmd.Parameters[0].Value = tbr;
                cmd.Parameters[1].Value = Convert.ToDateTime(tbrq);
                cmd.Parameters[2].Value = Convert.ToDateTime(tkrq);
                cmd.Parameters[3].Value = opflag;
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                i = 1;

            }
            catch (Exception)
            {
                i = -1;
            }
            finally
            {
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }

        //获取发票名称
        public static string GetFpmcByDm(string fpdm)
        {
            // Returns the name stored for one invoice code, or an empty string when none exists.
            string fpmc = "";

           DBCon.createCon();

            OleDbDataReader dr = null;           
            try
            {

                dr = DBCon.QueryDb("select fpmc from dm_fp where fpdm = '"+SqlText(fpdm)+"'");
                // If several rows share the code, the loop keeps overwriting fpmc, so the last row
                // read wins.
                while (dr.Read())
                {
                    fpmc = dr.GetString(0);
                }

            }
            catch (MyException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new MyException("取发票明细出错！", ex);
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return fpmc;
        }

        //数据库升级
        public static int UpdateVersion(string path)
        {
            // Copies the data of an older database at path into the current one, one table at a
            // time. Each Update* call commits or rolls back on its own, so a later failure does
            // not undo tables already copied.
            int i = -1;

            ArrayList dm_fplist;
            ArrayList fpmxlist;
            ArrayList kcxxlist;
            ArrayList kpxxlist;
            ArrayList xtcslist;
            ArrayList pmlist;

            // The six reads happen before the try, so an exception from OldFpManager reaches the
            // caller instead of becoming -1.
            dm_fplist = OldFpManager.Getdm_fp(path);
            fpmxlist = OldFpManager.Getfpmx(path);
            kcxxlist = OldFpManager.Getkcxx(path);
            kpxxlist = OldFpManager.Getkpxx(path);
            xtcslist = OldFpManager.Getxtcs(path);
            pmlist = OldFpManager.Getpm(path);

            try
            {
                // Each call turns errors inside its own try into -1, so the catch below sees only
                // exceptions raised before those try blocks, such as when opening the connection
                // or starting a transaction.
                int j = Updatedm_fp(dm_fplist);
                int k = Updatefpmx(fpmxlist);
                int l = Updatekcxx(kcxxlist);
                int m = Updatekpxx(kpxxlist);
                int n = Updatextcs(xtcslist);
                int o = Updatextcspm(pmlist);

                // The sum is 6 only when all six calls returned 1, because none returns more than
                // 1. One duplicate gives 1+1+1+1+1+0 = 5 and a result of 0; six failures give -6
                // and also 0, so a 0 here does not tell a duplicate from an error.
                int x = j + k + l + m + n + o;
                if (x == 6)
                {
                    i = 1;
                }
                else
                {
                    i = 0;
                }

            }
            catch
            {
                // -1 is returned only when an exception escapes one of the Update* calls.
                i = -1;
            }


            
            return i;
        }

        //转移发票代码表
        public static int Updatedm_fp(ArrayList fplist)
        {
            // Inserts each entry, split on | as fpdm|fpmc|fpxe, into dm_fp inside one transaction.
            // There is no duplicate check, so an insert the database refuses rolls back every
            // entry of this call and gives -1. An empty list commits nothing and returns 1.
            int i = -1;
            DBCon.createCon();            
            OleDbCommand cmd = null;
            DBCon.oleDbCon.Open();
            // Open and BeginTransaction sit outside the try, so their errors reach UpdateVersion's
            // catch rather than becoming -1.
            OleDbTransaction tran = DBCon.oleDbCon.BeginTransaction();
            
            try
            {
                
                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                cmd.Transaction = tran;

                
                
                // An entry with fewer than three fields throws IndexOutOfRangeException and rolls
                // the whole table back.
                foreach (string os in fplist)
                {
                    string[] tt = os.Split('|');                    
                    cmd.CommandText = "insert into dm_fp values(@fpdm,@fpmc,@fpxe,@kz1,@kz2)";
                    cmd.Parameters.Add("@fpdm", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fpmc", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@fpxe", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@kz1", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@kz2", OleDbType.VarChar, 50);
                    cmd.Parameters[0].Value = tt[0];
                    cmd.Parameters[1].Value = tt[1];
                    cmd.Parameters[2].Value = tt[2];
                    cmd.Parameters[3].Value = "";
                    cmd.Parameters[4].Value = "";
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }
                
                tran.Commit();
                i = 1;
            }
            catch
            {
                tran.Rollback();
                i = -1;
            }
            finally
            {
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }


        //转移发票明细表
        public static int Updatefpmx(ArrayList fplist)
        {
            // Each entry is fpdm|fphm|spmc|gg|dw|sl|dj|je. The duplicate check below is keyed on
            // fpdm and fphm, and passes over the invoices that this run has inserted, so that every
            // item of an invoice is copied.
            int i = -1;
            DBCon.createCon();            
            OleDbDataReader dr = null;
            OleDbCommand cmd = null;
            DBCon.oleDbCon.Open();
            OleDbTransaction tran = DBCon.oleDbCon.BeginTransaction();

            try
            {
                
                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                cmd.Transaction = tran;

                // Example: the entries A|1|x and A|1|y. After x is inserted, the count for A and 1
                // is 1, but A|1 is in copied, so y is inserted too.
                ArrayList copied = new ArrayList();
                
                foreach (string os in fplist)
                {
                    string[] tt = os.Split('|');
                    int dupCounts = 0;
                    dr = DBCon.QueryDb("select count(*) from fpmx where fpdm = '"+SqlText(tt[0])+"' and fphm = '"+SqlText(tt[1])+"'");
                    while (dr.Read())
                    {
                        dupCounts = dr.GetInt32(0);

                    }
                    // The reader is closed before the insert, so each entry's count and insert run
                    // one after another on the connection.
                    dr.Close();

                    if (dupCounts > 0 && !copied.Contains(tt[0] + "|" + tt[1]))
                    {
                        i = 0;
                        // break leaves the loop for the commit below. Rows inserted before the
                        // first duplicate are kept, the rest of the list is skipped, and 0 is
                        // returned.
                        break;
                    }

                    cmd.CommandText = "insert into fpmx(fpdm, fphm, spmc, gg, dw, sl, dj, je) values(@fpdm, @fphm, @spmc, @gg, @dw, @sl, @dj, @je)";
                    cmd.Parameters.Add("@fpdm", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@fphm", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@spmc", OleDbType.VarChar, 100);
                    cmd.Parameters.Add("@gg", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@dw", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@sl", OleDbType.Integer);
                    cmd.Parameters.Add("@dj", OleDbType.Double);
                    cmd.Parameters.Add("@je", OleDbType.Double);
                    cmd.Parameters[0].Value = tt[0];
                    cmd.Parameters[1].Value =tt[1];
                    cmd.Parameters[2].Value = tt[2];
                    cmd.Parameters[3].Value = tt[3];
                    cmd.Parameters[4].Value = tt[4];
                    // sl is converted with ToInt16, so a quantity with a fraction or above 32767
                    // throws and rolls back the whole table.
                    cmd.Parameters[5].Value = Convert.ToInt16(tt[5]);
                    cmd.Parameters[6].Value = Convert.ToDouble(tt[6]);
                    cmd.Parameters[7].Value = Convert.ToDouble(tt[7]);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    copied.Add(tt[0] + "|" + tt[1]);
                }

                tran.Commit();
                // i still holds 0 after a break, so only a run without a duplicate reports 1.
                if (i != 0) i = 1;
            }
            catch
            {
                tran.Rollback();
                i = -1;
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }


        //转移发票库存表
        public static int Updatekcxx(ArrayList fplist)
        {
            // Entries are fpdm|fpqh|fpzh|fpkjh|lrrq|xgrq. A range already present with the same
            // three keys stops the copy, and the copied fpkjh carries over the last issued number,
            // which SelectFpkjh then uses.
            int i = -1;
            DBCon.createCon();            
            OleDbDataReader dr = null;
            OleDbCommand cmd = null;
            DBCon.oleDbCon.Open();
            OleDbTransaction tran = DBCon.oleDbCon.BeginTransaction();

            try
            {
                
                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                cmd.Transaction = tran;
                
                foreach (string os in fplist)
                {
                    string[] tt = os.Split('|');
                    int dupCounts = 0;
                    dr = DBCon.QueryDb("select count(*) from kcxx where fpdm = '" + SqlText(tt[0]) + "' and fpqh = '" + SqlText(tt[1]) + "' and fpzh = '" + SqlText(tt[2]) + "'");
                    while (dr.Read())
                    {
                        dupCounts = dr.GetInt32(0);

                    }
                    dr.Close();

                    if (dupCounts > 0)
                    {
                        i = 0;
                        // As in Updatefpmx, the break leaves for the commit. Ranges inserted
                        // before the first duplicate stay in, and 0 is returned.
                        break;
                    }
                    
                    // kz1 and kz2 are not in the column list, so they get whatever the table
                    // provides, unlike AddFpkc, which sets them to empty strings.
                    cmd.CommandText = "insert into kcxx(fpdm, fpqh, fpzh, fpkjh, lrrq, xgrq) values(@fpdm, @fpqh, @fpzh, @fpkjh, @lrrq, @xgrq)";
                    cmd.Parameters.Add("@fpdm", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fpqh", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fpzh", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fpkjh", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@lrrq", OleDbType.Date);
                    cmd.Parameters.Add("@xgrq", OleDbType.Date);
                    cmd.Parameters[0].Value = tt[0];
                    cmd.Parameters[1].Value = tt[1];
                    cmd.Parameters[2].Value = tt[2];
                    cmd.Parameters[3].Value = tt[3];
                    cmd.Parameters[4].Value = Convert.ToDateTime(tt[4]);
                    cmd.Parameters[5].Value = Convert.ToDateTime(tt[5]);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }

                tran.Commit();
                if (i != 0) i = 1;
            }
            catch
            {
                tran.Rollback();
                i = -1;
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }

        //转移开票信息表
        public static int Updatekpxx(ArrayList fplist)
        {
            // Entries are split as
            // nsrsbh|fpdm|fphm|gfdw|ssqq|ssqz|kprq|tbrq|spmc|fpje|zf|kpr|hyfl, so the duplicate
            // check uses fields 1 and 2, since field 0 is nsrsbh.
            int i = -1;
            DBCon.createCon();            
            OleDbDataReader dr = null;
            OleDbCommand cmd = null;
            DBCon.oleDbCon.Open();
            OleDbTransaction tran = DBCon.oleDbCon.BeginTransaction();

            try
            {
                string dd = "";
                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                cmd.Transaction = tran;
                
                foreach (string os in fplist)
                {
                    string[] tt = os.Split('|');
                    int dupCounts = 0;
                    dr = DBCon.QueryDb("select count(*) from kpxx where fpdm = '" + SqlText(tt[1]) + "' and fphm = '" + SqlText(tt[2]) + "'");
                    while (dr.Read())
                    {
                        dupCounts = dr.GetInt32(0);

                    }
                    dr.Close();

                    if (dupCounts > 0)
                    {
                        i = 0;
                        // As in Updatefpmx, the break leaves for the commit. Invoices
                        // inserted before the first duplicate stay in, and 0 is returned.
                        break;
                    }
                    cmd.CommandText = "insert into kpxx(nsrsbh, fpdm, fphm, fpzl, gfdw, ssqq, ssqz, kprq, tbrq, spmc, fpje, zf, kpr, hyfl) values(@nsrsbh, @fpdm, @fphm, @fpzl, @gfdw, @ssqq, @ssqz, @kprq, @tbrq, @spmc, @fpje, @zf, @kpr, @hyfl)";
                    cmd.Parameters.Add("@nsrsbh", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fpdm", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fphm", OleDbType.VarChar, 20);
                    cmd.Parameters.Add("@fpzl", OleDbType.VarChar, 2);
                    cmd.Parameters.Add("@gfdw", OleDbType.VarChar, 100);
                    cmd.Parameters.Add("@ssqq", OleDbType.Date);
                    cmd.Parameters.Add("@ssqz", OleDbType.Date);
                    cmd.Parameters.Add("@kprq", OleDbType.Date);                    
                    cmd.Parameters.Add("@tbrq", OleDbType.Date);
                    cmd.Parameters.Add("@spmc", OleDbType.VarChar, 100);
                    cmd.Parameters.Add("@fpje", OleDbType.Double);
                    cmd.Parameters.Add("@zf", OleDbType.VarChar, 1);
                    cmd.Parameters.Add("@kpr", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@hyfl", OleDbType.VarChar, 50);

                    
                    
                    cmd.Parameters[0].Value = tt[0];
                    cmd.Parameters[1].Value = tt[1];
                    cmd.Parameters[2].Value = tt[2];
                    // fpzl is always written as 0 for copied invoices, and skr and bz are not in
                    // the column list.
                    cmd.Parameters[3].Value = "0";
                    cmd.Parameters[4].Value = tt[3];
                    // Each date field is cut at its last space and only the part before it is
                    // parsed, so a value holding a date, a space and a time keeps the date. A
                    // field without a space gives LastIndexOf -1, Substring throws, and the whole
                    // table is rolled back.
                    dd=tt[4].Substring(0,tt[4].LastIndexOf(' '));
                    cmd.Parameters[5].Value = DateTime.Parse(dd);
                    
                    dd=tt[5].Substring(0,tt[5].LastIndexOf(' '));
                    cmd.Parameters[6].Value = DateTime.Parse(dd);

                    dd=tt[6].Substring(0,tt[6].LastIndexOf(' '));
                    cmd.Parameters[7].Value = DateTime.Parse(dd);
                    
                    dd=tt[7].Substring(0,tt[7].LastIndexOf(' '));
                    cmd.Parameters[8].Value = DateTime.Parse(dd);

                    cmd.Parameters[9].Value = tt[8];
                    // The amount is parsed as a double with the current culture.
                    cmd.Parameters[10].Value = Convert.ToDouble(tt[9]);
                    cmd.Parameters[11].Value = tt[10];
                    cmd.Parameters[12].Value = tt[11];
                    cmd.Parameters[13].Value = tt[12];
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }

                tran.Commit();
                if (i != 0) i = 1;
            }
            catch
            {
                tran.Rollback();
                i = -1;
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }

        //转移系统参数表
        public static int Updatextcs(ArrayList fplist)
        {
            // Entries are csmc|csz. nsrsbh and orien overwrite the existing row with the old
            // value. Any other name, lock included, is inserted unless the same name and value
            // pair exists, and such a pair stops the copy with 0.
            int i = -1;
            DBCon.createCon();            
            OleDbDataReader dr = null;
            OleDbCommand cmd = null;
            DBCon.oleDbCon.Open();
            OleDbTransaction tran = DBCon.oleDbCon.BeginTransaction();

            try
            {
                
                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                cmd.Transaction = tran;
                
                foreach (string os in fplist)
                {
                    string[] tt = os.Split('|');
                    // These two names are updated rather than inserted, so no second row is added
                    // for them; if the row is missing, the update changes nothing.
                    if (tt[0].Equals("nsrsbh")||tt[0].Equals("orien"))
                    {
                        cmd.CommandText = "update xtcs set csz=@csz where csmc=@csmc";
                        // OleDb binds by position, and csz stands first here.
                        cmd.Parameters.Add("@csz", OleDbType.VarChar, 100);
                        cmd.Parameters.Add("@csmc", OleDbType.VarChar, 50);
                        cmd.Parameters[0].Value = tt[1];
                        cmd.Parameters[1].Value = tt[0];
                    }
                    else
                    {
                        int dupCounts = 0;
                        dr = DBCon.QueryDb("select count(*) from xtcs where csmc = '" + SqlText(tt[0]) + "' and csz = '" + SqlText(tt[1]) + "'");
                        while (dr.Read())
                        {
                            dupCounts = dr.GetInt32(0);

                        }
                        dr.Close();

                        if (dupCounts > 0)
                        {
                            i = 0;
                            // As in Updatefpmx, the break leaves for the commit. Earlier
                            // parameters stay in, and 0 is returned.
                            break;
                        }
                        cmd.CommandText = "insert into xtcs(csmc, csz) values(@csmc, @csz)";
                        cmd.Parameters.Add("@csmc", OleDbType.VarChar, 50);
                        cmd.Parameters.Add("@csz", OleDbType.VarChar, 100);
                        cmd.Parameters[0].Value = tt[0];
                        cmd.Parameters[1].Value = tt[1];
                    }
                    // One ExecuteNonQuery serves both branches, since each branch only prepares
                    // the command text and its parameters.
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }

                tran.Commit();
                if (i != 0) i = 1;
            }
            catch
            {
                tran.Rollback();
                i = -1;
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }

        //转移品名表
        public static int Updatextcspm(ArrayList fplist)
        {
            // Copies the old item names into xtcs as rows with csmc pm, not into the pm table, so
            // GetCS1 with pm reads them while GetPm does not. There is no duplicate check, and an
            // empty list returns 1.
            int i = -1;
            DBCon.createCon();            
            OleDbCommand cmd = null;
            DBCon.oleDbCon.Open();
            OleDbTransaction tran = DBCon.oleDbCon.BeginTransaction();

            try
            {
                
                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                cmd.Transaction = tran;

                
                foreach (string os in fplist)
                {
                    cmd.CommandText = "insert into xtcs(csmc, csz) values(@csmc, @csz)";
                    cmd.Parameters.Add("@csmc", OleDbType.VarChar, 50);
                    cmd.Parameters.Add("@csz", OleDbType.VarChar, 100);
                    cmd.Parameters[0].Value = "pm";                    
                    cmd.Parameters[1].Value = os;
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }

                tran.Commit();
                i = 1;
            }
            catch
            {
                tran.Rollback();
                i = -1;
            }
            finally
            {
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return i;
        }

        //锁定
        public static int LockKp()
        {
            // Sets the lock parameter to 1. It returns 1 or throws MyException, and changes
            // nothing if no lock row exists. GetLock and GetCS read the value back.
            int i = 1;

            DBCon.createCon();
            OleDbCommand cmd = null;

            try
            {


                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                DBCon.oleDbCon.Open();

                cmd.CommandText = "update xtcs set csz='1' where csmc='lock'";
                cmd.ExecuteNonQuery();


            }
            catch (Exception ex)
            {
                i = -1;
                throw new MyException("锁定出错", ex);
            }
            finally
            {
                DBCon.oleDbCon.Close();
            }

            DBCon.EncryptDB("fp.db");
            return i;
        }

        //解锁
        public static int UnlockKp()
        {
            // The counterpart of LockKp, writing 0 to the same row with the same return and error
            // rules.
            int i = 1;

            DBCon.createCon();
            OleDbCommand cmd = null;

            try
            {


                cmd = new OleDbCommand();
                cmd.Connection = DBCon.oleDbCon;
                DBCon.oleDbCon.Open();

                cmd.CommandText = "update xtcs set csz='0' where csmc='lock'";
                cmd.ExecuteNonQuery();


            }
            catch (Exception ex)
            {
                i = -1;
                throw new MyException("解锁出错", ex);
            }
            finally
            {
                DBCon.oleDbCon.Close();
            }

            DBCon.EncryptDB("fp.db");
            return i;
        }

        //取发票最近上传历史信息
        public static int GetUploadOpCounts()
        {
            // Counts the yjd_log_table rows whose tkyf falls in the previous calendar month, from
            // its first day up to, but not including, the first day of the current month.
            int opcounts = 0;//上月最近上传记录数量

            DBCon.createCon();

            OleDbDataReader dr = null;
            int yy_1, mm_1, yy, mm;
            string d1,d2;
            // AddMonths(-1) handles the change of year: in January the lower bound takes December
            // of the previous year.
            yy_1 = System.DateTime.Now.AddMonths(-1).Year;
            mm_1 = System.DateTime.Now.AddMonths(-1).Month;
            yy = System.DateTime.Now.Year;
            mm = System.DateTime.Now.Month;            
            
            // The bounds are built without zero padding, as year-3-1 rather than the yyyy-MM-dd
            // form used by GetYjdData.
            d1 =yy_1+"-"+mm_1+"-"+"1";
            d2= yy + "-" + mm + "-" + "1";            
            
            try
            {

                dr = DBCon.QueryDb("select count(*) from yjd_log_table where tkyf >= #" + d1 + "# and tkyf < #" + d2 + "#");
                
                while (dr.Read())
                {
                    // count(*) returns one row, so the loop sets opcounts once, and it stays 0
                    // only when no log row falls in the month.
                    opcounts = dr.GetInt32(0);                     
                }

            }
            catch (MyException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new MyException("取发票上传历史信息出错！", ex);
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");
            return opcounts;
        }

        //取锁的状态
        public static int GetLock()
        {
            // Returns the lock value as an integer, or -1 when there is no lock row; after LockKp
            // it is 1 and after UnlockKp 0.
            string locks = "" ;
            int res = -1;

            DBCon.createCon();

            OleDbDataReader dr = null;
            
            try
            {

                dr = DBCon.QueryDb("select csz from xtcs where csmc = 'lock'");

                while (dr.Read())
                {
                    locks = dr.GetString(0);
                }

            }
            catch (MyException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new MyException("取锁定信息出错！", ex);
            }
            finally
            {
                if (dr != null) dr.Close();
                DBCon.oleDbCon.Close();
            }
            DBCon.EncryptDB("fp.db");

            // The conversion runs after the finally and outside the try, so a non-numeric value
            // throws FormatException directly instead of MyException.
            if (locks.Length > 0)
            {
                res = Convert.ToInt32(locks);
            }

            return res;
        }


    }
}
