/*
 * Attaches a MaskedBehavior to a bare Entry and checks, through the Text it ends with, that digits
 * gain the mask's literals and that excess text is cut.
 */
using DaldeVel.Controls;
using Xamarin.Forms;
using Xunit;

namespace DaldeVel.Tests
{
    // The entry masks of the forms (phones, CEP, CPF).
    public class MaskTests
    {
        static Entry Masked(string mask)
        {
            var entry = new Entry();
            entry.Behaviors.Add(new MaskedBehavior { Mask = mask });
            return entry;
        }

        /// <summary>
        /// In the CPF case seven digits stop at the last filled group, and no literal is added past
        /// the typed input.
        /// </summary>
        [Theory]
        [InlineData("(XX) XXXXX-XXXX", "11987654321", "(11) 98765-4321")]
        [InlineData("XX.XXX-XXX", "13010000", "13.010-000")]
        [InlineData("XXX.XXX.XXX-XX", "1234567", "123.456.7")]
        public void TypedDigitsGetTheMasksLiterals(string mask, string typed, string shown)
        {
            var entry = Masked(mask);
            entry.Text = typed;
            Assert.Equal(shown, entry.Text);
        }

        [Fact]
        public void TextLongerThanTheMaskIsCut()
        {
            var entry = Masked("XX.XXX-XXX");
            entry.Text = "13.010-0001";
            Assert.Equal("13.010-000", entry.Text);
        }
    }
}
