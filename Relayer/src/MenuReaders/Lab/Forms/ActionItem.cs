/*
 * Holds the state of one named command (caption, image index, check mark, enabled and visible
 * flags, shortcut and tag) in a form XmlSerializer writes as attributes, and announces changes
 * through per-property events. Enabled and Visible are also pushed to the HostControl when one is
 * attached. Assigning Group ties the item to its CommandSet. When an image index is set, it also
 * renders a menu bitmap from the shared image list and keeps both the Bitmap and its GDI handle
 * until ReleaseImage frees them. Activate forwards to the group's RaiseCommand, and FindItem
 * resolves a dotted id through the application's registered command sets.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;
using System.Xml.Serialization;
using Workbench.Lab;

namespace MenuReaders.Lab.Forms
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public sealed class ActionItem
    {
        /// <summary>
        /// No change event is raised for Name; ToString returns it, so an item without a name
        /// prints as null.
        /// </summary>
        [XmlAttribute]
        [ParenthesizePropertyName(true)]
        public string Name
        {
            get
            {
                return mName;
            }
            set
            {
                mName = value;
            }
        }
        string mName;
        public event EventHandler CaptionChanged;

        [XmlAttribute]
        public string Caption
        {
            get
            {
                return mCaption;
            }
            // CaptionChanged fires on every assignment, even when the new caption equals the old
            // one, unlike ImageIndex, Checked, Enabled and Visible, which fire only on a real
            // change.
            set
            {
                mCaption = value;
                if (CaptionChanged != null)
                    CaptionChanged(this, EventArgs.Empty);
            }
        }
        string mCaption = "";
        public event EventHandler ImageIndexChanged;

        /// <summary>
        /// -1 means no image. The menu bitmap is built only inside the Group setter, so changing
        /// this after Group has been assigned leaves image and bitmapHandle as they were.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(-1)]
        public int ImageIndex
        {
            get
            {
                return mImageIndex;
            }
            set
            {
                if (mImageIndex != value)
                {
                    mImageIndex = value;
                    if (ImageIndexChanged != null)
                        ImageIndexChanged(this, EventArgs.Empty);
                }
            }
        }
        int mImageIndex = -1;
        public event EventHandler CheckedChanged;

        [XmlAttribute]
        [DefaultValue(false)]
        public bool Checked
        {
            get
            {
                return mCheck;
            }
            set
            {
                if (mCheck != value)
                {
                    mCheck = value;
                    if (CheckedChanged != null)
                        CheckedChanged(this, EventArgs.Empty);
                }
            }
        }
        bool mCheck = false;
        public event EventHandler EnabledChanged;

        [XmlAttribute]
        [DefaultValue(true)]
        public bool Enabled
        {
            get
            {
                return mEnabled;
            }
            set
            {
                // The host control is updated before EnabledChanged is raised, so handlers already
                // see the control in its new state; Activate also checks this flag.
                if (mEnabled != value)
                {
                    mEnabled = value;
                    if (mControl != null)
                        mControl.Enabled = value;
                    if (EnabledChanged != null)
                        EnabledChanged(this, EventArgs.Empty);
                }
            }
        }
        bool mEnabled = true;
        public event EventHandler VisibleChanged;

        [XmlAttribute]
        [DefaultValue(true)]
        public bool Visible
        {
            get { return mVisible; }
            set
            {
                if (mVisible != value)
                {
                    mVisible = value;
                    if (mControl != null)
                        mControl.Visible = value;
                    if (VisibleChanged != null)
                        VisibleChanged(this, EventArgs.Empty);
                }
            }
        }
        bool mVisible = true;

        /// <summary>
        /// Stored only: no event is raised and nothing here applies the shortcut to a control.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(Shortcut.None)]
        public Shortcut Shortcut
        {
            get
            {
                return mShortcut;
            }
            set
            {
                mShortcut = value;
            }
        }
        Shortcut mShortcut = Shortcut.None;

        /// <summary>
        /// Without an XmlAttribute mark XmlSerializer writes Tag as a child element, and
        /// DefaultValue(null) leaves it out when unset.
        /// </summary>
        [DefaultValue(null)]
        public string Tag
        {
            get { return mTag; }
            set { mTag = value; }
        }
        string mTag;


        public override string ToString()
        {
            return mName;
        }

        internal CommandSet Group
        {
            get
            {
                return mMenuContainer;
            }
            // Example: ImageIndex 3 in a set whose imageOffset is 16 draws entry 19 of the shared
            // image list. Setting null, or an item with ImageIndex -1, only stores the group and
            // builds no bitmap.
            set
            {
                mMenuContainer = value;
                if (value != null && mImageIndex >= 0)
                {
                    // An OS major version above 5 takes the 32-bit premultiplied-alpha path, which
                    // copies the image as it is; lower versions get a 24-bit greyed copy.
                    bool newerSystem = Environment.OSVersion.Version.Major > 5;
                    Image source = ImageRegistry.SharedImageList.Images[mImageIndex + value.imageOffset];
                    if (newerSystem)
                    {
                        image = new Bitmap(
                            source.Width,
                            source.Height,
                            System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                    }
                    else
                    {
                        // The bitmap is 6 pixels wider than the source; the image is drawn at x 0,
                        // so the extra columns on the right keep the menu colour from g.Clear.
                        image = new Bitmap(
                            source.Width + 6,
                            source.Height,
                            System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    }
                    Color bkgColor = SystemColors.Menu;
                    using (Graphics g = Graphics.FromImage(image))
                    {
                        if (newerSystem)
                        {
                            ImageRegistry.SharedImageList.Draw(g, 0, 0, mImageIndex + value.imageOffset);
                        }
                        else
                        {
                            g.Clear(bkgColor);
                            // DrawImageDisabled paints a greyed version of the image over the
                            // menu-coloured background.
                            ControlPaint.DrawImageDisabled(g, ImageRegistry.SharedImageList.Images[mImageIndex + value.imageOffset], 0, 0, bkgColor);
                        }

                    }
                    // The colour passed is the background used for the GDI handle; a transparent one
                    // keeps the alpha of the 32-bit bitmap. The handle must be freed with
                    // DeleteObject, which ReleaseImage does.
                    bitmapHandle = image.GetHbitmap(Color.FromArgb(0, 0, 0, 0));
                }
            }
        }
        CommandSet mMenuContainer;

        internal static KeysConverter KeyConverter = new KeysConverter();

        public void Activate()
        {
            // Requires Group to have been set, since the command is raised through it; a disabled
            // item does nothing.
            if (mEnabled)
                mMenuContainer.RaiseCommand(this);
        }

        internal void ReleaseImage()
        {
            // Both fields are reset after being freed, so a second call frees nothing twice.
            if (bitmapHandle != IntPtr.Zero)
                NativeMethods.DeleteObject(bitmapHandle);
            bitmapHandle = IntPtr.Zero;
            if (image != null)
                image.Dispose();
            image = null;
        }

        internal static ActionItem FindItem(string id)
        {
            // The id has the form set.command: the part before the first dot picks a command set,
            // the second part names the command in it, and any later parts are ignored.
            string[] ids = id.Split('.');
            // The as cast gives null for a missing key or an entry of another type, and then null
            // is returned.
            ProviderTypeInfo reg = AppHost.CommandSets.InnerList[ids[0]] as ProviderTypeInfo;
            if (reg != null)
                return reg.Provider.CommandSet.GetCommandByName(ids[1]);
            return null;
        }

        /// <summary>
        /// Gets the index of this command in the command list.
        /// </summary>
        public int Index
        {
            get { return index; }
        }
        /// <summary>
        /// Only written from inside the assembly; Index exposes it read-only.
        /// </summary>
        internal int index;

        /// <summary>
        /// Gets or sets the control which is associated to this command.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public Control HostControl
        {
            get
            {
                return mControl;
            }
            set
            {
                mControl = value;
            }
        }
        Control mControl;


        /// <summary>
        /// Owned by this item from the Group setter until ReleaseImage; zero when no bitmap exists.
        /// </summary>
        internal IntPtr bitmapHandle = IntPtr.Zero;
        internal Bitmap image = null;
    }
}
