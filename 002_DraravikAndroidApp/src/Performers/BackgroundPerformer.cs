/*
 * Shows a background image as one narrative step and reports the image's Id through Finished once
 * it is done.
 */
using System;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model.Narratives;
using Draravik.AndroidApp.Views;

namespace Draravik.AndroidApp.Performers
{
    /// <summary>
    /// Fades in (and pans) a background image; a replay shows it at once.
    /// </summary>
    public class BackgroundPerformer : INarrativeRenderer
    {
        private readonly BackgroundImage _image;
        private readonly BackgroundView _view;

        public event EventHandler<string> Finished;

        public BackgroundPerformer(BackgroundImage image, BackgroundView view)
        {
            _image = image;
            _view = view;
        }

        public void Run(bool isReplay)
        {
            if (isReplay)
            {
                _view.DisplayImage(_image.Filename, _image.Pan);
                // On a replay, Finished is raised synchronously, before Run returns.
                Finished?.Invoke(this, _image.Id);
                return;
            }

            // On a live run, Finished is raised from the callback handed to AnimateImage, so the
            // step ends whenever the view invokes that callback.
            _view.AnimateImage(_image.Filename, _image.FadeInDuration, _image.Pan, _image.PanDuration, () => Finished?.Invoke(this, _image.Id));
        }
    }
}
