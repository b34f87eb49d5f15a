/*
 * Checks how Delivery counts and returns its stops, and how the route popup's view model changes
 * selection, all on the two-stop fixture built by WithStops.
 */
using System.Collections.Generic;
using DaldeVel.Models;
using DaldeVel.Views;
using Xunit;

namespace DaldeVel.Tests
{
    // A delivery's stops: a round trip ends back at the first address; the route popup ticks them.
    public class DeliveryRulesTests
    {
        /// <summary>
        /// Two stops, at Posicao 0 and 1. retorno picks a round trip, which the tests expect to add
        /// a third stop.
        /// </summary>
        static Delivery WithStops(bool retorno) => new Delivery
        {
            Retorno = retorno,
            Addresses = new List<DeliveryAddress> { new DeliveryAddress { Posicao = 0 }, new DeliveryAddress { Posicao = 1 } }
        };

        [Fact]
        public void OneWayDeliveryHasItsStops()
        {
            var d = WithStops(false);
            Assert.Equal(2, d.GetAddressCount);
            Assert.Equal(1, d.GetAddress(1).Posicao);
            // Index 2 is past the two stops of a one-way delivery, so GetAddress throws. A null
            // Addresses counts as zero stops rather than failing.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => d.GetAddress(2));
            Assert.Equal(0, new Delivery { Addresses = null }.GetAddressCount);
        }

        [Fact]
        public void RoundTripReturnsToTheFirstStop()
        {
            var d = WithStops(true);
            Assert.Equal(3, d.GetAddressCount);
            // The third stop of a round trip is the same object as the first address, not a copy.
            Assert.Same(d.Addresses[0], d.GetAddress(2));
        }

        [Fact]
        public void RoutePopupTogglesTheChosenStop()
        {
            var d = new DeliveryHome { Addresses = WithStops(false).Addresses };
            // The view model is built on the very address objects of d, so choosing stop 1 shows
            // on d: stop 0 is left selected and stop 1 is not.
            new ListaEnderecosViewModel(d).MudarSelecao(d.Addresses[1]);
            Assert.True(d.Addresses[0].Selecionado);
            Assert.False(d.Addresses[1].Selecionado);
        }
    }
}
