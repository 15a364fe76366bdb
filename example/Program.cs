/*
 * Issues one invoice from start to finish through FpManager. It registers kind 1100 with stock
 * 00000001–00000100, builds two item lines and issues invoice 00000001 for 480 (300 + 180). It
 * then prints KJFP's result, the lines read back, and the stock's start number and last issued
 * number.
 */
using System;
using System.Collections;
using dnkp;

namespace example
{
    // 示例：增加发票种类和库存，开具一张两项明细的发票，再读回明细和库存的已开号码
    public class Program
    {
        public static void Main(string[] args)
        {
            FpManager.AddFp("1100", "普通发票");
            FpManager.AddFpkc("1100", "00000001", "00000100");

            ArrayList mxxx = new ArrayList();
            fpmx mx = new fpmx();
            mx.pm = "大米";
            mx.gg = "25kg";
            mx.dw = "袋";
            mx.sl = 2;
            mx.dj = 150;
            mx.je = 300;
            mxxx.Add(mx);
            // fpmx is a struct, so Add boxed a copy and these changes shape only the second line,
            // which keeps dw 袋 because it is not reset.
            mx.pm = "面粉";
            mx.gg = "10kg";
            mx.sl = 3;
            mx.dj = 60;
            mx.je = 180;
            mxxx.Add(mx);
            int kj = FpManager.KJFP("110101000000001", "1100", "00000001", "0", "某某商店", DateTime.Today, DateTime.Today,
                DateTime.Now, "粮食", 480, "张三", "李四", mxxx, "00000001", "批发零售", "");
            Console.WriteLine("开具发票: " + kj);

            foreach (fpmx item in FpManager.GetFpmx("1100", "00000001"))
            {
                Console.WriteLine(item.pm + " " + item.gg + " " + item.dw + " " + item.sl + " x " + item.dj + " = " + item.je);
            }

            string fpqh;
            string fpkjh;
            FpManager.SelectFpkjh("1100", out fpqh, out fpkjh);
            Console.WriteLine("库存 " + fpqh + " 已开至 " + fpkjh);
        }
    }
}
