/*
 * Carries a message and the caught exception as its inner one.
 */
using System;

namespace dnkp
{
    /// <summary>
    /// 数据访问出错时抛出的异常
    /// </summary>
    public class MyException : Exception
    {
        public MyException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
