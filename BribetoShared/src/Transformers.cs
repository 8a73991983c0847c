/*
 * A ReactiveUI binding converter that turns a double into "N Minutes" text, and a Slider that
 * snaps its value to multiples of StepValue.
 */
using System;
using ReactiveUI;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace Bribeto.Shared
{
    public class DoubleToStringConverter : IBindingTypeConverter, IEnableLogger
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
            {
                // Affinity 100 for a double source and 0 for anything else, so ReactiveUI picks
                // this converter only for doubles.
                return fromType == typeof (double) ?
                    100 : 0;
            }

            public bool TryConvert(object from, Type toType, object conversionHint, out object result)
            {
                // Convert.ToInt32 rounds halves to even: 2.5 gives "2 Minutes" and 3.5 gives "4
                // Minutes".
                result = String.Format("{0} Minutes", Convert.ToInt32(from));
                return true;
            }
    }

    public class ExtendedSlider : Slider
    {
        public static readonly BindableProperty CurrentStepValueProperty =
            BindableProperty.Create(nameof(StepValue), typeof(double), typeof(ExtendedSlider), defaultValue: 1.0,
                defaultBindingMode: BindingMode.TwoWay);

        public double StepValue
        {
            get => (double)GetValue(CurrentStepValueProperty);
            set => SetValue(CurrentStepValueProperty, value);
        }

        public ExtendedSlider()
            : base()
        {
            this.ValueChanged += OnSliderValueChanged;
        }

        private void OnSliderValueChanged(object sender, ValueChangedEventArgs e)
            {
                // With StepValue 5, a new value of 12.6 gives 2.52, which rounds to 3, so Value
                // becomes 15. Setting Value fires this handler again, but it computes the same 15.
                // The default StepValue of 1.0 snaps to whole numbers.
                var newStep = Math.Round(e.NewValue / StepValue);
                Value = newStep * StepValue;
            }
    }
}
