/*
 * Spins the control's canvas while Active is true. A one-second storyboard turns the canvas's
 * RenderTransform.Angle from 0 to 360. Its Completed handler restarts it while Active stays true,
 * and only a change of Active from false to true starts it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MfaFactorManagement.Common
{
    /// <summary>
    /// Interaction logic for WaitingArrows.xaml
    /// </summary>
    public partial class WaitingArrows : UserControl
    {
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.Register("Active", typeof(Boolean), typeof(WaitingArrows), new PropertyMetadata(false, OnActivePropertyChanged));

        public bool Active
        {
            get { return (bool)GetValue(ActiveProperty); }
            set { SetValue(ActiveProperty, value); }
        }
        private Storyboard storyboard;

        public WaitingArrows()
        {
            InitializeComponent();
            storyboard = new Storyboard();
            Storyboard.SetTarget(storyboard, canvas);
            // Relies on the canvas's RenderTransform having an Angle property; the path is
            // resolved when the storyboard begins.
            Storyboard.SetTargetProperty(storyboard, new PropertyPath("RenderTransform.Angle"));
            // Setting Active to false does not halt a turn in progress; the current one-second
            // turn finishes and is not restarted.
            storyboard.Completed += delegate(object o, EventArgs i)
            {
                if (Active)
                {
                    storyboard.Begin();
                }
            };
            storyboard.Children.Add(new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1.0))));
        }

        private void StartStoryboard()
        {
            storyboard.Begin();
        }

        private static void OnActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var newValue = (bool)e.NewValue;
            var oldValue = (bool)e.OldValue;
            if (newValue && !oldValue)
            {
                var spinner = d as WaitingArrows;
                spinner.StartStoryboard();
            }
        }
    }
}
