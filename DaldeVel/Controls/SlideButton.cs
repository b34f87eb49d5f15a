/*
 * Builds a slide-to-confirm control by stacking three caller-supplied views in an AbsoluteLayout.
 * A single pan recognizer is attached to the thumb, and its events drive the thumb's TranslationX
 * and the fill's width. Setting any of the three views rebuilds the stack, and each size change
 * re-applies the bounds from the current Height. The drag distance is kept in arrastado between
 * pan events so that Completed can judge whether the end was reached.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace DaldeVel.Controls
{
    /// <summary>
    /// Botão de arrastar: o Thumb (quadrado, da altura do controle) corre sobre o TrackBar, o
    /// FillBar cresce atrás dele; soltar o Thumb no fim do trilho executa SlideCompleted. Em
    /// qualquer caso o Thumb volta ao início.
    /// </summary>
    public class SlideButton : ContentView
    {
        /// <summary>
        /// Replacing the thumb moves the one pan recognizer from the old view to the new one before
        /// rebuilding, so only the current thumb can be dragged.
        /// </summary>
        public static readonly BindableProperty ThumbProperty = BindableProperty.Create(nameof(Thumb), typeof(View), typeof(SlideButton),
            propertyChanged: (b, o, n) => ((SlideButton)b).TrocarThumb((View)o, (View)n));
        public static readonly BindableProperty TrackBarProperty = BindableProperty.Create(nameof(TrackBar), typeof(View), typeof(SlideButton),
            propertyChanged: (b, o, n) => ((SlideButton)b).Montar());
        public static readonly BindableProperty FillBarProperty = BindableProperty.Create(nameof(FillBar), typeof(View), typeof(SlideButton),
            propertyChanged: (b, o, n) => ((SlideButton)b).Montar());
        /// <summary>
        /// Executed with a null parameter, and only when CanExecute(null) allows it.
        /// </summary>
        public static readonly BindableProperty SlideCompletedProperty = BindableProperty.Create(nameof(SlideCompleted), typeof(ICommand), typeof(SlideButton));

        public View Thumb
        {
            get => (View)GetValue(ThumbProperty);
            set => SetValue(ThumbProperty, value);
        }
        public View TrackBar
        {
            get => (View)GetValue(TrackBarProperty);
            set => SetValue(TrackBarProperty, value);
        }
        public View FillBar
        {
            get => (View)GetValue(FillBarProperty);
            set => SetValue(FillBarProperty, value);
        }
        public ICommand SlideCompleted
        {
            get => (ICommand)GetValue(SlideCompletedProperty);
            set => SetValue(SlideCompletedProperty, value);
        }

        readonly AbsoluteLayout layout = new AbsoluteLayout();
        /// <summary>
        /// Lives as long as the control; TrocarThumb hands it from one thumb to the next.
        /// </summary>
        readonly PanGestureRecognizer pan = new PanGestureRecognizer();
        // Quanto o Thumb foi arrastado; o evento Completed não traz o deslocamento.
        double arrastado;

        public SlideButton()
        {
            Content = layout;
            pan.PanUpdated += Pan_PanUpdated;
            // Height is -1 before the first layout, so the bounds are recomputed once the real
            // size arrives; the Math.Max calls keep -1 from becoming a negative size.
            SizeChanged += (s, e) => Posicionar();
        }

        void TrocarThumb(View antigo, View novo)
        {
            antigo?.GestureRecognizers.Remove(pan);
            novo?.GestureRecognizers.Add(pan);
            Montar();
        }

        //Empilha trilho, preenchimento e Thumb, nessa ordem
        void Montar()
        {
            // Clearing first keeps views that are already children from being added twice. Later
            // children draw on top, so the thumb covers the fill and the fill covers the track.
            layout.Children.Clear();
            foreach (var v in new[] { TrackBar, FillBar, Thumb })
                if (v != null)
                    layout.Children.Add(v);
            Posicionar();
        }

        void Posicionar()
        {
            // The thumb is a square as tall as the control, and the fill starts at that width so
            // that at rest it sits under the thumb.
            double lado = Math.Max(Height, 0);
            if (TrackBar != null)
            {
                // Proportional bounds (0,0,1,1) stretch the track over the whole control, while
                // the thumb and fill keep absolute units because no flags are set for them.
                AbsoluteLayout.SetLayoutFlags(TrackBar, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(TrackBar, new Rectangle(0, 0, 1, 1));
            }
            if (Thumb != null)
                AbsoluteLayout.SetLayoutBounds(Thumb, new Rectangle(0, 0, lado, lado));
            Preencher(lado);
        }

        /// <summary>
        /// The fill is always anchored at the left and as tall as the control; only its width
        /// changes.
        /// </summary>
        void Preencher(double largura)
        {
            if (FillBar != null)
                AbsoluteLayout.SetLayoutBounds(FillBar, new Rectangle(0, 0, largura, Math.Max(Height, 0)));
        }

        void Pan_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // O fim do trilho: a largura do controle menos a do Thumb.
            double fim = Math.Max(Width - Height, 0);
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    // Each gesture starts from zero, so a distance left over from an earlier
                    // gesture never counts.
                    arrastado = 0;
                    break;
                case GestureStatus.Running:
                    // TotalX is clamped to the range 0 to fim. For example, width 300 and height
                    // 50 give fim 250, so a 400 drag stops at 250 and a leftward drag stays at 0.
                    arrastado = Math.Min(Math.Max(e.TotalX, 0), fim);
                    Thumb.TranslationX = arrastado;
                    // The fill reaches the thumb's right edge: 120 dragged plus a height of 50
                    // gives a width of 170.
                    Preencher(arrastado + Height);
                    break;
                case GestureStatus.Completed:
                case GestureStatus.Canceled:
                    // Only a Completed pan that reached fim counts. The arrastado > 0 test keeps a
                    // control no wider than it is tall (fim 0) from firing on a tap, and Canceled
                    // only resets.
                    bool concluiu = e.StatusType == GestureStatus.Completed && arrastado > 0 && arrastado >= fim;
                    arrastado = 0;
                    Thumb.TranslationX = 0;
                    // The reset happens before the command runs, so the thumb is back at the start
                    // even if Execute throws.
                    Preencher(Math.Max(Height, 0));
                    if (concluiu && SlideCompleted != null && SlideCompleted.CanExecute(null))
                        SlideCompleted.Execute(null);
                    break;
            }
        }
    }
}
