using System;
using ICallisto;
using Xunit;

namespace Callisto.Tests
{
    public class PluginApiTests
    {
        // CallistoX saves levels by name into levels.xml and its level grid only offers these
        // three names, so each level must print as exactly that name and parse back.
        [Fact]
        public void AdminLevelsPrintAsCallistoXLevelNames()
        {
            string[] names = { "Normal", "Moderator", "Administrator", "Host" };

            for (byte i = 0; i < names.Length; i++)
            {
                Assert.Equal(names[i], ((AdminLevel)i).ToString());
                Assert.Equal((AdminLevel)i, Enum.Parse(typeof(AdminLevel), names[i]));
            }
        }
    }
}
