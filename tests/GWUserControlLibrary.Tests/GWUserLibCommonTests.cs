using System.Collections.Generic;
using Xunit;

namespace AlarmCenter.GWUserControlLibrary.Tests
{
    public class GWUserLibCommonTests
    {
        [Fact]
        public void PointConfigGroupsPointsByEquipmentAndType()
        {
            Dictionary<int, List<string>> types;
            Dictionary<string, List<int>> numbers;

            GWUserLibCommon.GetDicOfCeDianConfig("51(C1_3,X1)+51(X)+52", out types, out numbers);

            Assert.Equal(new[] { 51, 52 }, types.Keys);
            Assert.Equal(new[] { "C", "X" }, types[51]);
            Assert.Empty(types[52]);
            Assert.Equal(new[] { "51C", "51X" }, numbers.Keys);
            Assert.Equal(new[] { 1, 2, 3 }, numbers["51C"]);
            Assert.Empty(numbers["51X"]);
        }
    }
}
