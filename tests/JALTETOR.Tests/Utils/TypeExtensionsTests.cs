using System;
using System.Globalization;
using System.Threading;
using JALTETOR.Utils.Extensions.Types;
using Xunit;

namespace JALTETOR.Tests.Utils
{
    public class TypeExtensionsTests
    {
        public TypeExtensionsTests()
        {
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        }

        [Theory]
        [InlineData("5", typeof(int), 5d)]
        [InlineData("0", typeof(int), 0d)]
        [InlineData("10", typeof(int), 10d)]
        [InlineData("11", typeof(int), null)]
        [InlineData("-1", typeof(int), null)]
        [InlineData("2.5", typeof(int), null)]
        [InlineData("2.5", typeof(double), 2.5d)]
        [InlineData("abc", typeof(double), null)]
        [InlineData("", typeof(double), null)]
        public void TryParseWithMinMaxAcceptsOnlyNumbersOfTheTypeInRange(string text, Type type, double? expected)
        {
            Assert.Equal(expected, text.TryParseWithMinMax(type, 0, 10));
            Assert.Equal(expected != null, text.IsValidNumber(type, 0, 10));
        }

        [Theory]
        [InlineData("-5", true)]
        [InlineData("10", true)]
        [InlineData("11", false)]
        [InlineData("x", false)]
        public void IsValidNumberMaxCapedChecksOnlyTheUpperBound(string text, bool expected) =>
            Assert.Equal(expected, text.IsValidNumberMaxCaped(typeof(int), 10));
    }
}
