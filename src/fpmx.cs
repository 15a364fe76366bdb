/*
 * One item line, as KJFP takes it and GetFpmx returns it.
 */
namespace dnkp
{
    //发票明细
    public struct fpmx
    {
        public string pm;
        public string gg;
        public string dw;
        public float sl;
        public double dj;
        public double je;
    }
}
