/*
 * Header control that shows the three enrollment steps and marks the current one in green. Both
 * dependency properties report changes through one callback. It copies the new value into a field
 * and redraws through SetUpSteps. Step values outside 1 to 3 are stored as 1. SkipInstallStep
 * hides the first panel and moves and renumbers the other two. The Home button is exposed for
 * hosting pages.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MfaFactorManagement.Controls;

namespace MfaFactorManagement.BluetoothEnroll
{
    /// <summary>
    /// Interaction logic for StepByStepBTEnrollment.xaml
    /// </summary>
    public partial class StepByStepBTEnrollment : UserControl
    {
        /// <summary>
        /// Copy of Step limited to 1..3 after any change; it stays 0, so nothing is marked, until
        /// Step is first changed.
        /// </summary>
        protected int _step = 0;
        /// <summary>
        /// Copy of SkipInstallStep, updated by the property callback.
        /// </summary>
        protected bool _skipInstallStep = false;

        /// <summary>
        /// Defaults to false; the callback runs only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty SkipInstallStepProperty =
            DependencyProperty.Register("SkipInstallStep", typeof(bool), typeof(StepByStepBTEnrollment), new PropertyMetadata(false, OnItemsPropertyChanged));

        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register("Step", typeof(int), typeof(StepByStepBTEnrollment), new PropertyMetadata(0, OnItemsPropertyChanged));
        /// <summary>
        /// Shared by both properties and told apart by property name, so renaming a property
        /// requires changing the strings here as well.
        /// </summary>
        private static void OnItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as StepByStepBTEnrollment;
            if (control == null) return;

            if (e.Property.Name == "SkipInstallStep")
            {
                control._skipInstallStep = (bool)e.NewValue;
                control.SetUpSteps();
            }
            if (e.Property.Name == "Step")
            {
                var s = (int)e.NewValue;
                // Step 2 stores 2; Step 0, 4 or -1 stores 1, so setting 0 marks the first step,
                // unlike the default of 0, which marks none.
                if (s < 4 && s > 0)
                {
                    control._step = s;
                }
                else
                {
                    control._step = 1;
                }
                control.SetUpSteps();
            }
        }
        public StepByStepBTEnrollment()
        {
            InitializeComponent();
        }

        public int Step
        {
            get
            {
                return (int)GetValue(StepProperty);
            }

            set
            {
                SetValue(StepProperty, value);
            }
        }

        public bool SkipInstallStep
        {
            get
            {
                return (bool)GetValue(SkipInstallStepProperty);
            }

            set
            {
                SetValue(SkipInstallStepProperty, value);
            }
        }

        public void SetUpSteps()
        {
            // The three arrays are parallel: index i belongs to step i+1.
            Label[] stepLabels = {FirstStep, SecondStep, ThirdStep};
            Label[] valueLabels = {BTDownload, BTPair, BTEnroll};
            Image[] images = {FirstNextArrow, SecondNextArrow, ThirdNextArrow};

            // The move and renumbering are not undone if SkipInstallStep later becomes false.
            if (_skipInstallStep)
            {
                // Move the second panel into the first position, and the third panel into the second position
                FirstPanel.Visibility = Visibility.Hidden;
                Grid.SetColumn(SecondPanel, 0);
                SecondStep.Content = "1";
                Grid.SetColumn(ThirdPanel, 1);
                ThirdStep.Content = "2";
            }

            if (_step > 0 && _step < 4)
            {
                // Step 2 gives index 1, so SecondStep, BTPair and SecondNextArrow are marked; with
                // the install step skipped, that panel is labelled "1". Marks from an earlier step
                // are not cleared.
                int index = _step - 1;

                stepLabels[index].Foreground = System.Windows.Media.Brushes.Green;
                stepLabels[index].FontWeight = System.Windows.FontWeights.Bold;
                valueLabels[index].Foreground = System.Windows.Media.Brushes.Green;
                // Need to use the resource URI leaving out the primary dll name and using relative paths
                BitmapImage img = new BitmapImage(new Uri("..\\Graphics\\RightNextGreen.png", UriKind.Relative));
                images[index].Source = img;
            }
        }

        /// <summary>
        /// Lets hosting pages reach the Home control and attach their own behaviour to it.
        /// </summary>
        public HomeButtonControl HomeButton
        {
            get { return Home; }
        }
    }
}
