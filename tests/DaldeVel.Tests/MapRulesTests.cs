using DaldeVel.Controls;
using DaldeVel.Models;
using DaldeVel.ViewModels;
using Xunit;

namespace DaldeVel.Tests
{
    // Route decoding and point distances the map and the step checks rest on.
    public class MapRulesTests
    {
        [Fact]
        public void DecodesGoogleEncodedPolyline()
        {
            var points = CustomMap.Decode("_p~iF~ps|U_ulLnnqC_mqNvxq`@");

            Assert.Equal(3, points.Count);
            Assert.Equal((38.5, -120.2), (points[0].Latitude, points[0].Longitude));
            Assert.Equal((40.7, -120.95), (points[1].Latitude, points[1].Longitude));
            Assert.Equal((43.252, -126.453), (points[2].Latitude, points[2].Longitude));
            Assert.Empty(CustomMap.Decode(null));
        }

        [Fact]
        public void DistanceBetweenPointsInEachUnit()
        {
            // One degree along a meridian is 60 nautical miles.
            Assert.Equal(111189.6, BaseViewModel.DistPontos(0, 0, 1, 0), 1);
            Assert.Equal(111.19, BaseViewModel.DistPontos(0, 0, 1, 0, BaseViewModel.DistType.Km), 2);
            Assert.Equal(69.09, BaseViewModel.DistPontos(0, 0, 1, 0, BaseViewModel.DistType.Milhas), 2);
            Assert.Equal(60.0, BaseViewModel.DistPontos(0, 0, 1, 0, BaseViewModel.DistType.MilhasNauticas), 1);
            // São Paulo (Sé) to Campinas, about 84 km.
            Assert.InRange(BaseViewModel.DistPontos(-23.5505, -46.6333, -22.9099, -47.0626, BaseViewModel.DistType.Km), 82, 86);
            // A courier standing on the point: rounding puts the cosine just above 1 here.
            Assert.Equal(0, BaseViewModel.DistPontos(-23.5983, -46.6559, -23.5983, -46.6559));
        }

        [Fact]
        public void FocusOnTheRouteOfADeliveryWithoutAddressesLeavesTheCamera()
        {
            var map = new CustomMap { CameraFocusParameter = CustomMap.CameraFocusReference.OnPolyline };
            map.Delivery = new DeliveryHome();
            Assert.Empty(map.PolylineCoordinates);
        }
    }
}
