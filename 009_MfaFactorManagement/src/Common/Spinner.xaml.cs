/*
 * Loading spinner control that fades the fills of eight ellipses from transparent grey to opaque
 * grey and back, each in an endless loop. The constructor sets default colors and a period and
 * subscribes to Loaded. On load, one key-frame color animation is built and shared, and each
 * ellipse gets its own storyboard. Each storyboard starts one eighth of a period after the one
 * before it, so the opaque peak travels around the ellipses as a wave. The colors and Period are
 * read only when Loaded fires, so changing them after that has no effect.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;


namespace MfaFactorManagement.Common
{
    /// <summary>
    /// Interaction logic for Spinner.xaml
    /// </summary>
    public partial class Spinner : UserControl
    {
        public System.Windows.Media.Color StartColor { get; set; }
        public System.Windows.Media.Color MiddleColor { get; set; }
        public System.Windows.Media.Color EndColor { get; set; }
        public TimeSpan Period { get; set; }
        public Spinner()
        {
            StartColor = System.Windows.Media.Color.FromArgb(0x0/*Alpha*/, 0x9B/*Red*/, 0x9B/*Green*/, 0x9B/*Blue*/);
            MiddleColor = System.Windows.Media.Color.FromArgb(0xFF/*Alpha*/, 0x9B/*Red*/, 0x9B/*Green*/, 0x9B/*Blue*/);
            EndColor = System.Windows.Media.Color.FromArgb(0x0/*Alpha*/, 0x9B/*Red*/, 0x9B/*Green*/, 0x9B/*Blue*/);
            // The period is 1.6 seconds, so the stagger between ellipses below is 200 ms.
            Period = new TimeSpan(0, 0, 0, 1, 600);

            Loaded += Spinner_Loaded;

            InitializeComponent();
        }
        private void Spinner_Loaded(object sender, RoutedEventArgs e)
        {
            TimeSpan currentBeginTime = new TimeSpan(0);
            // 1.6 s / 8 = 0.2 s, so the eighth ellipse starts at 1.4 s and the eight start times
            // span one period.
            TimeSpan additionalBeginTime = new TimeSpan(Period.Ticks / 8);
            KeyTime startKeyTime = KeyTime.FromTimeSpan(new TimeSpan(0));     
            // At the midpoint, 0.8 s, the color is MiddleColor, the fully opaque grey.
            KeyTime middleKeyTime = KeyTime.FromTimeSpan(new TimeSpan(Period.Ticks/2));
            KeyTime endKeyTime = KeyTime.FromTimeSpan(Period);


            ColorAnimationUsingKeyFrames animation = new ColorAnimationUsingKeyFrames();
            ColorKeyFrameCollection colorKeyFrames = new ColorKeyFrameCollection();
            colorKeyFrames.Add(new SplineColorKeyFrame(StartColor, startKeyTime));
            colorKeyFrames.Add(new SplineColorKeyFrame(MiddleColor, middleKeyTime));
            colorKeyFrames.Add(new SplineColorKeyFrame(EndColor, endKeyTime));

            animation.KeyFrames = colorKeyFrames;
            List<Storyboard> storyboards = new List<Storyboard>();
            foreach (Ellipse ellipse in new []{ellipse0,ellipse1,ellipse2,ellipse3,ellipse4,ellipse5,ellipse6,ellipse7})
            {
                // Each ellipse gets its own new brush so that its storyboard animates only that
                // brush's Color.
                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = StartColor;
                ellipse.Fill = brush;
                Storyboard storyboard = new Storyboard();
                Storyboard.SetTarget(storyboard, ellipse);
                // This path reaches into Fill as a SolidColorBrush, so the fill must stay a
                // SolidColorBrush for the animation to apply.
                Storyboard.SetTargetProperty(storyboard, new PropertyPath("(Shape.Fill).(SolidColorBrush.Color)"));
                storyboard.RepeatBehavior = RepeatBehavior.Forever;
                storyboard.BeginTime = currentBeginTime;           
                // The same animation object goes into every storyboard, and the offsets come only
                // from BeginTime.
                storyboard.Children.Add(animation);
                storyboards.Add(storyboard);
                currentBeginTime += additionalBeginTime;                
            }

            // The storyboards start only after all of them are set up, and their BeginTime offsets
            // make the stagger.
            foreach (var storyboard in storyboards)
            {
                storyboard.Begin();
            }
        }
    }
}
