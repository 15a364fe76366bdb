/*
 * Holds one invoice kind, as GetDmFp and GetDmFpByMc return it.
 */
namespace dnkp
{
    //发票种类
    public struct dm_fp
    {
        public string fpdm;
        public string fpmc;
    }
}
