/*
 * Builds the home controls directly, with no page, and drives them through their children and
 * gesture recognizers. Buttons are read by their index in Children and clicked through
 * IButtonController. The slide's pan recognizer is sent started, moved and completed events the
 * way a finger would. Colours and the command are set in the initializer, so each test sees only
 * the state it passes in.
 */
using DaldeVel.Controls;
using System.Windows.Input;
using Xamarin.Forms;
using Xunit;

namespace DaldeVel.Tests
{
    // The home's controls: the delivery's step bar (points reached, StepProgress / 100, are
    // coloured, the current one is marked, a tap selects the point by its index) and the offer's
    // slide button (accepts only when dragged to the end of its track).
    public class HomeControlsTests
    {
        /// <summary>
        /// A four-point bar: red marks points not yet reached and blue marks reached ones, so the
        /// colour tells each button's state.
        /// </summary>
        static StepProgressBarControl Bar(int progress, int current = 0, ICommand select = null) =>
            new StepProgressBarControl
            {
                StepColor = Color.Red,
                StepConcludedColor = Color.Blue,
                Steps = 4,
                StepProgress = progress,
                CurrentAddress = current,
                SelectCommand = select
            };

        /// <summary>
        /// The expected counts fit floor(progress / 100) + 1 points coloured, capped at the four
        /// steps, with a negative progress colouring none: 0 gives 1, 150 gives 2, 300 gives 4.
        /// </summary>
        [Theory]
        [InlineData(-40, 0)]
        [InlineData(0, 1)]
        [InlineData(150, 2)]
        [InlineData(300, 4)]
        public void PointsReachedTakeTheConcludedColour(int progress, int reached)
        {
            var bar = Bar(progress);
            for (int i = 0; i < 4; i++)
                Assert.Equal(i < reached ? Color.Blue : Color.Red, ((Button)bar.Children[i]).BackgroundColor);
        }

        [Fact]
        public void TappingAPointRunsSelectCommandWithItsIndex()
        {
            int selected = -1;
            // Point 2 is current: its button shows its index as text and has a wider border than
            // its neighbour.
            var bar = Bar(100, 2, new Command<int>(i => selected = i));
            Assert.Equal("2", ((Button)bar.Children[2]).Text);
            Assert.True(((Button)bar.Children[2]).BorderWidth > ((Button)bar.Children[1]).BorderWidth);

            ((IButtonController)bar.Children[3]).SendClicked();
            // Clicking the fourth button sends its index, 3, to SelectCommand, not its label.
            Assert.Equal(3, selected);
        }

        [Fact]
        public void SlideAcceptsOnlyAtTheEndOfTheTrack()
        {
            int accepted = 0;
            var thumb = new BoxView();
            var slide = new SlideButton { Thumb = thumb, TrackBar = new BoxView(), FillBar = new BoxView(), SlideCompleted = new Command(() => accepted++) };
            // Laid out 300 wide and 50 high. The asserts expect the thumb to go no further than
            // 250, the end of its track.
            slide.Layout(new Rectangle(0, 0, 300, 50));
            var pan = (PanGestureRecognizer)thumb.GestureRecognizers[0];
            // A drag to 100 stops short and accepts nothing. A drag to 400 is held at 250 and
            // raises the count to 1. Either way the thumb returns to 0 on release, and accepted
            // keeps counting across both drags.
            foreach (var x in new[] { 100, 400 })
            {
                pan.SendPanStarted(thumb, 1);
                pan.SendPan(thumb, x, 0, 1);
                Assert.Equal(System.Math.Min(x, 250), thumb.TranslationX);
                pan.SendPanCompleted(thumb, 1);
                Assert.Equal(0, thumb.TranslationX);
                Assert.Equal(x < 250 ? 0 : 1, accepted);
            }
        }
    }
}
