/*
 * Lets a pinch gesture zoom one child view. The view is anchored at its top-left corner and
 * clamped so it never shrinks below normal size or slides away from the edges. Each pinch records
 * its starting scale, updates the scale and translation while running, and saves the final
 * translation as the offset for the next pinch.
 */
using Xamarin.Forms;

namespace WellaTor
{
    public class ZoomGestureContainer : ContentView
    {
        /// <summary>
        /// The scale and offsets persist between pinches, so a new pinch continues from the last
        /// result.
        /// </summary>
        double currentScale = 1;
        double startScale = 1, xOffset = 0, yOffset = 0;
        public ZoomGestureContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
        }
        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                startScale = Content.Scale;
                // The top-left anchor keeps the translation math relative to the view's origin.
                Content.AnchorX = 0;
                Content.AnchorY = 0;
            }
            if (e.Status == GestureStatus.Running)
            {
                // With startScale 2 and e.Scale 1.1, the scale grows by 0.2.
                currentScale += (e.Scale - 1) * startScale;
                currentScale = System.Math.Max(1, currentScale);
                var renderedX = Content.X + xOffset;
                var deltaX = renderedX / Width;
                var deltaWidth = Width / (Content.Width * startScale);
                var originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;
                var renderedY = Content.Y + yOffset;
                var deltaY = renderedY / Height;
                var deltaHeight = Height / (Content.Height * startScale);
                var originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;
                var targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
                var targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

                // With width 100 at scale 2, X is bounded to [-100, 0]. At scale 1, both bounds
                // are 0.
                Content.TranslationX =
                    targetX.Clamp(-Content.Width * (currentScale - 1), 0);
                Content.TranslationY =
                    targetY.Clamp(-Content.Height * (currentScale - 1), 0);
                Content.Scale = currentScale;
            }
            if (e.Status == GestureStatus.Completed)
            {
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
            }
        }
    }
}

namespace WellaTor
{
    public static class DoubleExtensions
    {
        public static double Clamp(this double self, double min, double max)
        {
            // If min exceeds max, max is returned.
            return System.Math.Min(max, System.Math.Max(self, min));
        }
    }
}
