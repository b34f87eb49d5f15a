/*
 * A list header cell that shows the bound Key in bold on a colored strip of the given height.
 */
using System;
using Xamarin.Forms;

namespace DaldeVel.Controls
{
   public class HeaderCell : ViewCell
    {
        public HeaderCell(double height = 25, string titleColor = "#FFFFFF", string backgroundColor = "#0D7F4F"){

            Height = height;

            // An empty or null title color falls back to white; the background color has no such
            // fallback and is parsed as given.
            Label header = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = String.IsNullOrEmpty(titleColor) ? Color.White : Color.FromHex(titleColor),
                VerticalOptions = LayoutOptions.Center
            };

            // Binds to Key, as exposed by Grouping, so the cell's binding context must be the
            // group object.
            header.SetBinding(Label.TextProperty, "Key");

            StackLayout wrapper = new StackLayout{
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = height,
                BackgroundColor = Color.FromHex(backgroundColor),
                Padding = 5,
                Orientation = StackOrientation.Horizontal
            };

            wrapper.Children.Add(header);

            View = wrapper;
        }
    }
}
