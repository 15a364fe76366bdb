/*
 * Checks FpManager against the real fp.db, putting the file back to its shipped bytes before each
 * test. Helpers build fpmx lists, issue invoices under kind 1100 and write straight to a database
 * file through the OleDb classes. MakeOldDb fills an old-version file for UpdateVersion. The tests
 * pin FpManager's return codes: 1 when the work is done, 0 for a duplicate or when nothing is
 * found, and -1 when an error was caught.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.IO;
using dnkp;
using Xunit;

// The calls share one static connection and one fp.db, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dnkp.Tests
{
    public class FpManagerTests
    {
        // fp.db as the build ships it; each test starts from it.
        private static readonly byte[] shipped = File.ReadAllBytes(FpManager.cpath + "fp.db");

        /// <summary>
        /// xUnit builds a new instance for each test, so this constructor restores fp.db every
        /// time; the shipped bytes are read once, when the class is first used.
        /// </summary>
        public FpManagerTests()
        {
            File.WriteAllBytes(FpManager.cpath + "fp.db", shipped);
        }

        /// <summary>
        /// Every line gets sl 2.5, dj 4 and je 10 (2.5 × 4), so n names give a total of 10n.
        /// </summary>
        private static ArrayList Items(params string[] names)
        {
            ArrayList mxxx = new ArrayList();
            foreach (string name in names)
            {
                fpmx mx = new fpmx();
                mx.pm = name;
                mx.gg = "1kg";
                mx.dw = "箱";
                mx.sl = 2.5f;
                mx.dj = 4;
                mx.je = 10;
                mxxx.Add(mx);
            }
            return mxxx;
        }

        /// <summary>
        /// Appends each pm with a trailing ';', so an empty list gives "" and 苹果, 梨 give "苹果;梨;".
        /// </summary>
        private static string Names(ArrayList items)
        {
            string names = "";
            foreach (fpmx mx in items)
            {
                names += mx.pm + ";";
            }
            return names;
        }

        /// <summary>
        /// kprq fills all three date arguments; the amount is fixed at 20, which GetYjdInitialData
        /// later reports as je "20".
        /// </summary>
        private static int Kjfp(string fphm, DateTime kprq, ArrayList mxxx)
        {
            return FpManager.KJFP("123", "1100", fphm, "0", "买方", kprq, kprq, kprq, "货物", 20, "收款人", "开票人", mxxx,
                "00000001", "零售", "");
        }

        // Runs one statement with its values on a database file, past FpManager.
        private static void Exec(string path, string sql, params object[] values)
        {
            OleDbConnection con = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path);
            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = con;
            cmd.CommandText = sql;
            foreach (object value in values)
            {
                // Parameters bind by position, so every value can share the name @v and still
                // fills the statement's @names in order.
                cmd.Parameters.Add("@v", OleDbType.VarChar).Value = value;
            }
            // Closing in finally releases the file even when the statement fails, so the next open
            // isn't blocked.
            try
            {
                con.Open();
                cmd.ExecuteNonQuery();
            }
            finally
            {
                con.Close();
            }
        }

        // An old version's database: one invoice kind, a two-item and a one-item invoice, a range,
        // an issued invoice, three parameters and an item name.
        private static string MakeOldDb()
        {
            // Copying the shipped file gives the old database the same tables without hand-written
            // DDL.
            string old = FpManager.cpath + "old.db";
            File.WriteAllBytes(old, shipped);
            // Clearing xtcs first leaves exactly the three parameter rows inserted below.
            Exec(old, "delete * from xtcs");
            Exec(old, "insert into dm_fp(fpdm, fpmc, fpxe) values(@fpdm, @fpmc, @fpxe)", "3300", "旧发票", "1000");
            // With no column list, the values follow the table's column order: kind, number, name,
            // spec, unit, quantity, price, amount.
            Exec(old, "insert into fpmx values(@fpdm, @fphm, @spmc, @gg, @dw, @sl, @dj, @je)", "3300", "00000007", "桃", "", "斤", 2, 3.5, 7);
            Exec(old, "insert into fpmx values(@fpdm, @fphm, @spmc, @gg, @dw, @sl, @dj, @je)", "3300", "00000007", "李", "", "斤", 1, 3, 3);
            Exec(old, "insert into fpmx values(@fpdm, @fphm, @spmc, @gg, @dw, @sl, @dj, @je)", "3300", "00000008", "杏", "", "斤", 1, 2, 2);
            // The range 00000001–00000100 has last issued number 00000008, which the upgrade must
            // carry over as fpkjh.
            Exec(old, "insert into kcxx(fpdm, fpqh, fpzh, fpkjh, lrrq, xgrq) values(@fpdm, @fpqh, @fpzh, @fpkjh, @lrrq, @xgrq)",
                "3300", "00000001", "00000100", "00000008", new DateTime(2025, 1, 2), new DateTime(2025, 1, 5));
            // kprq falls on 2025-01-05, so after the upgrade this invoice appears in
            // GetYjdInitialData("2025-01-01").
            Exec(old, "insert into kpxx(nsrsbh, fpdm, fphm, gfdw, ssqq, ssqz, kprq, tbrq, spmc, fpje, zf, kpr, hyfl) values(@nsrsbh, @fpdm, @fphm, @gfdw, @ssqq, @ssqz, @kprq, @tbrq, @spmc, @fpje, @zf, @kpr, @hyfl)",
                "999", "3300", "00000007", "买方", new DateTime(2025, 1, 1), new DateTime(2025, 1, 31), new DateTime(2025, 1, 5),
                new DateTime(2025, 1, 5), "水果", 10.0, "N", "开票人", "零售");
            // After the upgrade, the nsrsbh and orien rows surface as cs.nsrsbh and
            // cs.orientation; the other row surfaces through GetCS1("other").
            Exec(old, "insert into xtcs values(@csmc, @csz)", "nsrsbh", "999");
            Exec(old, "insert into xtcs values(@csmc, @csz)", "orien", "1");
            Exec(old, "insert into xtcs values(@csmc, @csz)", "other", "v");
            // The upgrade test finds this name under GetCS1("pm"), not through GetPm.
            Exec(old, "insert into pm values(@pm)", "旧品名");
            return old;
        }

        /// <summary>
        /// lockvalue comes back "0" without being set, which is the shipped unlocked state that
        /// LockAndUnlock also starts from.
        /// </summary>
        [Fact]
        public void SystemParameters()
        {
            Assert.Equal(1, FpManager.ModifyCS("110101000000001"));
            Assert.Equal(1, FpManager.UpdateOrien("1"));
            xtcs cs = new xtcs();
            Assert.True(FpManager.GetCS(ref cs));
            Assert.Equal("110101000000001", cs.nsrsbh);
            Assert.Equal("1", cs.orientation);
            Assert.Equal("0", cs.lockvalue);
        }

        [Fact]
        public void InvoiceKinds()
        {
            Assert.Equal(1, FpManager.AddFp("1100", "普通发票"));
            // The same code with another name returns 0 and keeps the first name, as the
            // GetFpmcByDm check below shows.
            Assert.Equal(0, FpManager.AddFp("1100", "另一名称"));
            Assert.Equal(1, FpManager.AddFp("2200", "农产品"));
            ArrayList all = FpManager.GetDmFp();
            // A count of 2 means the shipped file holds no kinds, and both reads return the kinds
            // in the order they were added.
            Assert.Equal(2, all.Count);
            Assert.Equal("1100", ((dm_fp)all[0]).fpdm);
            Assert.Equal("农产品", ((dm_fp)all[1]).fpmc);
            Assert.Equal("普通发票", FpManager.GetFpmcByDm("1100"));
            // An unknown code yields "" rather than an exception.
            Assert.Equal("", FpManager.GetFpmcByDm("9999"));
        }

        [Fact]
        public void IssueInvoice()
        {
            FpManager.AddFpkc("1100", "00000001", "00000100");
            // Numbers 1–4 are skipped, yet fpkjh becomes 00000005, the number passed in, not the
            // next one in sequence.
            Assert.Equal(1, Kjfp("00000005", DateTime.Now, Items("苹果", "梨")));
            ArrayList items = FpManager.GetFpmx("1100", "00000005");
            Assert.Equal("苹果;梨;", Names(items));
            fpmx mx = (fpmx)items[1];
            Assert.Equal("1kg", mx.gg);
            Assert.Equal("箱", mx.dw);
            Assert.Equal(2.5f, mx.sl);
            Assert.Equal(4, mx.dj);
            Assert.Equal(10, mx.je);
            string fpqh, fpkjh;
            Assert.Equal(1, FpManager.SelectFpkjh("1100", out fpqh, out fpkjh));
            Assert.Equal("00000005", fpkjh);
            // Reissuing 00000005 returns 0 and adds no 桃 line; the first invoice's two lines
            // remain.
            Assert.Equal(0, Kjfp("00000005", DateTime.Now, Items("桃")));
            Assert.Equal("苹果;梨;", Names(FpManager.GetFpmx("1100", "00000005")));
        }

        [Fact]
        public void FailedItemRollsBackTheWholeInvoice()
        {
            FpManager.AddFpkc("1100", "00000001", "00000100");
            ArrayList mxxx = Items("苹果");
            // A string in the list fails the item step after 苹果 has been handled.
            mxxx.Add("不是明细");
            // The -1 comes with a full rollback: no item lines, no issued row for November 2026,
            // and fpkjh is still "".
            Assert.Equal(-1, Kjfp("00000006", new DateTime(2026, 11, 3), mxxx));
            Assert.Empty(FpManager.GetFpmx("1100", "00000006"));
            Assert.Empty(FpManager.GetYjdInitialData("2026-11-01"));
            string fpqh, fpkjh;
            FpManager.SelectFpkjh("1100", out fpqh, out fpkjh);
            Assert.Equal("", fpkjh);
        }

        [Fact]
        public void IssueAgriculturalInvoice()
        {
            FpManager.AddFpkc("2200", "00000001", "00000050");
            // Only a stock range exists for 2200, no kind row, and issuing still succeeds and
            // moves fpkjh to 00000001.
            Assert.Equal(1, FpManager.KJFP_Ncp("123", "2200", "00000001", "1", "农户", DateTime.Now, DateTime.Now, DateTime.Now,
                "粮食", 30, "收款人", "开票人", Items("稻谷", "玉米"), "00000001", "110101190001010000", "电话", "地址", 30, 0.1, 3, ""));
            Assert.Equal("稻谷;玉米;", Names(FpManager.GetFpmx("2200", "00000001")));
            string fpqh, fpkjh;
            FpManager.SelectFpkjh("2200", out fpqh, out fpkjh);
            Assert.Equal("00000001", fpkjh);
        }

        [Fact]
        public void ItemNames()
        {
            Assert.Equal(1, FpManager.AddPm("大米"));
            Assert.Equal(0, FpManager.AddPm("大米"));
            // A name with a single quote round-trips unchanged, and names come back in the order
            // they were added.
            Assert.Equal(1, FpManager.AddPm("O'Brien"));
            Assert.Equal(new ArrayList { "大米", "O'Brien" }, FpManager.GetPm());
        }

        [Fact]
        public void NamedParameters()
        {
            Assert.Equal(1, FpManager.AddCs("dw", "袋"));
            // One name can hold several values; only an exact repeat of a name–value pair returns
            // 0.
            Assert.Equal(1, FpManager.AddCs("dw", "箱"));
            Assert.Equal(0, FpManager.AddCs("dw", "箱"));
            Assert.Equal(new ArrayList { "袋", "箱" }, FpManager.GetCS1("dw"));
            // DelCs removes just that pair and leaves 箱 under dw.
            Assert.Equal(1, FpManager.DelCs("dw", "袋"));
            Assert.Equal(new ArrayList { "箱" }, FpManager.GetCS1("dw"));
            Assert.Empty(FpManager.GetCS1("无此参数"));
        }

        [Fact]
        public void StockRanges()
        {
            string fpqh, fpkjh;
            // With no range yet, SelectFpkjh returns 0.
            Assert.Equal(0, FpManager.SelectFpkjh("1100", out fpqh, out fpkjh));
            Assert.Equal(1, FpManager.AddDownFpkc("1100", "00000101", "00000200", "2026-11-01", "2026-11-02"));
            Assert.Equal(0, FpManager.AddDownFpkc("1100", "00000101", "00000200", "2026-11-01", "2026-11-02"));
            // An unparsable date gives -1 rather than an exception.
            Assert.Equal(-1, FpManager.AddDownFpkc("1100", "00000201", "00000300", "不是日期", "2026-11-02"));
            Assert.Equal(1, FpManager.AddFpkc("1100", "00000001", "00000100"));
            // SelectFpkjh reports the range starting 00000001, not 00000101, which was added
            // earlier, and fpkjh is "" while nothing is issued.
            Assert.Equal(1, FpManager.SelectFpkjh("1100", out fpqh, out fpkjh));
            Assert.Equal("00000001", fpqh);
            Assert.Equal("", fpkjh);

            // 00000101 lies past the range end 00000100, so the update is refused with -1;
            // 00000050 is inside and is accepted.
            Assert.Equal(-1, FpManager.UpdateFpkc("1100", "00000001", "00000100", "00000101"));
            Assert.Equal(1, FpManager.UpdateFpkc("1100", "00000001", "00000100", "00000050"));
            FpManager.SelectFpkjh("1100", out fpqh, out fpkjh);
            Assert.Equal("00000050", fpkjh);

            // A used-up range gives way to the next one.
            FpManager.UpdateFpkc("1100", "00000001", "00000100", "00000100");
            FpManager.SelectFpkjh("1100", out fpqh, out fpkjh);
            // Setting fpkjh to the range end 00000100 uses the range up, so the next range,
            // 00000101–00000200, is reported.
            Assert.Equal("00000101", fpqh);

            Assert.Equal(1, FpManager.DelFpkc("1100", "00000101", "00000200"));
            // Deleting that last usable range brings SelectFpkjh back to 0.
            Assert.Equal(0, FpManager.SelectFpkjh("1100", out fpqh, out fpkjh));
        }

        [Fact]
        public void PaymentSlipsOfAMonth()
        {
            Assert.Equal(1, FpManager.AddYjdData("1100", "2026-11-01", "3", "00000001", "00000003", "60.5", "备注"));
            Assert.Equal(1, FpManager.AddYjdData("1100", "2026-12-01", "1", "00000004", "00000004", "20", ""));
            // A count of 三 is not a number, so the slip is refused with -1.
            Assert.Equal(-1, FpManager.AddYjdData("1100", "2026-11-02", "三", "00000005", "00000005", "20", ""));
            ArrayList slips = FpManager.GetYjdData("2026-11-01");
            Assert.Single(slips);
            fpyjd yjd = (fpyjd)slips[0];
            // The fields come back exactly as passed, including the amount "60.5" as text.
            Assert.Equal("1100|3|00000001|00000003|60.5|备注", yjd.dm + "|" + yjd.fs + "|" + yjd.qh + "|" + yjd.zh + "|" + yjd.xse + "|" + yjd.bz);

            // 23:00 on 30 November still counts in November, while the 1 December invoice below
            // falls outside it.
            Kjfp("00000002", new DateTime(2026, 11, 30, 23, 0, 0), Items("苹果"));
            Kjfp("00000001", new DateTime(2026, 11, 1), Items("梨"));
            Kjfp("00000003", new DateTime(2026, 12, 1), Items("桃"));
            ArrayList issued = FpManager.GetYjdInitialData("2026-11-01");
            Assert.Equal(2, issued.Count);
            // Invoice 00000001 comes back first even though it was issued after 00000002.
            Assert.Equal("00000001", ((kpxx)issued[0]).hm);
            Assert.Equal("00000002", ((kpxx)issued[1]).hm);
            Assert.Equal("20", ((kpxx)issued[1]).je);

            // DelYjd clears only the given month; the December slip stays.
            Assert.Equal(1, FpManager.DelYjd("2026-11-01"));
            Assert.Empty(FpManager.GetYjdData("2026-11-01"));
            Assert.Single(FpManager.GetYjdData("2026-12-01"));
        }

        [Fact]
        public void UploadLogOfLastMonth()
        {
            DateTime thisMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            // The four log dates are the 1st of last month, the last day of last month, the 1st of
            // this month and the last day of the month before that; only the first two count, so
            // in March 2 would count 1 and 28 February but not 1 March or 31 January.
            Assert.Equal(1, FpManager.AddYjdLog("张三", DateTime.Now.ToString("yyyy-MM-dd"), thisMonth.AddMonths(-1).ToString("yyyy-MM-dd"), "1"));
            Assert.Equal(1, FpManager.AddYjdLog("张三", DateTime.Now.ToString("yyyy-MM-dd"), thisMonth.AddDays(-1).ToString("yyyy-MM-dd"), "1"));
            Assert.Equal(1, FpManager.AddYjdLog("张三", DateTime.Now.ToString("yyyy-MM-dd"), thisMonth.ToString("yyyy-MM-dd"), "1"));
            Assert.Equal(1, FpManager.AddYjdLog("张三", DateTime.Now.ToString("yyyy-MM-dd"), thisMonth.AddMonths(-1).AddDays(-1).ToString("yyyy-MM-dd"), "1"));
            Assert.Equal(2, FpManager.GetUploadOpCounts());
        }

        [Fact]
        public void LockAndUnlock()
        {
            // The lock flag starts at 0, LockKp sets it to 1 and UnlockKp sets it back.
            Assert.Equal(0, FpManager.GetLock());
            Assert.Equal(1, FpManager.LockKp());
            Assert.Equal(1, FpManager.GetLock());
            Assert.Equal(1, FpManager.UnlockKp());
            Assert.Equal(0, FpManager.GetLock());
        }

        [Fact]
        public void UpgradeFromOldDatabase()
        {
            // One call copies kinds, item lines, stock, issued invoices, parameters and item names
            // from every table MakeOldDb filled.
            Assert.Equal(1, FpManager.UpdateVersion(MakeOldDb()));

            Assert.Equal("旧发票", FpManager.GetFpmcByDm("3300"));
            Assert.Equal("桃;李;", Names(FpManager.GetFpmx("3300", "00000007")));
            Assert.Equal("杏;", Names(FpManager.GetFpmx("3300", "00000008")));
            string fpqh, fpkjh;
            FpManager.SelectFpkjh("3300", out fpqh, out fpkjh);
            Assert.Equal("00000008", fpkjh);
            ArrayList issued = FpManager.GetYjdInitialData("2025-01-01");
            Assert.Equal("00000007", ((kpxx)Assert.Single(issued)).hm);
            xtcs cs = new xtcs();
            FpManager.GetCS(ref cs);
            Assert.Equal("999", cs.nsrsbh);
            Assert.Equal("1", cs.orientation);
            Assert.Equal(new ArrayList { "v" }, FpManager.GetCS1("other"));
            Assert.Equal(new ArrayList { "旧品名" }, FpManager.GetCS1("pm"));
        }

        [Fact]
        public void SecondUpgradeStopsAtTheInvoicesAlreadyCopied()
        {
            string old = MakeOldDb();
            FpManager.UpdateVersion(old);
            // The second run returns 0 and adds no duplicate lines or issued rows.
            Assert.Equal(0, FpManager.UpdateVersion(old));
            Assert.Equal("桃;李;", Names(FpManager.GetFpmx("3300", "00000007")));
            Assert.Single(FpManager.GetYjdInitialData("2025-01-01"));
        }

        [Fact]
        public void DatabaseIsEncryptedBetweenCalls()
        {
            Assert.Equal(1, FpManager.AddPm("大米"));
            // Once AddPm returns, the file on disk no longer opens as a database, because it was
            // left encrypted.
            Assert.ThrowsAny<Exception>(() => Exec(FpManager.cpath + "fp.db", "select * from pm"));

            // Encrypting twice and opening twice are both safe.
            DBCon.EncryptDB("fp.db");
            // The second EncryptDB found the mark and changed nothing; the second createCon finds
            // the file plain and only builds a new connection.
            DBCon.createCon();
            DBCon.createCon();
            Assert.Equal(new ArrayList { "大米" }, FpManager.GetPm());
        }

        [Fact]
        public void GetDmFpByMc_ReturnsOnlyKindsOfThatName()
        {
            FpManager.AddFp("1100", "普通发票");
            FpManager.AddFp("2200", "农产品");
            ArrayList kinds = FpManager.GetDmFpByMc("农产品");
            Assert.Equal("2200", ((dm_fp)Assert.Single(kinds)).fpdm);
            Assert.Empty(FpManager.GetDmFpByMc("无此名称"));
        }

        [Fact]
        public void Readers_ThrowMyExceptionWhenTheDatabaseCannotBeRead()
        {
            // The text has no mark, so createCon leaves it as it is, and reading it fails inside
            // QueryDb, which raises MyException.
            File.WriteAllText(FpManager.cpath + "fp.db", "not a database");
            Assert.Throws<MyException>(() => FpManager.GetPm());
            // With the file gone, GetCS reports false while the other readers throw MyException.
            File.Delete(FpManager.cpath + "fp.db");
            xtcs cs = new xtcs();
            Assert.False(FpManager.GetCS(ref cs));
            Assert.Throws<MyException>(() => FpManager.GetDmFp());
            Assert.Throws<MyException>(() => FpManager.GetDmFpByMc("农产品"));
            Assert.Throws<MyException>(() => FpManager.GetFpmx("1100", "00000001"));
            Assert.Throws<MyException>(() => FpManager.GetCS1("dw"));
            Assert.Throws<MyException>(() => FpManager.GetYjdData("2026-11-01"));
            Assert.Throws<MyException>(() => FpManager.GetYjdInitialData("2026-11-01"));
            Assert.Throws<MyException>(() => FpManager.GetFpmcByDm("1100"));
            Assert.Throws<MyException>(() => FpManager.GetLock());
            Assert.Throws<MyException>(() => FpManager.GetUploadOpCounts());
            // LockKp writes rather than reads, yet it also throws MyException here.
            Assert.Throws<MyException>(() => FpManager.LockKp());
        }
    }
}
