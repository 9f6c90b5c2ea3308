using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using HP.SupportFramework.Common.Utilities;

namespace TelteVel.Models
{
    #region GifPlayer class
    // This class does two things/
    // 1. It Animates a Gif from an animated Gif file that it loads.
    // 2. It play an audio track when the animated Gif is played.
    internal class GifPlayer
    {
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        // Accessor
        public bool isAnimating { get { return _isAnimating; } }

        // Members
        private Bitmap            _bitmap;
        private BitmapSource[]    _bitmapSources;
        /// <summary>
        /// Index of the next frame in _bitmapSources. It wraps modulo _numFrames.
        /// </summary>
        private int               _sourceIndex;
        private int               _numFrames;
        private System.Windows.Controls.Image _imageControl;
        private System.Windows.Controls.MediaElement _audioControl;
        // The audio handlers of the last Play, removed before the next Play adds its own.
        private RoutedEventHandler _mediaEndedHandler;
        private EventHandler<ExceptionRoutedEventArgs> _mediaFailedHandler;
        // Flags
        private bool              _wasReset;
        private bool              _isAnimating; 


        /// <summary>
        /// numFrames must match the number of frames in the GIF and be above zero, because
        /// GetSource divides by it. If loading fails, the error is only logged, and later calls
        /// fail inside their own try blocks.
        /// </summary>
        public GifPlayer(System.Windows.Controls.Image imageControl, string gifName, int numFrames, System.Windows.Controls.MediaElement audioControl = null)
        {
            try
            {
                _imageControl = imageControl;
                _audioControl = audioControl;
                _numFrames    = numFrames;

                _bitmap = new Bitmap(gifName);


                _bitmapSources = new BitmapSource[_numFrames];

                _isAnimating  = false;
            }
            catch (Exception e) 
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(String.Format("BaseDirectory = {0}", System.Environment.CurrentDirectory), DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage(String.Format("Exception in GifPlayer(gif name = \"{0}\") => {1}", gifName, e.Message), DebugLog.IndentType.None);  
                } 
            }
        }

        #region Methods
        // Gets the next bitmap
        private BitmapSource GetSource()
        {
            BitmapSource bitmapSource = null;
            IntPtr bitmapHandle = IntPtr.Zero;

            try
            {
                // The cache is filled in the order frames are requested. So after a wrap, the
                // cached frame for an index is used instead of the Bitmap's current frame.
                if (_bitmapSources[_sourceIndex] != null) { bitmapSource = _bitmapSources[_sourceIndex]; }
                else
                {
                    bitmapHandle = _bitmap.GetHbitmap();
                    bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(bitmapHandle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                    // Freezing lets the frame be used from any thread and kept in the cache.
                    if (bitmapSource != null && bitmapSource.CanFreeze) { bitmapSource.Freeze(); }

                    _bitmapSources[_sourceIndex] = bitmapSource;

                    // CreateBitmapSourceFromHBitmap copies the pixels, so the GDI handle has to be
                    // freed here or every new frame would leak one.
                    GifPlayer.DeleteObject(bitmapHandle);
                }
            }

            catch (Exception e) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetSource(): " + e.Message, DebugLog.IndentType.None); } }

            // Advances even when creating the frame fails, so one bad frame does not stop the
            // animation. For example, with 4 frames the index goes 0, 1, 2, 3, 0.
            _sourceIndex = (_sourceIndex + 1) % _numFrames;

            return bitmapSource;
        }

        // Update the frame in the ImageControl.
        private void FrameUpdatedCallback()
        {
            try
            {
                if (isAnimating || _wasReset)
                {
                    // Moves the Bitmap to the frame that is due now, before GetSource copies it.
                    ImageAnimator.UpdateFrames();
                    _imageControl.Source = GetSource();
                    ((UIElement)_imageControl.Parent).InvalidateVisual();
                    _wasReset = false;
                }
            }
            catch (Exception e) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in FrameUpdatedCallback(): " + e.Message, DebugLog.IndentType.None); } }
        }

        // When the frame is update we call back to the UI to update the ImageController
        // Here we move the GifAnimation call  back to the UI context.
        private void OnFrameChanged(object sender, EventArgs e)
        {
            if (isAnimating)
            {
                try
                {
                    _imageControl.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(FrameUpdatedCallback));
                }
                catch (Exception ex) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception on OnFrameChanged() => " + ex.Message, DebugLog.IndentType.None); } }
            }
        }

        // Reset the gif
        public void ResetAnimation(bool stop = false)
        {
            if (isAnimating)
            {
                try
                {
                    _sourceIndex = 0;
                    _wasReset = true;
                    _imageControl.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(FrameUpdatedCallback));

                    if (stop) {  Stop(); }
                }            
                catch (Exception e) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception on ResetAnimation() => " + e.Message, DebugLog.IndentType.None); } }
            }
        }

        // Stop the gif animation 
        public void Stop()
        {
            if (isAnimating)
            {
                try
                {
                    ImageAnimator.StopAnimate(_bitmap, OnFrameChanged);
                    _isAnimating = false;
                    // Stop the audio track as well
                    if (_audioControl != null) { _audioControl.Stop(); }
                }
                catch (Exception e) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception on Stop() => " + e.Message, DebugLog.IndentType.None); } }
            }
        }

        // Start the Gif animation.
        public void Play(System.EventHandler afterPlayerCallback = null) 
        {
            if (!isAnimating)
            {
                try
                {
                    _isAnimating = true;

                    _imageControl.Source = GetSource();
                    ImageAnimator.Animate(_bitmap, OnFrameChanged);

                    // Play the audio track as well if we have it.
                    if (_audioControl != null) { PlayAudio(afterPlayerCallback); }
                }
                catch (Exception e) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception on Play() => " + e.Message, DebugLog.IndentType.None); } }
            }
        }

        // Play the associated audio track and call the "OnMediaEnded()" method when the audio track
        // is done.
        private void PlayAudio(System.EventHandler afterPlayerCallback)
        {
            try
            {

                _audioControl.MediaEnded  -= _mediaEndedHandler;
                _audioControl.MediaFailed -= _mediaFailedHandler;

                _audioControl.MediaEnded += _mediaEndedHandler = (obj, args) => { OnMediaEnded(afterPlayerCallback); };

                // A failed track ends the test the same way as a finished track, so the caller is
                // always notified.
                _audioControl.MediaFailed += _mediaFailedHandler = (obj, e) =>
                {
                    OnMediaEnded(afterPlayerCallback);
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception when playing media file => " + e.ErrorException.Message, DebugLog.IndentType.None); }
                };

                _audioControl.Play();
            }
            catch (Exception e) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception on PlayAudio() => " + e.Message, DebugLog.IndentType.None); } }
        }
        
        // After the audio  track and the Gif animation are both complete we close the MediaElement
        // and call the "afterPlayerCallback" method to notify the game that Audio Test is done.
        private void OnMediaEnded(System.EventHandler afterPlayerCallback)
        {
            try
            {
                // Notify the gif animation that we are done.
                ResetAnimation(true);
                
                // Close the media element
                _audioControl.Close();
 
                // Callback the audio check game with a message that we are done.
                if (afterPlayerCallback != null) { afterPlayerCallback(null, null); }
            }
            catch (Exception e) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception on OnMediaEnded() => " + e.Message, DebugLog.IndentType.None); } }
        }


        #endregion
    }

    #endregion
}
