using IxnoNix.Core;
using Xunit;

namespace FightNRage.Tests
{
    public class MathBasicsTests
    {
        [Fact]
        public void IsBetweenIncludesOrExcludesTheLimits()
        {
            Assert.True(MathBasics.IsBetween(5, 1, 5, true));
            Assert.False(MathBasics.IsBetween(5, 1, 5, false));
        }
    }
}
