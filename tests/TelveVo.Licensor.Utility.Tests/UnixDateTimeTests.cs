using System;
using Xunit;

namespace TelveVo.Licensor.Utility.Tests
{
    public class UnixDateTimeTests
    {
        [Fact]
        public void Placeholder() { }
    }
}
