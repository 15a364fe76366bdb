/*
 * System parameters that GetCS fills through its ref argument.
 */
namespace dnkp
{
    //系统参数
    public struct xtcs
    {
        public string nsrsbh;
        public string orientation;
        public string lockvalue;
    }
}
