/*
 * Wraps one child view so it can be zoomed with a pinch and, once zoomed, moved with a pan. The
 * pinch handler scales the content from its top-left anchor and moves its translation so the
 * pinched point stays in place. Both handlers clamp the translation so the content cannot be
 * dragged past its edges. xOffset and yOffset hold the translation left by the last gesture and
 * are the base that both handlers add to. blnDisableMove is set by every pinch phase and cleared
 * only by a completed pan.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Talsalia.UI.Views
{
    public class PinchToZoomContainer : ContentView
    {
        /// <summary>
        /// Zoom level built up across pinches; it never drops below 1 and has no upper bound.
        /// </summary>
        private double currentScale = 1;
        private double xOffset = 0;
        private double yOffset = 0;
        private double startScale = 1;

        private Point startScaleOrigin;
        private bool blnDisableMove;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);

            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(panGesture);
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // At scale 1 the content is never panned, so it stays aligned with the container.
            if (Content.Scale == 1)
            {
                return;
            }

            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    if (blnDisableMove)
                    {
                        break;
                    }

                    // Clamped between 0 and minus the overhang of the scaled content past the main
                    // page; for example, width 400 at scale 2 on a 400-wide page gives a range of
                    // -400 to 0.
                    Content.TranslationX =
                        Math.Max(Math.Min(0, xOffset + (e.TotalX * Scale)), -Math.Abs(Content.Width * Content.Scale - Application.Current.MainPage.Width));
                    Content.TranslationY =
                        Math.Max(Math.Min(0, yOffset + (e.TotalY * Scale)), -Math.Abs(Content.Height * Content.Scale - Application.Current.MainPage.Height));
                    break;

                case GestureStatus.Completed:
                    if (blnDisableMove)
                    {
                        blnDisableMove = false;
                        // This pan came during or after a pinch, so its offsets are not saved and
                        // the flag is cleared for the next pan.
                        return;
                    }

                    xOffset = Content.TranslationX;
                    yOffset = Content.TranslationY;
                    break;

                default:
                    break;
            }
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                startScale = Content.Scale;
                // Anchoring at the top-left leaves the translation below to decide alone where the
                // pinched point ends up.
                Content.AnchorX = 0;
                Content.AnchorY = 0;
                blnDisableMove = true;
            }

            if (e.Status == GestureStatus.Running)
            {
                // e.Scale is the change since the last update, weighted by the scale at the start
                // of the pinch; starting from 2, an update of 1.05 adds 0.1.
                currentScale += (e.Scale - 1) * startScale;
                currentScale = Math.Max(1, currentScale);

                // Converts the pinch origin, given as a fraction of the container, into a fraction
                // of the content's unscaled size.
                var renderedX = Content.X + xOffset;
                var deltaX = renderedX / Width;
                var deltaWidth = Width / (Content.Width * startScale);
                var originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                var renderedY = Content.Y + yOffset;
                var deltaY = renderedY / Height;
                var deltaHeight = Height / (Content.Height * startScale);
                var originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                var targetX = xOffset - (originX * Content.Width * (currentScale - startScale));
                var targetY = yOffset - (originY * Content.Height * (currentScale - startScale));

                // Keeps the left and top edges from moving inside the container; width 300 at
                // scale 2 allows -300 to 0.
                Content.TranslationX =
                    targetX.Clamp(-Content.Width * (currentScale - 1), 0);
                Content.TranslationY =
                    targetY.Clamp(-Content.Height * (currentScale - 1), 0);
                
                Content.Scale = currentScale;
                
                blnDisableMove = true;
            }

            if (e.Status == GestureStatus.Completed)
            {
                // Saved as the base for the next pan or pinch.
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
                blnDisableMove = true;
            }
        }
    }
}
