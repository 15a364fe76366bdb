/*
 * One slip's fields as strings, as GetYjdData returns them.
 */
namespace dnkp
{
    //已缴单
    public struct fpyjd
    {
        public string dm;
        public string fs;
        public string qh;
        public string zh;
        public string xse;
        public string bz;
    }
}
