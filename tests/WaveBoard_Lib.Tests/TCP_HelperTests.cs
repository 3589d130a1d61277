/*
 * Tests TCP_Helper's text checks directly, and its adapter setters only along paths that stop
 * before anything changes: a loopback subnet where every ping answers, and a machine without
 * netsh. The last class checks only that the port names from ALG come back sorted.
 */
using System.Collections.Generic;
using System.Linq;
using WaveBoard_Lib;
using Xunit;

namespace WaveBoard_Lib.Tests
{
    public class TCP_HelperTests
    {
        [Fact]
        public void IsIPAddress_Takes_Four_Numbers_0_To_255()
        {
            Assert.True(TCP_Helper.IsIPAddress("192.168.0.255"));
            // Each bad string breaks a different rule: empty, null, too few or too many parts, a
            // number over 255, an empty part, letters, a sign, and a trailing space.
            foreach (string bad in new[] { "", null, "192.168.0", "192.168.0.1.2", "192.168.0.256", "192.168..1", "a.b.c.d", "1.2.3.-4", "1.2.3.4 " })
            {
                Assert.False(TCP_Helper.IsIPAddress(bad), bad);
            }
        }

        [Fact]
        public void IsSameSegment_Compares_The_First_Three_Numbers()
        {
            Assert.True(TCP_Helper.IsSameSegment("192.168.1.10", "192.168.1.200"));
            Assert.False(TCP_Helper.IsSameSegment("192.168.1.10", "192.168.2.10"));
            // A non-address gives null rather than false.
            Assert.Null(TCP_Helper.IsSameSegment("192.168.1.10", "laser"));
        }

        [Fact]
        public void SetLocalToSameSegmentIP_Gives_Null_When_Every_Address_Answers()
        {
            //every address of 127.0.0.0/24 answers on loopback
            Assert.Null(TCP_Helper.SetLocalToSameSegmentIP(null, "127.0.0.1"));
        }

        [Fact]
        public void SetAutoIP_Gives_The_Error_Text_Without_Netsh()
        {
            Assert.NotNull(TCP_Helper.SetAutoIP(null));
        }
    }

    public class ALGTests
    {
        [Fact]
        public void Port_Names_Come_Sorted()
        {
            List<string> names = ALG.Get_Available_PortNames();
            Assert.Equal(names.OrderBy(name => name), names);
        }
    }
}
