/*
 * Builds or reuses a storyboard that moves a UI element by animating two double properties named
 * by path, one for the horizontal and one for the vertical coordinate. A new storyboard gets two
 * key-frame animations appended, each easing from the old value to the new one over the given
 * number of seconds. A storyboard that already holds five or more children instead has only the
 * start and end values of its children at positions 3 and 4 rewritten. The storyboard is then
 * started and the completion handler attached.
 */
using System;
using System.Windows.Media.Animation;
using System.Windows;

namespace SilverlightOrg
{
    /// <summary>
    /// Animation Extensions
    /// </summary>
    public static class AnimationExtensions
    {
        /// <summary>
        /// Animates an element from a to b in both the horizontal and vertical plane
        /// </summary>
        public static void AnimateDoubleTo(
            this UIElement element,
            double seconds,
            string propertyPathX, double oldValueX, double valueX,
            string propertyPathY, double oldValueY, double valueY,
            UIElement dependency,
            double oldValue, double value,
            Storyboard sb, EventHandler completed)
        {
            // With null a new storyboard is created here; it is not returned, so the caller has no
            // reference to it for a later call.
            if (sb == null)
            {
                sb = new Storyboard();
            }
            // On this path children 3 and 4 must be key-frame double animations with at least two
            // frames each: frame 0 holds the start and frame 1 the end. The duration and target
            // paths set when they were built stay unchanged.
            if( sb.Children.Count >= 5)
            {
                var horizontalAnimation = sb.Children[3] as DoubleAnimationUsingKeyFrames;                
                horizontalAnimation.KeyFrames[0].Value = oldValueX;
                horizontalAnimation.KeyFrames[1].Value = valueX;
                var verticalAnimation = sb.Children[4] as DoubleAnimationUsingKeyFrames;                
                verticalAnimation.KeyFrames[0].Value = oldValueY;
                verticalAnimation.KeyFrames[1].Value = valueY;
            }
            else
            {       
                                
                // // HORIZONTAL MOVEMENT                                        
                var frame1Left
                    = new SplineDoubleKeyFrame
                    {
                        KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)),
                        Value = oldValueX,
                    };
                // The end frame's key spline, with control points (0, .6) and (.4, 1), makes the
                // value change quickly at first and slow down as it nears valueX.
                var frame2Left
                    = new SplineDoubleKeyFrame
                    {
                        KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(seconds)),
                        Value = valueX,
                        KeySpline = { ControlPoint1 = new Point(0, .6), ControlPoint2 = new Point(.4, 1) }
                    };
                var animLeft =
                    new DoubleAnimationUsingKeyFrames
                    {
                        BeginTime = TimeSpan.FromSeconds(0),
                        KeyFrames = { frame1Left, frame2Left } // http://msdn.microsoft.com/en-us/library/aa187108(v=office.10).aspx
                    };
                Storyboard.SetTargetProperty(animLeft, new PropertyPath(propertyPathX));
                Storyboard.SetTarget(animLeft, element);
                sb.Children.Add(animLeft);

                // VERTIAL MOVEMENT
                var frame1Top
                    = new SplineDoubleKeyFrame
                    {
                        KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)),
                        Value = oldValueY,
                    };
                var frame2Top
                    = new SplineDoubleKeyFrame
                    {
                        KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(seconds)),
                        Value = valueY,
                        KeySpline = { ControlPoint1 = new Point(0, .6), ControlPoint2 = new Point(.4, 1) }
                    };
                var animTop =
                    new DoubleAnimationUsingKeyFrames
                    {
                        BeginTime = TimeSpan.FromSeconds(0),
                        KeyFrames = { frame1Top, frame2Top } // http://msdn.microsoft.com/en-us/library/aa187108(v=office.10).aspx
                    };
                Storyboard.SetTargetProperty(animTop, new PropertyPath(propertyPathY));
                Storyboard.SetTarget(animTop, element);
                sb.Children.Add(animTop);                

            }            
            sb.Begin();
            if (completed != null)
            {
                // Removing before adding keeps the handler from being subscribed twice when the
                // same storyboard and handler are passed on repeated calls.
                sb.Completed -= completed;
                sb.Completed += completed;
            }
        }
    }    
}
