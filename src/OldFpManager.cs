using System;
using System.Collections;
using System.Data.OleDb;

namespace dnkp
{
    /// <summary>
    /// Reads the tables of an old version's database for FpManager.UpdateVersion. Each row comes
    /// back as one string with its fields joined by '|', in the order that the matching Update*
    /// method of FpManager splits them. Errors are wrapped in MyException.
    /// </summary>
    public class OldFpManager
    {
        //取旧发票种类
        public static ArrayList Getdm_fp(string path)
        {
            return GetRows(path, "select fpdm, fpmc, fpxe from dm_fp");
        }

        //取旧发票明细
        public static ArrayList Getfpmx(string path)
        {
            return GetRows(path, "select fpdm, fphm, spmc, gg, dw, sl, dj, je from fpmx");
        }

        //取旧发票库存
        public static ArrayList Getkcxx(string path)
        {
            return GetRows(path, "select fpdm, fpqh, fpzh, fpkjh, lrrq, xgrq from kcxx");
        }

        //取旧开票信息
        public static ArrayList Getkpxx(string path)
        {
            return GetRows(path, "select nsrsbh, fpdm, fphm, gfdw, ssqq, ssqz, kprq, tbrq, spmc, fpje, zf, kpr, hyfl from kpxx");
        }

        //取旧系统参数
        public static ArrayList Getxtcs(string path)
        {
            return GetRows(path, "select csmc, csz from xtcs");
        }

        //取旧品名
        public static ArrayList Getpm(string path)
        {
            return GetRows(path, "select pm from pm");
        }

        //读旧数据库，每行各字段以'|'连接
        private static ArrayList GetRows(string path, string sql)
        {
            ArrayList al = new ArrayList();
            OleDbConnection con = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path);
            OleDbDataReader dr = null;
            try
            {
                OleDbCommand cmd = new OleDbCommand();
                cmd.Connection = con;
                cmd.CommandText = sql;
                con.Open();
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    string[] row = new string[dr.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        row[i] = dr.GetValue(i).ToString();
                    }
                    al.Add(string.Join("|", row));
                }
            }
            catch (Exception ex)
            {
                throw new MyException("读取旧数据库出错！", ex);
            }
            finally
            {
                if (dr != null) dr.Close();
                con.Close();
            }
            return al;
        }
    }
}
