/*
 * One issued invoice, as GetYjdInitialData returns it, as strings.
 */
namespace dnkp
{
    //开票信息
    public struct kpxx
    {
        public string dm;
        public string hm;
        public string je;
    }
}
