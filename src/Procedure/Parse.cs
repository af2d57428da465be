/*
 * Parse holds only an empty constructor and a nested settable data class, 解析返回, with status, type,
 * new number, optional versions and spacedata, message and success values.
 */
using System.Security.Cryptography;

namespace ScreenMark.Procedure
{
    class Parse
    {
        public Parse()
        {
        }



        public class 解析返回
        {
            public bool status { get; set; }
            public int type { get; set; }
            public string newNumber { get; set; }
            public string? versions { get; set; }
            public string message { get; set; }
            public bool success { get; set; }
            public string? spacedata { get; set; }
        }
    }
}
