/*
 * Builds a horizontal row of round buttons, one per step, and keeps their colors in step with the
 * bound values. Changing Steps rebuilds every button in Criar, which then calls Pintar. Changing
 * progress, the current point or either color only repaints the existing buttons through Pintar.
 * Each tap passes that button's index to SelectCommand, checked at tap time.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace DaldeVel.Controls
{
    /// <summary>
    /// Barra de etapas da entrega: um botão por ponto, numerado a partir de 0 como os textos
    /// "Ponto N". Os pontos já alcançados (StepProgress / 100) ficam em StepConcludedColor, os
    /// demais em StepColor, e o ponto CurrentAddress ganha borda. Tocar um ponto executa
    /// SelectCommand com o índice dele.
    /// </summary>
    public class StepProgressBarControl : StackLayout
    {
        /// <summary>
        /// Bindable properties raise propertyChanged only on a real change, so with the default of
        /// 0 Criar does not run until Steps gets another value.
        /// </summary>
        public static readonly BindableProperty StepsProperty = BindableProperty.Create(nameof(Steps), typeof(int), typeof(StepProgressBarControl), 0,
            propertyChanged: (b, o, n) => ((StepProgressBarControl)b).Criar());
        public static readonly BindableProperty StepProgressProperty = BindableProperty.Create(nameof(StepProgress), typeof(int), typeof(StepProgressBarControl), 0,
            propertyChanged: (b, o, n) => ((StepProgressBarControl)b).Pintar());
        public static readonly BindableProperty CurrentAddressProperty = BindableProperty.Create(nameof(CurrentAddress), typeof(int), typeof(StepProgressBarControl), 0,
            propertyChanged: (b, o, n) => ((StepProgressBarControl)b).Pintar());
        /// <summary>
        /// It has no change callback because the command is read only when a button is tapped, so
        /// replacing it needs no rebuild.
        /// </summary>
        public static readonly BindableProperty SelectCommandProperty = BindableProperty.Create(nameof(SelectCommand), typeof(ICommand), typeof(StepProgressBarControl));
        public static readonly BindableProperty StepColorProperty = BindableProperty.Create(nameof(StepColor), typeof(Color), typeof(StepProgressBarControl), Color.Gray,
            propertyChanged: (b, o, n) => ((StepProgressBarControl)b).Pintar());
        public static readonly BindableProperty StepConcludedColorProperty = BindableProperty.Create(nameof(StepConcludedColor), typeof(Color), typeof(StepProgressBarControl), Color.Green,
            propertyChanged: (b, o, n) => ((StepProgressBarControl)b).Pintar());

        public int Steps
        {
            get => (int)GetValue(StepsProperty);
            set => SetValue(StepsProperty, value);
        }
        public int StepProgress
        {
            get => (int)GetValue(StepProgressProperty);
            set => SetValue(StepProgressProperty, value);
        }
        public int CurrentAddress
        {
            get => (int)GetValue(CurrentAddressProperty);
            set => SetValue(CurrentAddressProperty, value);
        }
        public ICommand SelectCommand
        {
            get => (ICommand)GetValue(SelectCommandProperty);
            set => SetValue(SelectCommandProperty, value);
        }
        public Color StepColor
        {
            get => (Color)GetValue(StepColorProperty);
            set => SetValue(StepColorProperty, value);
        }
        public Color StepConcludedColor
        {
            get => (Color)GetValue(StepConcludedColorProperty);
            set => SetValue(StepConcludedColorProperty, value);
        }

        /// <summary>
        /// Steps starts at 0, so the control shows no buttons until Steps is set.
        /// </summary>
        public StepProgressBarControl()
        {
            Orientation = StackOrientation.Horizontal;
        }

        //Monta um botão por ponto
        void Criar()
        {
            // Rebuilding from scratch drops the old buttons and their Clicked handlers, so no tap
            // reaches a stale index.
            Children.Clear();
            for (int i = 0; i < Steps; i++)
            {
                // The copy matters: a for loop shares one i across all iterations, so a lambda
                // capturing i would see Steps after the loop ends.
                int ponto = i;
                var botao = new Button
                {
                    Text = ponto.ToString(),
                    TextColor = Color.White,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    CornerRadius = 20,
                    Padding = 0,
                    BorderColor = Color.Black
                };
                botao.Clicked += (s, e) =>
                {
                    // A null command, or one whose CanExecute rejects this index, makes the tap do
                    // nothing.
                    if (SelectCommand != null && SelectCommand.CanExecute(ponto))
                        SelectCommand.Execute(ponto);
                };
                Children.Add(botao);
            }
            // New buttons start with no background or border, so Pintar is what colors them and
            // marks the current point.
            Pintar();
        }

        //Aplica as cores conforme o progresso e marca o ponto atual
        void Pintar()
        {
            // StepProgress / 100 é o último ponto alcançado (250 = saiu do ponto 2); negativo (-40)
            // é antes da coleta, nenhum ponto concluído.
            for (int i = 0; i < Children.Count; i++)
            {
                // The cast holds only while Criar adds nothing but Buttons, so any other child
                // added to this layout would make it throw.
                var botao = (Button)Children[i];
                // Integer division truncates, so StepProgress 199 gives 1 and colors buttons 0 and
                // 1, while StepProgress 0 colors only button 0.
                botao.BackgroundColor = StepProgress >= 0 && i <= StepProgress / 100 ? StepConcludedColor : StepColor;
                // A CurrentAddress outside 0 to Steps - 1 leaves every button without a border.
                botao.BorderWidth = i == CurrentAddress ? 3 : 0;
            }
        }
    }
}
