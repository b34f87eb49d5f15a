/*
 * Checks that Delivery's Retorno reads numeric, quoted and boolean server flags as a bool, and
 * that BoolConvert writes a bool back as 0 or 1.
 */
using DaldeVel.Controls;
using DaldeVel.Models;
using Newtonsoft.Json;
using Xunit;

namespace DaldeVel.Tests
{
    // The server's 0/1 flags as the models read and write them (BoolConvert).
    public class JsonRulesTests
    {
        [Theory]
        [InlineData("1", true)]
        [InlineData("0", false)]
        [InlineData("\"1\"", true)]
        [InlineData("\"0\"", false)]
        [InlineData("true", true)]
        [InlineData("false", false)]
        [InlineData("null", false)]
        public void ServerFlagsReadAsBool(string flag, bool expected)
        {
            // The flag is spliced in raw, so the quoted cases reach the model as JSON strings and
            // null as a JSON null.
            var delivery = JsonConvert.DeserializeObject<Delivery>("{\"Retorno\": " + flag + "}");
            Assert.Equal(expected, delivery.Retorno);
        }

        [Fact]
        public void BoolIsWrittenAsZeroOrOne()
        {
            Assert.Equal("1", JsonConvert.SerializeObject(true, new BoolConvert()));
            Assert.Equal("0", JsonConvert.SerializeObject(false, new BoolConvert()));
        }
    }
}
