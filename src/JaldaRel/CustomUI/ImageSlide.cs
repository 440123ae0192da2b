/*
 * Shows a rotating sequence of advert entries in a picture box, each with a hover title and a link
 * opened on click. StartAnimation shows the first entry at once and starts a timer whose Elapsed
 * handler calls SetNewImage every TransitionInterval seconds. SetNewImage copies the entry's
 * image, title and URL into the control and advances currentImage around the list. StopAnimation
 * stops the timer and sets currentImage to -1, which OnMouseEnter and OnClick read as stopped,
 * falling back to the Default properties, as they also do when ImageList is empty.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Timers;

namespace JaldaRel.CustomUI
{
    [global::System.SerializableAttribute()]
    public class ImageSlide : PictureBox
    {
        /// <summary>
        /// This slide's position in its own rotation.
        /// </summary>
        private int currentImage;
        private Image _defaultImage;
        /// <summary>
        /// Drives the rotation. The TransitionInterval setter keeps its Interval in milliseconds.
        /// </summary>
        private readonly System.Timers.Timer TransitionIntervalTimer = new System.Timers.Timer();
        private readonly ToolTip imageTooltip = new ToolTip();
        /// <summary>
        /// The constructor replaces this with a new empty collection. The ImageList setter stores a
        /// caller's collection itself rather than a copy.
        /// </summary>
        private Collection<FTAdStruct> _imageList = new Collection<FTAdStruct>();
        private Cursor _imageCursor;
        private int _transitionInterval;
        private IContainer components;
        /// <summary>
        /// Default title for default image
        /// </summary>
        [DefaultValue("")]
        [Browsable(true)]
        [Category("Transition Properties")]
        [Description("Default Title for default image")]
        public string DefaultTitle { get; set; }
        
        /// <summary>
        /// Default image to display if ImageList is empty
        /// </summary>
        [DefaultValue(null)]
        [Browsable(true)]
        [Category("Transition Properties")]
        [Description("Default image when transition is not started.")]
        public Image DefaultImage
        {
            get
            {
                return _defaultImage;
            }
            set
            {
                _defaultImage = value;
                // Assigning a default also shows it at once, even while a rotation runs, until the
                // next tick replaces it.
                Image = _defaultImage;
            }
        }

        /// <summary>
        /// Default target URL if ImageList is empty
        /// </summary>
        [DefaultValue("")]
        [Browsable(true)]
        [Category("Transition Properties")]
        [Description("Default URL for default image.")]
        public string DefaultURL{ get; set; }

        /// <summary>
        /// Array of images for transition
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Collection<FTAdStruct> ImageList
        {
            get
            {
                return _imageList;
            }
            set
            {
                _imageList = value;
            }
        }

        /// <summary>
        /// Cursor of the control when user hovers it with mouse
        /// default value is Cursors.Hand 
        /// </summary>
        [Browsable(true)]
        [Description("Cursor when user hovers the image with mouse.")]
        [Category("Transition Properties")]
        public Cursor ImageCursor
        {
            get
            {
                return _imageCursor;
            }
            set
            {
                _imageCursor = value;
                Cursor = ImageCursor;
            }
        }

        /// <summary>
        /// Transition time between iamges in seconds
        /// </summary>
        [Browsable(true)]
        [Category("Transition Properties")]
        [DefaultValue(10)]
        [Description("Transition interval in seconds.")]
        public int TransitionInterval
        {
            get
            {
                return _transitionInterval;
            }
            set
            {
                _transitionInterval = value;
                // Seconds become milliseconds, so 10 gives 10000. System.Timers.Timer rejects an
                // interval of zero or less with an ArgumentException, so values below 1 throw
                // here.
                TransitionIntervalTimer.Interval = value * 1000;
            }
        }

        public ImageSlide()
        {
            InitializeComponent();
            ImageCursor = Cursors.Hand;
            // The seconds setter gives the timer its starting interval of 10 seconds.
            TransitionInterval = 10;
            // Elapsed is marshalled onto this control's thread, so SetNewImage runs on the UI
            // thread.
            TransitionIntervalTimer.SynchronizingObject = this;
            TransitionIntervalTimer.Elapsed += TransitionIntervalTimer_Elapsed;
            ImageList = new Collection<FTAdStruct>();
            // Registers the control with the tooltip using empty text. Titles are shown explicitly
            // from OnMouseEnter instead.
            imageTooltip.SetToolTip(this, "");
            imageTooltip.UseFading = true;
            if(DefaultImage != null)
                Image = DefaultImage;
        }

        private void TransitionIntervalTimer_Elapsed(object sender, System.EventArgs e)
        {
            SetNewImage();
        }

        /// <summary>
        /// The title and link of the image on display in this slide.
        /// </summary>
        private string CurrentTitleText = "";
        private string CurrentURL = "";

        /// <summary>
        /// currentImage names the entry to show next: that entry is displayed, then the index is
        /// advanced with wrap-around. With three entries and currentImage 2, entry 2 is shown and
        /// currentImage goes back to 0. The index must be below ImageList.Count, and the -1 left by
        /// StopAnimation is clamped to 0.
        /// </summary>
        private void SetNewImage()
        {           
            if (ImageList.Count > 0)
            {
                if (currentImage < 0)
                    currentImage = 0;
                
                Image = ImageList[currentImage].Image;
                CurrentTitleText = ImageList[currentImage].Title;
                CurrentURL = ImageList[currentImage].URL;
                if (currentImage == ImageList.Count - 1)
                    currentImage = 0;
                else
                    currentImage++;                
            }
            else
            {
                // When the list is empty and there is no DefaultImage, the displayed image is left
                // as it is, while the title and URL are still reset to the defaults.
                if (DefaultImage != null)
                    Image = DefaultImage;

                CurrentTitleText = DefaultTitle;
                CurrentURL = DefaultURL;                
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // CurrentTitleText holds the entry last set by SetNewImage. A currentImage of -1 means
            // stopped; in that case DefaultTitle is shown, but only when DefaultURL is set. Each
            // tooltip stays for 5000 ms.
            if (ImageList != null && ImageList.Count > 0)
            {
                if (currentImage > -1)
                    imageTooltip.Show(CurrentTitleText, this, 5000);
                else
                {
                    if (!String.IsNullOrEmpty(DefaultURL))
                        imageTooltip.Show(DefaultTitle, this, 5000);
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(DefaultTitle))
                    imageTooltip.Show(DefaultTitle, this, 5000);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            // Follows the same branches as OnMouseEnter, opening the URL through Process.Start.
            // Every exception, such as one from an empty or unopenable URL, is swallowed so a
            // click never throws.
            try
            {
                base.OnClick(e);
                if (ImageList != null && ImageList.Count > 0)
                {
                    if (currentImage > -1)
                        Process.Start(CurrentURL);
                    else
                    {
                        if (!String.IsNullOrEmpty(DefaultURL))
                            Process.Start(DefaultURL);                        
                    }
                }
                else
                {
                    if (!String.IsNullOrEmpty(DefaultURL))
                        Process.Start(DefaultURL);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Start the transition of images.
        /// </summary>
        public void StartAnimation()
        {
            // Calling this again while running does nothing, so the rotation is not reset.
            if (TransitionIntervalTimer.Enabled)
                return;
            // A start always begins at the first entry, which is shown immediately rather than
            // after one interval.
            currentImage = 0;
            SetNewImage();
            TransitionIntervalTimer.Enabled = true;
            TransitionIntervalTimer.Start();
        }

        /// <summary>
        /// Stop the transition. If image were set, current image will remain
        /// </summary>
        public void StopAnimation()
        {
            if (TransitionIntervalTimer.Enabled)
            {
                // Marks the slide as stopped for OnMouseEnter and OnClick, and leaves the image on
                // display in place.
                currentImage = -1;
                TransitionIntervalTimer.Enabled = false;
                TransitionIntervalTimer.Stop();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The timer and tooltip are released whenever the control is disposed, independent of
            // the container.
            if (disposing)
            {
                TransitionIntervalTimer.Dispose();
                imageTooltip.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
