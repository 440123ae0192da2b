using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace JaldaRel.CustomUI
{
    #region Specialized ListViewItemEx class

    /// <summary>
    /// This is the overriden Item class for the custom list. 
    /// </summary>
    public class ListViewItemEx : System.Windows.Forms.ListViewItem, IComparable
    {
        #region Constructors.
        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class.
        /// </summary>
        public ListViewItemEx(): base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> containing information about the instance being deserializing.</param>
        /// <param name="context">A <see cref="StreamingContext"/> containing context information about the serialized stream.</param>
        protected ListViewItemEx(SerializationInfo info, StreamingContext context): base(info, context)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class of the object with a text label.
        /// </summary>
        /// <param name="text">The text label of the added item.</param>
        public ListViewItemEx(string text): base(text)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class with a text label and an image.
        /// </summary>
        /// <param name="text">The text label of the added item.</param>
        /// <param name="imageIndex">The image index of the added item.</param>
        public ListViewItemEx(string text, int imageIndex): base(text, imageIndex)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class with an array of items and an image.
        /// </summary>
        /// <param name="items">An array of strings representing the subitems of the added item.</param>
        public ListViewItemEx(string[] items): base(items)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class with an array of items and an image.
        /// </summary>
        /// <param name="items">An array of strings representing the subitems of the added item.</param>
        /// <param name="imageIndex">The index position of the image associated with the added item.</param>
        public ListViewItemEx(string[] items, int imageIndex): base(items, imageIndex)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class with an array of items, an image index, and
        /// custom colors.
        /// </summary>
        /// <param name="items">An array of strings representing the subitems of the added item.</param>
        /// <param name="imageIndex">The index position of the image associated with the added item.</param>
        /// <param name="foreColor">The <see cref="Color"/> that represents the added item's foreground color.</param>
        /// <param name="backColor">The <see cref="Color"/> that represents the added item's background color.</param>
        /// <param name="font">A <see cref="Font"/> object that represents the item's display font.</param>
        public ListViewItemEx(string[] items, int imageIndex, System.Drawing.Color foreColor, System.Drawing.Color backColor, System.Drawing.Font font) : base(items, imageIndex, foreColor, backColor, font)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class with an array of items and an image.
        /// </summary>
        /// <param name="subItems">An array of strings representing the subitems of the added item.</param>
        /// <param name="imageIndex">The index position of the image associated with the added item.</param>
        public ListViewItemEx(ListViewItem.ListViewSubItem[] subItems, int imageIndex) : base(subItems, imageIndex)
        {
            this.Initialize();
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class belonging to the specified group.
        /// </summary>
        /// <param name="group">The <see cref="ListViewGroup"/> to which the new item belongs.</param>
        public ListViewItemEx(System.Windows.Forms.ListViewGroup group): base(group)
        {
            this.Initialize();
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class with a text label and associates
        /// it with the specified group.
        /// </summary>
        /// <param name="text">The text label of the added item.</param>
        /// <param name="group">The <see cref="ListViewGroup"/> to which the new item belongs.</param>
        public ListViewItemEx(string text, System.Windows.Forms.ListViewGroup group): base(text, group)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class with a text label and 
        /// image index and associates it with the specified group.
        /// </summary>
        /// <param name="text">The text label of the added item.</param>
        /// <param name="imageIndex">The index of the image associated with the item to use for each view.</param>
        /// <param name="group">The <see cref="ListViewGroup"/> to which the new item belongs.</param>
        public ListViewItemEx(string text, int imageIndex, System.Windows.Forms.ListViewGroup group): base(text, imageIndex, group)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class that contains an array of subitems
        /// and associates it with the specified group of list items.
        /// </summary>
        /// <param name="items">An array of strings representing the subitems of the added item.</param>
        /// <param name="group">The <see cref="ListViewGroup"/> to which the new item belongs.</param>
        public ListViewItemEx(string[] items, System.Windows.Forms.ListViewGroup group): base(items, group)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class
        /// </summary>
        /// <param name="items">An array of strings representing the subitems of the added item.</param>
        /// <param name="imageIndex">The index of the image associated with the item to use for each view.</param>
        /// <param name="group">The <see cref="ListViewGroup"/> to which the new item belongs.</param>
        public ListViewItemEx(string[] items, int imageIndex, System.Windows.Forms.ListViewGroup group): base(items, imageIndex, group)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class. 
        /// </summary>
        /// <param name="items">An array of strings representing the subitems of the added item.</param>
        /// <param name="imageIndex">The index of the image associated with the item to use for each view.</param>
        /// <param name="foreColor">The <see cref="Color"/> that represents the added item's foreground color.</param>
        /// <param name="backColor">The <see cref="Color"/> that represents the added item's background color.</param>
        /// <param name="font">A <see cref="Font"/> object that represents the item's display font.</param>
        /// <param name="group">The <see cref="ListViewGroup"/> to which the new item belongs.</param>
        public ListViewItemEx(string[] items, int imageIndex, System.Drawing.Color foreColor, System.Drawing.Color backColor, System.Drawing.Font font, System.Windows.Forms.ListViewGroup group): base(items, imageIndex, foreColor, backColor, font, group)
        {
            this.Initialize();
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class.
        /// </summary>
        /// <param name="subItems">An array of strings representing the subitems of the added item.</param>
        /// <param name="imageIndex">The index position of the image associated with the added item.</param>
        /// <param name="group">The <see cref="ListViewGroup"/> to which the new item belongs.</param>
        public ListViewItemEx(ListViewItem.ListViewSubItem[] subItems, int imageIndex, System.Windows.Forms.ListViewGroup group): base(subItems, imageIndex, group)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class with a text label.
        /// </summary>
        /// <param name="text">The text label of the added item.</param>
        /// <param name="imageKey">The key of the image associated with the item.</param>
        public ListViewItemEx(string text, string imageKey) : base(text, imageKey)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class with an array of items and an image.
        /// </summary>
        /// <param name="items">An array of strings representing the subitems of the added item.</param>
        /// <param name="imageKey">The key of the image associated with the added item.</param>
        public ListViewItemEx(string[] items, string imageKey) : base(items, imageKey)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class with an array of items and an image key, a foreground color,
        /// a background color, and a font.
        /// </summary>
        /// <param name="items">An array of strings representing the subitems of the added item.</param>
        /// <param name="imageKey">The key of the image associated with the added item.</param>
        /// <param name="foreColor">The <see cref="Color"/> that represents the added item's foreground color.</param>
        /// <param name="backColor">The <see cref="Color"/> that represents the added item's background color.</param>
        /// <param name="font">A <see cref="Font"/> object that represents the item's display font.</param>
        public ListViewItemEx(string[] items, string imageKey, System.Drawing.Color foreColor, System.Drawing.Color backColor, System.Drawing.Font font) : base(items, imageKey, foreColor, backColor, font)
        {
            this.Initialize();
        }
         
        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class with an array of items and an image.
        /// </summary>
        /// <param name="subItems">An array of strings representing the subitems of the added item.</param>
        /// <param name="imageKey">The key associated with the image for the added item.</param>
        public ListViewItemEx(ListViewItem.ListViewSubItem[] subItems, string imageKey) : base(subItems, imageKey)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class with a text label and image key and associates
        /// it with the specified group.
        /// </summary>
        /// <param name="text">The text label of the added item.</param>
        /// <param name="imageKey">The key associated with the image for the added item.</param>
        /// <param name="group">The <see cref="ListViewGroup"/> to which the new item belongs.</param>
        public ListViewItemEx(string text, string imageKey, System.Windows.Forms.ListViewGroup group) : base(text, imageKey, group)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class that contains an array of subitems,
        /// an image key, and associates it with the specified group of list items.
        /// </summary>
        /// <param name="items">An array of strings representing the subitems of the added item.</param>
        /// <param name="imageKey">The key associated with the image for the added item.</param>
        /// <param name="group">The <see cref="ListViewGroup"/> to which the new item belongs.</param>
        public ListViewItemEx(string[] items, string imageKey, System.Windows.Forms.ListViewGroup group) : base(items, imageKey, group)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class
        /// </summary>
        /// <param name="items">An array of strings representing the subitems of the added item.</param>
        /// <param name="imageKey">The key associated with the image for the added item.</param>
        /// <param name="foreColor">The <see cref="Color"/> that represents the added item's foreground color.</param>
        /// <param name="backColor">The <see cref="Color"/> that represents the added item's background color.</param>
        /// <param name="font">A <see cref="Font"/> object that represents the item's display font.</param>
        /// <param name="group">The <see cref="ListViewGroup"/> to which the new item belongs.</param>
        public ListViewItemEx(string[] items, string imageKey, System.Drawing.Color foreColor, System.Drawing.Color backColor, System.Drawing.Font font, System.Windows.Forms.ListViewGroup group) : base(items, imageKey, foreColor, backColor, font, group)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class.
        /// </summary>
        /// <param name="subItems">An array of strings representing the subitems of the added item.</param>
        /// <param name="imageKey">The key of the image associated with the added item.</param>
        /// <param name="group">The <see cref="ListViewGroup"/> to which the new item belongs.</param>
        public ListViewItemEx(ListViewItem.ListViewSubItem[] subItems, string imageKey, System.Windows.Forms.ListViewGroup group) : base(subItems, imageKey, group)
        {
            this.Initialize();
        }

        /// <summary>
        /// Copies each ListViewSubItem of the base item into the extended subitems collection.
        /// </summary>
        private void Initialize()
        {
            // Mirrors the base subitems into the extended list. ArrayListEx.Add forwards only
            // strings to the base list, so adding ListViewSubItem objects here does not modify the
            // collection being enumerated. If Add also forwarded subitems, this loop would change
            // its own source.
            foreach (ListViewItem.ListViewSubItem subitem in base.SubItems)
            {
                this.SubItems.Add(subitem);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class.
        /// </summary>
        /// <param name="control">Control to add as a subitem</param>
        public ListViewItemEx(Control control):base("")
        {
           // Initialize is not called here. The extended list holds only the control, at column 0,
           // while the base item keeps its empty text subitem.
           this.SubItems.Add(control);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemEx"/> class.
        /// </summary>
        /// <param name="control">Control array to add as subitems</param>
        public ListViewItemEx(params Control[] control)
        {
            foreach (Control one_control in control)
            {
                // ArrayListEx.Add does not forward controls to the base list, so an empty string
                // is added to the base subitems for each control. Each control's position in the
                // array becomes its column index.
                this.SubItems.Add(one_control);
                base.SubItems.Add("");
            }
        }
        #endregion

        ArrayListEx _subItems;
        /// <summary>
        /// Gets a collection of subitems associated with the list view item.
        /// </summary>
        /// <value>An <see cref="ArrayListEx"/> that contains subitems of the list view item.</value>
        /// <filterpriority>1</filterpriority>
        public new ArrayListEx SubItems
        {
            get
            {
                // Created on first access. HasControls reads the field directly, so checking it
                // never creates the list.
                return _subItems ?? (_subItems = new ArrayListEx(this));
            }
            set
            {
                _subItems = value;
            }
        }

        #region new members

        /// <summary>
        /// Gets a System.Boolean value determining if the current item has controls as subitems. 
        /// </summary>
        [Browsable(false)]
        public bool HasControls
        {
            get
            {
                // With no list yet, the result is false without allocating one.
                return _subItems == null ? false : _subItems.OfType<Control>().Any();
            }
        }

        /// <summary>
        /// Reference to the parent collection for quick remove functionality.
        /// </summary>
        protected internal ListViewExItemCollection Parent { get; set; }


        /// <summary>
        /// Adds a subitem to the end of the list of subitems.
        /// </summary>
        /// <param name="item">The subitem to add.</param>
        /// <exception cref="System.ArgumentNullException">The item is null.</exception>
        public void AddSubItem(ListViewItem.ListViewSubItem item)
        {
            // Goes into the extended list; AddBase ignores non-strings, so the subitem is also
            // added to the base list explicitly. Both lists grow by one.
            this.SubItems.Add(item);
            base.SubItems.Add(item);
        }

        /// <summary>
        /// Adds a subitem to the end of the list of subitems.
        /// </summary>
        /// <param name="control">The subitem to add.</param>
        /// <exception cref="System.ArgumentNullException">The item is null.</exception>
        public void AddSubItem(Control control)
        {
            // Only the extended list grows. The base subitems are left unchanged.
            this.SubItems.Add(control);
        }

        /// <summary>
        /// Hides the current ListViewItemEx
        /// </summary>
        public void Hide()
        {
            // Parent is set only by Add or Insert on the collection. It must be non-null here, so
            // the item must already be in a collection.
            this.Parent.Hide(this);
        }

        /// <summary>
        /// Removes the current ListViewItemEx, and controls in case of having them
        /// </summary>
        public void Remove(bool RemoveHidden = true)
        {
            // Parent is set only by Add or Insert on the collection. It must be non-null here, so
            // the item must already be in a collection.
            this.Parent.Remove(this, RemoveHidden);
        }

        /// <summary>
        /// Invokes the Remove method of the base ListViewItem object.
        /// </summary>
        public void BaseRemove()
        {
            base.Remove();
        }

        /// <summary>
        /// Adds the given value to the subitems collection of the base ListViewItem class
        /// Invoked when a string is added to subitems
        /// </summary>
        /// <param name="value">Value to add to the base collection</param>
        public void AddBase(Object value)
        {
            // Only strings are mirrored into the base subitems. Controls and ListViewSubItem
            // objects must be added there by the caller.
            if (value is String)
            {
                base.SubItems.Add((String)value);
            }
        }

        /// <summary>
        /// Clears the subitems collection of the base ListViewItem class
        /// </summary>
        public void ClearBase()
        {
            base.SubItems.Clear();
        }
        #endregion
        #region Overrides.

        /// <summary>
        /// Creates an exact copy of this ListViewItemEx.
        /// </summary>
        /// <returns>The <see cref="ListViewItemEx"/> object this method creates, cast as an object.</returns>
        public new ListViewItemEx Clone()
        {

            ListViewItem copy = (ListViewItem)base.Clone();
            ListViewItemEx newitem = copy as ListViewItemEx;
            // Mono's ListViewItem.Clone makes a plain ListViewItem, so the ListViewItemEx is made
            // from that copy's subitems and image index, with its Name and Tag.
            if (newitem == null)
            {
                newitem = new ListViewItemEx(copy.SubItems.Cast<ListViewSubItem>().ToArray(), copy.ImageIndex) { Name = copy.Name, Tag = copy.Tag };
            }
            // The clone gets its own SubItems list, owned by the clone, with the same entries. Its
            // controls are the same objects, and strings added through it are mirrored into the
            // clone's own base subitems.
            newitem.SubItems = new ArrayListEx(newitem);
            newitem.SubItems.AddRange(this.SubItems);
            newitem.Parent = this.Parent;
            return newitem;
        }

        #endregion

        #region Implement Interface IComparable
        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether
        /// the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// This method determines if the object passed is the same object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>A 32-bit signed integer that indicates the relative order of the comparison.</returns>
        public int CompareTo(object obj)
        {
            // Returns 0 only when obj equals this item and 1 otherwise, so it does not define an
            // ordering. obj must not be null.
            if (obj.Equals(this))
            {
                return 0;
            }
            return 1;
        }
        #endregion
    }

    /// <summary>
    /// Subclass of ArrayList for the Sub items collection of the ListViewItemEx class
    /// </summary>
    public class ArrayListEx : ArrayList
    {
        /// <summary>
        /// Owner item whose base subitems mirror this list. Only Add and Clear are mirrored; other
        /// ArrayList members such as Insert, Remove or AddRange change this list alone.
        /// </summary>
        private readonly ListViewItemEx _item;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayListEx"/> class 
        /// </summary>
        /// <param name="item">Item to populate</param>
        public ArrayListEx(ListViewItemEx item) : base()
        {
            _item = item;
        }
        
        /// <summary>
        /// Adds the value for the specific item
        /// </summary>
        /// <param name="value">Value to add</param>
        /// <returns>Index of position where it was inserted</returns>
        public override int Add(object value)
        {
            // Strings go to the owner's base subitems before being stored here, so text subitems
            // appear in both lists in the same order.
            _item.AddBase(value);
            return base.Add(value);
        }

        /// <summary>
        /// Clears the base collection
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            // Clears the owner's base subitems as well, so both lists end empty.
            _item.ClearBase();
        }
    }
    #endregion

    #region Specialized ListView Collection of ListViewItemEx

    /// <summary>
    /// Specialized Item Collection class for user on ListViewEx
    /// </summary>
    public class ListViewExItemCollection : ListView.ListViewItemCollection
    {
        /// <summary>
        /// The owning list view receives the base item rows and embedded controls. Items holds the
        /// visible items, HiddenItems maps each hidden clone to its position, and
        /// HiddenItemsPositions records those positions in hide order.
        /// </summary>
        private readonly ListViewEx _listView;

        /// <summary>
        /// Gets a collection of <see cref="ListViewItemEx"/>EX items contained in the control. This collection contains invisible items.
        /// </summary>
        public Dictionary<ListViewItemEx, int> HiddenItems { get; internal set; }

        

        /// <summary>
        /// Gets a collection of <see cref="ListViewItemEx"/> items contained in the control.
        /// This collection only contains visible items.
        /// </summary>
        internal List<ListViewItemEx> Items { get; private set; }

        /// <summary>
        /// This list try to hold the original positions of each hidden item in order to be able to return them to its original place later.
        /// </summary>
        private readonly List<int> HiddenItemsPositions = new List<int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemCollection"/> class for the specified item.
        /// </summary>
        /// <param name="listView">You must specify an owner listview</param>
        public ListViewExItemCollection(ListViewEx listView): base(listView)
        {
            _listView = listView;
            this.Items = new List<ListViewItemEx>();
            this.HiddenItems = new Dictionary<ListViewItemEx, int>();
        }

        #region Overrides
        /// <summary>
        /// Gets or sets the item at the specified index.
        /// </summary>
        /// <value>The <see cref="ListViewItemEx"/> at the specified index.</value>
        /// <param name="index">The zero-based index of the item to locate in the collection.</param>
        /// <filterpriority>1</filterpriority>
        public new ListViewItemEx this[int index]
        {
            get
            {
                // Reads from the visible Items list. The setter takes the old item out, row and
                // embedded controls (left undisposed for their item), and inserts the new one there.
                return this.Items[index];
            }
            set
            {
                this.Remove(this.Items[index], true, true);
                this.Insert(index, value);
            }
        }

        /// <summary>
        /// Gets the item with the specified key.
        /// </summary>
        /// <value>The <see cref="ListViewItemEx"/> with the specified key.</value>
        /// <param name="key">The name of the item to retrieve from the collection.</param>
        /// <returns>If an item with the specified key does not exist, then a null reference is returned.</returns>
        /// <filterpriority>1</filterpriority>
        public override ListViewItem this[string key]
        {
            get
            {
                // Searches visible items only, with a case-sensitive exact match. It returns null
                // when no item matches.
                return this.Items.Find(f => f.Name.Equals(key));
            }
        }


        /// <summary>
        /// Removes all items from the collections.
        /// </summary>
        public override void Clear()
        {
            // All four collections are cleared, so Show can no longer bring back items that were
            // hidden before the clear. The embedded controls of visible and hidden items are
            // removed and disposed first. The rows go through the owning view's own collection:
            // under Mono's ListViewItem collection base.Clear() works on an empty list of its own.
            foreach (ListViewItemEx item in this.Items.Concat(this.HiddenItems.Keys).ToList())
            {
                this.Remove(item);
            }
            ((ListView)this._listView).Items.Clear();
            this.Items.Clear();
            this.HiddenItems.Clear();
            this.HiddenItemsPositions.Clear();
        }

        #endregion
        #region Public members

        /// <summary>
        /// Adds the specified item to the end of item collection.
        /// </summary>
        /// <param name="Item">The item to add to the end of the item collection.</param>
        /// <returns>The specified item.</returns>
        public ListViewItemEx Add(ListViewItemEx Item)
        {
            // Parent is set first so that Hide and Remove called on the item reach this
            // collection.
            Item.Parent = this;
            this.Items.Add(Item);
            _listView.AddItemToBase(Item);

            if(Item.HasControls)
            {
                foreach (Object _object in Item.SubItems)
                {
                    if (_object is Control)
                    {
                        // The column is the control's place in the extended SubItems list. IndexOf
                        // returns the first occurrence, so a control listed twice maps to the same
                        // column.
                        int columnIndex = Item.SubItems.IndexOf(_object);
                        // The item was appended to Items above, so its row is the last index.
                        // Example: with 3 items before the call, the row is 3.
                        int itemIndex = Items.Count - 1;
                        _listView.AddEmbeddedControl((Control)_object, columnIndex, itemIndex);
                    }
                }
            }
            return Item;
        }

        /// <summary>
        /// Inserts an item in the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index location where the item is inserted.</param>
        /// <param name="Item">The <see cref="ListViewItemEx"/> to insert.</param>
        /// <returns>The specified item.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The requested value is not valid for the given type - or - The index is less than 0 or greater than the number of items in the collection.</exception>
        public ListViewItemEx Insert(int index, ListViewItemEx Item)
        {
            Item.Parent = this;
            this.Items.Insert(index, Item);
            _listView.InsertItemToBase(index, Item);

            if (Item.HasControls)
            {
                foreach (Object _object in Item.SubItems)
                {
                    if (_object is Control)
                    {
                        int columnIndex = Item.SubItems.IndexOf(_object);
                        // The row is the insertion index taken directly. The controls are
                        // positioned for this row only.
                        _listView.AddEmbeddedControl((Control)_object, columnIndex, index);
                    }
                }
            }

            return Item;
        }

        /// <summary>
        /// Removes the specified <see cref="ListViewItemEx"/> from the collection.
        /// </summary>
        /// <param name="listViewItemEx">A <see cref="ListViewItemEx"/> that represents the list view item located within the collection.</param>
        /// <param name="RemoveHidden">Indicates if the System.Boolean item will be removed from the HiddenItems dictionary.</param>
        /// <param name="temporary">Flag to indicate if the control should not be disposed after remove.</param>
        public void Remove(ListViewItemEx listViewItemEx, bool RemoveHidden = true, bool temporary = false)
        {
            // RemoveHidden also drops the item's hidden record. In both branches embedded controls
            // are detached from the list view, and they are disposed unless temporary is set.
            if (RemoveHidden)
            {
                if (listViewItemEx.HasControls)
                {
                    foreach (Object _object in listViewItemEx.SubItems)
                    {
                        if (_object is Control)
                        {
                            this._listView.RemoveEmbeddedControl((Control)_object);
                            if (!temporary)
                            {
                                ((Control)_object).Dispose();
                            }
                        }
                    }
                }

                // Removes the row from the underlying ListView, separately from the Items list
                // kept here.
                listViewItemEx.BaseRemove();
                if (this.Items.Contains(listViewItemEx))
                {
                    this.Items.Remove(listViewItemEx);
                }
                // The lookup matches only the stored key, which is the clone made by Hide.
                if (this.HiddenItems.ContainsKey(listViewItemEx))
                {
                    this.RemoveHiddenItem(listViewItemEx);

                }
            }
            else
            {
                if (listViewItemEx.HasControls)
                {
                    foreach (Object _object in listViewItemEx.SubItems)
                    {
                        if (_object is Control)
                        {
                            this._listView.RemoveEmbeddedControl((Control)_object);
                            if (!temporary)
                            {
                                ((Control)_object).Dispose();
                            }
                        }
                    }
                }

                listViewItemEx.BaseRemove();
                if (this.Items.Contains(listViewItemEx))
                {
                    this.Items.Remove(listViewItemEx);
                }
            }
        }

        /// <summary>
        /// Removes given item from the hidden Items collection and its position list.
        /// </summary>
        /// <param name="listViewItemEx">Item to remove.</param>
        private void RemoveHiddenItem(ListViewItemEx listViewItemEx)
        {
            if (this.HiddenItems.ContainsKey(listViewItemEx))
            {
                int key = this.HiddenItems[listViewItemEx];
                // Removes the first matching position value. When several hidden items share a
                // position, only one entry goes, which keeps the two collections the same length.
                if (this.HiddenItemsPositions.Contains(key))
                {
                    this.HiddenItemsPositions.Remove(key);
                }
                this.HiddenItems.Remove(listViewItemEx);
            }
        }

        /// <summary>
        /// Removes an item from the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        /// <param name="RemoveHidden">Indicates if the System.Boolean item will be removed from the HiddenItems dictionary.</param>
        /// <exception cref="ArgumentOutOfRangeException">index is less than 0, or index is equal to or greater than the number of items in the collection.</exception>
        public void RemoveAt(int index, bool RemoveHidden = true)
        {
            // Indices refer to visible items only. Out-of-range values throw
            // IndexOutOfRangeException.
            if (!IsValidIndex(index))
            {
                throw new IndexOutOfRangeException(@"Index " + index + " is out of bounds.");
            }

            this.Remove(Items[index], RemoveHidden);
        }

        /// <summary>
        /// Removes an item with the specified key from the list view.
        /// </summary>
        /// <param name="key">The key that identifies the item to remove from the collection.</param>
        /// <param name="RemoveHidden">Indicates if the System.Boolean item will be removed from the HiddenItems dictionary.</param>
        /// <exception cref="KeyNotFoundException">The specified key does not exist.</exception>
        public void RemoveByKey(string key, bool RemoveHidden = true)
        {
            // A null or empty key, or a key that matches no visible item, gives -1 and leads to
            // KeyNotFoundException.
            int index = IndexForKey(key);
            if (!IsValidIndex(index))
            {
                throw new KeyNotFoundException("Key " + key + "was not found.");
            }
            
            this.Remove(Items[index], RemoveHidden);            
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Returns the index of the listViewitemEx object with the given key
        /// </summary>
        /// <param name="key">Key from object</param>
        /// <returns>index of the object</returns>
        private int IndexForKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return -1;
            }
            for (int i = 0; i < Items.Count; i++)
            {
                // Returns the first visible item whose Name matches exactly, case-sensitive.
                if (Items[i].Name.Equals(key))
                {
                    return i;
                }
            }
            return -1;
        }
        
        #endregion

        #region Public Hide related methods
        /// <summary>
        /// Hides the specified list view item.
        /// </summary>
        /// <param name="listViewItemEx">List view item to Hide.</param>
        public void Hide(ListViewItemEx listViewItemEx)
        {
            // Items that are not currently visible are ignored, so hiding an item twice records it
            // only once.
            if (this.Items.Contains(listViewItemEx))
            {
                // The position is recorded before Remove, because Remove shrinks Items and shifts
                // later indices.
                int index = this.Items.IndexOf(listViewItemEx);
                // The dictionary key is a clone, not the item passed in. Show and RemoveHiddenItem
                // look items up by that key, so callers should take hidden items from HiddenItems
                // or a Show predicate.
                this.HiddenItems.Add(listViewItemEx.Clone(), index);
                this.HiddenItemsPositions.Add(index);

                // RemoveHidden=false keeps the hidden record just made. temporary=true stops the
                // embedded controls from being disposed. The clone's SubItems hold the same
                // controls, so they are embedded again on Show.
                this.Remove(listViewItemEx, false, true);
            }
        }

        /// <summary>
        /// Hides the list view items in the list view matching the provided predicate.
        /// </summary>
        /// <param name="match">Delegate with the conditions to hide items.</param>
        public void Hide(Predicate<ListViewItemEx> match)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }

            // Runs from the end because Hide removes the item from Items. Going forward would skip
            // whichever item shifts into slot i. This order also keeps each recorded position
            // valid at the moment it is taken. Example: hiding all of [A, B, C] records C at 2, B
            // at 1, A at 0, so the position list is [2, 1, 0].
            for (int i = this.Items.Count - 1; i >= 0; i--)
            {
                if (match.Invoke(this.Items[i]))
                {
                    this.Hide(this.Items[i]);
                }
            }
        }

        /// <summary>
        /// Hides all listviewitems of the listview.
        /// </summary>
        public void HideAll()
        {
            for (int i = this.Items.Count - 1; i >= 0; i--)
            {
                this.Hide(this.Items[i]);
            }
        }

        /// <summary>
        /// Shows a listviewitem that was hidden.
        /// </summary>
        /// <param name="listViewItemEx">The ListViewItemEx to show. It is not considered if the item belongs to this listview.</param>
        public void Show(ListViewItemEx listViewItemEx)
        {
            // A null item is ignored; GetHiddenItemByIndex can return null.
            if (listViewItemEx == null)
            {
                return;
            }
            
            if (this.HiddenItems.ContainsKey(listViewItemEx))
            {
                int index = this.HiddenItems[listViewItemEx];
                // A recorded position beyond the current visible count is appended. Otherwise the
                // item is inserted at that position. The reinserted object is the stored clone,
                // and it gets a Parent and re-embedded controls through Add or Insert.
                if(index >= this.Items.Count)
                {
                    this.Add(listViewItemEx);
                }
                else
                {
                    this.Insert(index, listViewItemEx);
                }
                
                // Removing the hidden record after reinserting keeps HiddenItems and
                // HiddenItemsPositions the same length, which GetHiddenItemByIndex depends on.
                this.RemoveHiddenItem(listViewItemEx);
            }   
        }

        /// <summary>
        /// Shows the list view <see cref="ListViewItemEx"/> in the list view matching the provided predicate.
        /// </summary>
        /// <param name="match">Delegate with the conditions to show items.</param>
        public void Show(Predicate<ListViewItemEx> match)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }

            // Counts down because each Show removes one hidden entry. Indices below i stay valid
            // whether or not the predicate matches.
            for (int i = this.HiddenItems.Count - 1; i > -1;  i--)
            {
                if (match.Invoke(this.GetHiddenItemByIndex(i)))
                {
                    this.Show(this.GetHiddenItemByIndex(i));
                }
            }
        }

        /// <summary>
        /// Gets the hidden item by index, it is used internally to preserve the position of each item when showing.
        /// </summary>
        /// <param name="i">Index of the position.</param>
        /// <returns>The requested item or null if i is above Count</returns>
        private ListViewItemEx GetHiddenItemByIndex(int i)
        {
            if (i >= this.HiddenItemsPositions.Count)
            {
                // Returns null when i is out of range; Show ignores a null item.
                return null;
            }

            // Turns a hide-order index into a recorded position, then finds the hidden item with
            // that position. Hidden items that share a position value are told apart by hide
            // order: for the k-th use of the value in the position list, the k-th hidden item with
            // that value in dictionary enumeration is returned.
            int index = this.HiddenItemsPositions[i];
            int skip = this.HiddenItemsPositions.Take(i).Count(position => position == index);
            foreach (KeyValuePair<ListViewItemEx, int> entry in this.HiddenItems)
            {
                if (entry.Value.Equals(index) && skip-- == 0)
                {
                    return entry.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Shows all items that were previously hidden.
        /// </summary>
        public void ShowAll()
        {
            // Walks the hide-order positions from the end, and each Show drops one entry, so index
            // i stays valid. Example: after hiding [A, B, C] the positions are [2, 1, 0]. i=2
            // finds position 0 and appends A to an empty list. i=1 finds position 1 and appends B.
            // i=0 finds position 2 and appends C, giving A, B, C again.
            for (int i = this.HiddenItems.Count - 1; i >= 0; i--)
            {
                this.Show(this.GetHiddenItemByIndex(i));
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Gets the number of visible ListViewItems in the Items Collection.
        /// </summary>
        public new int Count
        {
            get
            {
                // Counts visible items only. This hides the base Count, so code holding a
                // ListView.ListViewItemCollection reference reads the base count instead.
                return Items.Count;
            }
        }

        /// <summary>
        /// Checks whether an index is a valid range within Items.
        /// </summary>
        /// <param name="index">Index to lookup</param>
        /// <returns>Wheter the index is valid</returns>
        private bool IsValidIndex(int index)
        {
            // Valid indices run from 0 to Items.Count - 1, so an empty list has none.
            return ((index < Items.Count) && (index >= 0));
        }
        #endregion
    }
    #endregion

    #region Specialized ListView with embedded controls

    /// <summary>
    /// List view whose rows are <see cref="ListViewItemEx"/> items; controls among their subitems are kept
    /// over the cells of their columns.
    /// </summary>
    public class ListViewEx : ListView
    {
        /// <summary>
        /// An embedded control with the item and column whose cell it covers.
        /// </summary>
        private class EmbeddedControl
        {
            public Control Control;
            public int Column;
            public ListViewItem Item;
        }

        private const int WM_PAINT = 0x000F;

        private readonly ListViewExItemCollection items;
        private readonly List<EmbeddedControl> embeddedControls = new List<EmbeddedControl>();

        /// <summary>
        /// Raised when an embedded control of an item is clicked.
        /// </summary>
        public event EcClickedHandler EcItemChecked;

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewEx"/> class.
        /// </summary>
        public ListViewEx()
        {
            this.items = new ListViewExItemCollection(this);
            Application.Idle += this.Application_Idle;
        }

        /// <summary>
        /// Gets the collection of <see cref="ListViewItemEx"/> items, visible and hidden.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ListViewExItemCollection Items
        {
            get
            {
                return this.items;
            }
        }

        /// <summary>
        /// Adds the row of an item to the underlying ListView.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void AddItemToBase(ListViewItemEx item)
        {
            base.Items.Add(item);
        }

        /// <summary>
        /// Inserts the row of an item into the underlying ListView.
        /// </summary>
        /// <param name="index">The zero-based row where the item goes.</param>
        /// <param name="item">The item to insert.</param>
        public void InsertItemToBase(int index, ListViewItemEx item)
        {
            base.Items.Insert(index, item);
        }

        /// <summary>
        /// Places a control over the cell of a column in a row, as a child of this list view.
        /// </summary>
        /// <param name="control">The control to embed.</param>
        /// <param name="column">The column of the cell.</param>
        /// <param name="row">The index of the row's item in <see cref="Items"/>.</param>
        public void AddEmbeddedControl(Control control, int column, int row)
        {
            this.embeddedControls.Add(new EmbeddedControl { Control = control, Column = column, Item = this.items[row] });
            control.Click += this.EmbeddedControl_Click;
            this.Controls.Add(control);
            control.BringToFront();
            this.PlaceEmbeddedControls();
        }

        /// <summary>
        /// Takes an embedded control off its cell and out of this list view's children.
        /// </summary>
        /// <param name="control">The control to remove.</param>
        public void RemoveEmbeddedControl(Control control)
        {
            this.embeddedControls.RemoveAll(embedded => embedded.Control == control);
            control.Click -= this.EmbeddedControl_Click;
            this.Controls.Remove(control);
        }

        /// <summary>
        /// Moves every embedded control over its cell: the row's bounds, cut to the left edge and width
        /// of the column, so it follows scrolling, sorting, resized columns and moved rows. The cell of a
        /// control often has no base subitem (and Mono's ListViewItem gives none), so its bounds can't serve.
        /// </summary>
        private void PlaceEmbeddedControls()
        {
            foreach (EmbeddedControl embedded in this.embeddedControls)
            {
                if (embedded.Item.ListView != this || embedded.Column >= this.Columns.Count)
                {
                    continue;
                }
                Rectangle row = embedded.Item.Bounds;
                ColumnHeader header = this.Columns[embedded.Column];
                int left = row.Left;
                foreach (ColumnHeader other in this.Columns)
                {
                    if (other.DisplayIndex < header.DisplayIndex)
                    {
                        left += other.Width;
                    }
                }
                embedded.Control.Bounds = new Rectangle(left, row.Top, header.Width, row.Height);
            }
        }

        /// <summary>
        /// Raises <see cref="EcItemChecked"/> for the item of the clicked control.
        /// </summary>
        private void EmbeddedControl_Click(object sender, EventArgs e)
        {
            EmbeddedControl embedded = this.embeddedControls.Find(f => f.Control == sender);
            if (embedded != null && this.EcItemChecked != null)
            {
                this.EcItemChecked(this, new EcClickedEventArgs(this, embedded.Item));
            }
        }

        /// <summary>
        /// Places the embedded controls again whenever the list paints.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_PAINT)
            {
                this.PlaceEmbeddedControls();
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Places the embedded controls again once pending messages are handled: Mono's ListView
        /// scrolls an inner view of its own, and this list view gets no paint for that.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e)
        {
            this.PlaceEmbeddedControls();
        }

        /// <summary>
        /// Stops following the application's idle time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Application.Idle -= this.Application_Idle;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the embedded controls again when a column is resized.
        /// </summary>
        protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            this.PlaceEmbeddedControls();
        }
    }
    #endregion

    #region Specialized EventArgs class for ListViewEx ItemChecked event
    /// <summary>
    /// Event Arguments class for EcItemChecked event.
    /// </summary>
    public class EcClickedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EcClickedEventArgs"/> class. This is the class used in the ItemChecked event
        /// of a specilized ListView that allows CheckBoxes as a subItem.
        /// </summary>
        /// <param name="Sender">Control that fires the event, in this case it will be a ListViewEx object</param>
        /// <param name="Item">The specilized ListViewItemEx that was checked</param>
        public EcClickedEventArgs(Control Sender, ListViewItem Item)
        {
            sender = Sender;
            item = Item;
        }

        /// <summary>
        /// The sender control. It should always be a ListViewEx object
        /// </summary>
        public Control sender { get; private set; }


        /// <summary>
        /// The specialized ListViewItemEx that was checked. 
        /// </summary>
        public ListViewItem item { get; private set; }
    }
    #endregion
}
