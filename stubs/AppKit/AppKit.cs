// Stand-in for Xamarin.Mac's AppKit, CoreGraphics and WebKit namespaces: plain managed controls that
// keep their values and raise their events when code calls them. Nib files are absent, so a window
// controller built from a nib name makes the window class of that name, fills each [Outlet] property
// with a new control of its declared type and calls AwakeFromNib. NSApplication.Main runs the app
// delegate's launch hooks. Alerts, open/save panels and modal windows answer from values a caller can
// set. Not the real framework: nothing is drawn and nothing talks to macOS.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Foundation;
using CoreGraphics;

namespace AppKit
{
	public enum NSCellStateValue { Mixed = -1, Off = 0, On = 1 }
	public enum NSAlertStyle { Warning = 0, Informational = 1, Critical = 2 }
	public enum NSModalResponse { OK = 1, Cancel = 0, Stop = -1000, Abort = -1001, Continue = -1002 }

	public class NSResponder : NSObject
	{
		public NSResponder() { }
		public NSResponder(IntPtr handle) : base(handle) { }
		public NSResponder(NSCoder coder) : base(coder) { }
	}

	public class NSView : NSResponder
	{
		public NSView() { }
		public NSView(IntPtr handle) : base(handle) { }
		public NSView(CGRect frame) { Frame = frame; }
		public CGRect Frame { get; set; }
		public bool Hidden { get; set; }
		public string Identifier { get; set; }
		public string ToolTip { get; set; }
		/// <summary>The context menu (in place of the nib's, an empty one).</summary>
		public NSMenu Menu { get; set; } = new NSMenu();
		public List<NSView> Subviews { get; } = new List<NSView>();
		public void AddSubview(NSView v) { Subviews.Add(v); }
	}

	public class NSControl : NSView
	{
		public NSControl() { }
		public NSControl(IntPtr handle) : base(handle) { }
		public event EventHandler Activated;
		protected string stringValue = "";
		public virtual string StringValue { get => stringValue; set => stringValue = value ?? ""; }
		public int IntValue { get => int.TryParse(StringValue, out var i) ? i : 0; set => StringValue = value.ToString(); }
		public bool Enabled { get; set; } = true;
		public NSFont Font { get; set; }
		public virtual NSCell Cell { get; set; }
		/// <summary>What a click does: raises Activated.</summary>
		public virtual void PerformClick(NSObject sender) { OnActivated(); }
		protected void OnActivated() { Activated?.Invoke(this, EventArgs.Empty); }
	}

	public class NSCell : NSObject
	{
		public NSCell() { }
		public NSCell(string text) { Title = text; StringValue = text; }
		public NSCellStateValue State { get; set; }
		public bool Enabled { get; set; } = true;
		public string Title { get; set; } = "";
		public string StringValue { get; set; } = "";
		public void PerformSelector(ObjCRuntime.Selector sel, NSObject arg = null, double delay = 0) { }
	}
	public class NSActionCell : NSCell
	{
		public NSActionCell() { }
		public NSActionCell(string text) : base(text) { }
		public event EventHandler Activated;
		public void PerformClick(NSObject sender) { Activated?.Invoke(this, EventArgs.Empty); }
	}
	public class NSButtonCell : NSActionCell
	{
		public NSButtonCell() { }
		public NSButtonCell(IntPtr handle) { }
		/// <summary>Set by NSMatrix so a radio cell turns its siblings off.</summary>
		internal NSMatrix Matrix;
		NSCellStateValue state;
		public new NSCellStateValue State
		{
			get => state;
			set { state = value; base.State = value; if (value == NSCellStateValue.On) Matrix?.SelectCell(this); }
		}
	}
	public class NSTextFieldCell : NSActionCell { }
	public class NSMenuItemCell : NSButtonCell { }
	public class NSPopUpButtonCell : NSMenuItemCell { }
	public class NSComboBoxCell : NSTextFieldCell { }
	public class NSTableHeaderCell : NSTextFieldCell
	{
		public NSTableHeaderCell() { }
		public NSTableHeaderCell(string text) { Title = text; StringValue = text; }
	}

	public class NSButton : NSControl
	{
		public NSButton() { }
		public NSButton(IntPtr handle) : base(handle) { }
		public string Title { get; set; } = "";
		public NSCellStateValue State { get; set; }
		/// <summary>A click on a check box flips its state, then raises Activated.</summary>
		public override void PerformClick(NSObject sender)
		{
			State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
			OnActivated();
		}
	}

	public class NSTextField : NSControl
	{
		public NSTextField() { }
		public NSTextField(IntPtr handle) : base(handle) { }
		public bool Editable { get; set; } = true;
		public bool Selectable { get; set; } = true;
		public bool Bordered { get; set; } = true;
		public bool Bezeled { get; set; } = true;
		public bool DrawsBackground { get; set; } = true;
		public NSColor BackgroundColor { get; set; }
		public NSColor TextColor { get; set; }
		public string PlaceholderString { get; set; }
	}
	public class NSSecureTextField : NSTextField { }
	public class NSSearchField : NSTextField
	{
		public event EventHandler EditingEnded;
		/// <summary>What ending an edit does: raises EditingEnded.</summary>
		public void EndEditing() { EditingEnded?.Invoke(this, EventArgs.Empty); }
	}

	public class NSComboBox : NSTextField
	{
		readonly List<NSObject> items = new List<NSObject>();
		int selected = -1;
		public event EventHandler Changed;
		public event EventHandler SelectionChanged;
		public NSComboBox() { Cell = new NSComboBoxCell(); }
		public NSComboBox(IntPtr handle) : this() { }
		public nint Count => items.Count;
		public void Add(NSObject item) { items.Add(item); }
		public void Add(NSObject[] list) { items.AddRange(list); }
		public void RemoveAll() { items.Clear(); selected = -1; }
		public void RemoveAt(nint index) { items.RemoveAt((int)index); if (selected >= items.Count) selected = -1; }
		public NSObject GetItemObject(nint index) => items[(int)index];
		public nint IndexOf(NSObject o) => items.FindIndex(x => x.ToString() == o?.ToString());
		public nint SelectedIndex => selected;
		public NSObject SelectedValue => selected >= 0 && selected < items.Count ? items[selected] : null;
		/// <summary>Selecting an item shows its text and raises SelectionChanged.</summary>
		public void SelectItem(nint index)
		{
			selected = (int)index;
			if (selected >= 0 && selected < items.Count) stringValue = items[selected].ToString();
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}
		public override string StringValue
		{
			get => stringValue;
			set { stringValue = value ?? ""; selected = items.FindIndex(x => x.ToString() == stringValue); Changed?.Invoke(this, EventArgs.Empty); }
		}
	}

	public class NSPopUpButton : NSButton
	{
		readonly List<NSMenuItem> items = new List<NSMenuItem>();
		int selected = -1;
		public NSPopUpButton() { Cell = new NSPopUpButtonCell(); }
		public NSPopUpButton(IntPtr handle) : this() { }
		public void AddItem(string title) { items.Add(new NSMenuItem(title)); if (selected < 0) selected = 0; }
		public void AddItems(string[] titles) { foreach (var t in titles) AddItem(t); }
		public void RemoveAllItems() { items.Clear(); selected = -1; }
		public nint ItemCount => items.Count;
		public nint IndexOfSelectedItem => selected;
		public NSMenuItem SelectedItem => selected >= 0 && selected < items.Count ? items[selected] : null;
		public string TitleOfSelectedItem => SelectedItem?.Title;
		public void SelectItem(nint index) { selected = (int)index; }
		public void SelectItem(string title) { selected = items.FindIndex(i => i.Title == title); }
	}

	public class NSMatrix : NSControl
	{
		readonly List<NSCell> cells = new List<NSCell>();
		public NSMatrix() { }
		public NSMatrix(IntPtr handle) : base(handle) { }
		/// <summary>The cells; a cell the absent nib would have held is made when first asked for.</summary>
		public NSCell[] Cells { get { while (cells.Count < 8) Add(new NSButtonCell()); return cells.ToArray(); } }
		void Add(NSCell c) { if (c is NSButtonCell b) b.Matrix = this; cells.Add(c); }
		public NSCell SelectedCell => cells.FirstOrDefault(c => c.State == NSCellStateValue.On);
		public nint SelectedTag => cells.FindIndex(c => c.State == NSCellStateValue.On);
		internal void SelectCell(NSButtonCell on)
		{
			foreach (var c in cells) if (c != on && c is NSButtonCell b && b.State == NSCellStateValue.On) b.State = NSCellStateValue.Off;
		}
	}

	public class NSBox : NSView
	{
		public NSColor FillColor { get; set; }
		public string Title { get; set; }
	}
	public class NSScrollView : NSView
	{
		public NSView DocumentView { get; set; }
	}
	public class NSImageView : NSControl { }
	public class NSToolbar : NSObject { }
	public class NSProgressIndicator : NSView
	{
		public double DoubleValue { get; set; }
		public void StartAnimation(NSObject sender) { }
		public void StopAnimation(NSObject sender) { }
	}

	public class NSText : NSView
	{
		public virtual string Value { get; set; } = "";
		public NSFont Font { get; set; }
		public bool Editable { get; set; } = true;
		public bool Selectable { get; set; } = true;
		public NSColor BackgroundColor { get; set; }
		public NSColor TextColor { get; set; }
	}

	public class NSAttributedString : NSObject
	{
		protected string text = "";
		public NSAttributedString() { }
		public NSAttributedString(string s) { text = s ?? ""; }
		public virtual string Value => text;
		public nint Length => Value.Length;
	}
	public class NSMutableAttributedString : NSAttributedString
	{
		public NSMutableAttributedString() { }
		public NSMutableAttributedString(string s) : base(s) { }
	}
	/// <summary>The text of a text view.</summary>
	public class NSTextStorage : NSMutableAttributedString
	{
		readonly NSTextView owner;
		internal NSTextStorage(NSTextView v) { owner = v; }
		public override string Value => owner.Value;
		public void BeginEditing() { }
		public void EndEditing() { }
	}
	public class NSTextContainer : NSObject
	{
		public CGSize Size { get; set; } = new CGSize(1000, 1000);
		public bool WidthTracksTextView { get; set; }
		public CGSize ContainerSize { get => Size; set => Size = value; }
	}
	public class NSLayoutManager : NSObject
	{
		public CGRect BoundingRectForGlyphRange(NSRange range, NSTextContainer container) => new CGRect(0, 0, container.Size.Width, 14);
	}

	public class NSTextView : NSText
	{
		string value = "";
		NSRange[] ranges = { new NSRange(0, 0) };
		public NSTextView() { TextStorage = new NSTextStorage(this); }
		public NSTextView(IntPtr handle) : this() { }
		public NSTextView(CGRect frame) : this() { Frame = frame; }
		public NSTextStorage TextStorage { get; }
		public NSLayoutManager LayoutManager { get; } = new NSLayoutManager();
		public NSTextContainer TextContainer { get; set; } = new NSTextContainer();
		public NSTextViewDelegate Delegate { get; set; }
		public bool AutomaticQuoteSubstitutionEnabled { get; set; }
		public bool AutomaticDashSubstitutionEnabled { get; set; }
		public bool AutomaticTextReplacementEnabled { get; set; }
		public bool AutomaticSpellingCorrectionEnabled { get; set; }
		public bool AutomaticLinkDetectionEnabled { get; set; }
		public bool AutomaticDataDetectionEnabled { get; set; }
		public bool SmartInsertDeleteEnabled { get; set; }
		public bool RichText { get; set; }
		public bool AllowsUndo { get; set; } = true;
		public override string Value
		{
			get => value;
			set { this.value = value ?? ""; ranges = new[] { new NSRange(0, 0) }; }
		}
		public NSRange SelectedRange
		{
			get => ranges[0];
			set => SetSelectedRange(value);
		}
		public NSArray SelectedRanges
		{
			get => new NSArray(ranges.Select(r => (NSObject)NSValue.FromRange(r)));
			set => ranges = Enumerable.Range(0, (int)value.Count).Select(i => value.GetItem<NSValue>((nuint)i).RangeValue).ToArray();
		}
		public void SetSelectedRange(NSRange r)
		{
			long loc = Math.Min(Math.Max(0, (long)r.Location), value.Length);
			long len = Math.Min(Math.Max(0, (long)r.Length), value.Length - loc);
			ranges = new[] { new NSRange((nint)loc, (nint)len) };
		}
		public void ScrollRangeToVisible(NSRange r) { }
		/// <summary>Replaces the text in the range, as typing would, and tells the delegate.</summary>
		public void ReplaceCharactersInRangewithString(NSRange r, string s)
		{
			int loc = (int)Math.Min((long)r.Location, value.Length);
			int len = (int)Math.Min((long)r.Length, value.Length - loc);
			value = value.Substring(0, loc) + (s ?? "") + value.Substring(loc + len);
			ranges = new[] { new NSRange(loc + (s ?? "").Length, 0) };
			Delegate?.TextDidChange(new NSNotification { Object = this });
		}
		public void Replace(NSRange r, string s) => ReplaceCharactersInRangewithString(r, s);
		public void InsertText(NSObject text) => ReplaceCharactersInRangewithString(SelectedRange, text?.ToString());
		/// <summary>Pastes the general pasteboard's text over the selection.</summary>
		public void Paste(NSObject sender) => ReplaceCharactersInRangewithString(SelectedRange, NSPasteboard.GeneralPasteboard.GetStringForType(NSPasteboard.NSPasteboardTypeString) ?? "");
		public void SelectAll(NSObject sender) => SetSelectedRange(new NSRange(0, value.Length));
		public void DidChangeText() => Delegate?.TextDidChange(new NSNotification { Object = this });
	}

	public class NSTableColumn : NSObject
	{
		public NSTableColumn() { }
		public NSTableColumn(string identifier) { Identifier = identifier; HeaderCell = new NSTableHeaderCell(identifier); }
		public string Identifier { get; set; }
		public NSCell HeaderCell { get; set; } = new NSTableHeaderCell();
		public string Title { get => HeaderCell.Title; set { HeaderCell.Title = value; HeaderCell.StringValue = value; } }
		public nfloat Width { get; set; } = 100;
		public bool Hidden { get; set; }
		public bool Editable { get; set; }
	}
	public class NSTableRowView : NSView
	{
		public NSColor BackgroundColor { get; set; }
	}
	public class NSTableCellView : NSView
	{
		public NSTextField TextField { get; set; }
		public NSImageView ImageView { get; set; }
		public NSObject ObjectValue { get; set; }
	}

	public class NSTableViewDataSource : NSObject
	{
		public virtual nint GetRowCount(NSTableView tableView) => 0;
		public virtual NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
		public virtual void SetObjectValue(NSTableView tableView, NSObject theObject, NSTableColumn tableColumn, nint row) { }
	}
	public class NSTableViewDelegate : NSObject
	{
		public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
		public virtual void SelectionDidChange(NSNotification notification) { }
	}

	public class NSTableView : NSControl
	{
		readonly List<NSTableColumn> columns = new List<NSTableColumn>();
		readonly SortedSet<int> selection = new SortedSet<int>();
		readonly Dictionary<int, NSTableRowView> rowViews = new Dictionary<int, NSTableRowView>();
		public NSTableView() { }
		public NSTableView(IntPtr handle) : base(handle) { }
		public event EventHandler DoubleClick;
		public NSTableViewDataSource DataSource { get; set; }
		public NSTableViewDelegate Delegate { get; set; }
		public NSColor BackgroundColor { get; set; }
		public bool AllowsMultipleSelection { get; set; } = true;
		public nint RowCount => DataSource?.GetRowCount(this) ?? 0;
		public nint ColumnCount => columns.Count;
		public nint SelectedRow => selection.Count == 0 ? -1 : selection.Min;
		public nint SelectedRowCount => selection.Count;
		public NSIndexSet SelectedRows => new NSIndexSet(selection.Select(i => (nuint)i));
		public void ReloadData() { selection.RemoveWhere(i => i >= RowCount); rowViews.Clear(); }
		public void SelectRow(nint row, bool byExtendingSelection)
		{
			if (!byExtendingSelection) selection.Clear();
			if (row >= 0) selection.Add((int)row);
			Delegate?.SelectionDidChange(new NSNotification { Object = this });
		}
		public void SelectRows(NSIndexSet rows, bool byExtendingSelection)
		{
			if (!byExtendingSelection) selection.Clear();
			foreach (var r in rows.ToArray()) selection.Add((int)r);
		}
		public void SelectAll(NSObject sender) { for (int i = 0; i < RowCount; i++) selection.Add(i); }
		public void DeselectAll(NSObject sender) { selection.Clear(); }
		public void DeselectRow(nint row) { selection.Remove((int)row); }
		public bool IsRowSelected(nint row) => selection.Contains((int)row);
		public void AddColumn(NSTableColumn c) { columns.Add(c); }
		public void RemoveColumn(NSTableColumn c) { columns.Remove(c); }
		public NSTableColumn[] TableColumns() => columns.ToArray();
		public NSTableColumn FindTableColumn(NSString identifier) => columns.FirstOrDefault(c => c.Identifier == (string)identifier);
		/// <summary>There are no nib-made cell views: the caller makes its own.</summary>
		public NSView MakeView(string identifier, NSObject owner) => null;
		public NSTableRowView GetRowView(nint row, bool makeIfNecessary)
		{
			NSTableRowView v;
			if (!rowViews.TryGetValue((int)row, out v) && makeIfNecessary) rowViews[(int)row] = v = new NSTableRowView();
			return v;
		}
		/// <summary>What a double click on the selected row does: raises DoubleClick.</summary>
		public void PerformDoubleClick() { DoubleClick?.Invoke(this, EventArgs.Empty); }
	}

	public class NSOutlineViewDataSource : NSObject
	{
		public virtual nint GetChildrenCount(NSOutlineView outlineView, NSObject item) => 0;
		public virtual NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item) => null;
		public virtual bool ItemExpandable(NSOutlineView outlineView, NSObject item) => false;
		public virtual NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;
	}
	public class NSOutlineViewDelegate : NSObject
	{
		public virtual NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;
	}

	/// <summary>An outline: its visible rows are the top items and the children of expanded items.</summary>
	public class NSOutlineView : NSTableView
	{
		readonly HashSet<NSObject> expanded = new HashSet<NSObject>();
		public NSOutlineView() { }
		public NSOutlineView(IntPtr handle) : base(handle) { }
		public new NSOutlineViewDataSource DataSource { get; set; }
		public new NSOutlineViewDelegate Delegate { get; set; }
		List<NSObject> Rows()
		{
			var rows = new List<NSObject>();
			if (DataSource == null) return rows;
			void Walk(NSObject parent)
			{
				nint n = DataSource.GetChildrenCount(this, parent);
				for (nint i = 0; i < n; i++)
				{
					var c = DataSource.GetChild(this, i, parent);
					rows.Add(c);
					if (c != null && expanded.Contains(c)) Walk(c);
				}
			}
			Walk(null);
			return rows;
		}
		public new nint RowCount => Rows().Count;
		public NSObject ItemAtRow(nint row) { var r = Rows(); return row >= 0 && row < r.Count ? r[(int)row] : null; }
		public void ExpandItem(NSObject item, bool expandChildren) { if (item != null) expanded.Add(item); }
		public void ExpandItem(NSObject item) { ExpandItem(item, false); }
		public void CollapseItem(NSObject item) { expanded.Remove(item); }
		public new void ReloadData() { base.ReloadData(); }
	}

	public class NSTabViewItem : NSObject
	{
		public NSTabViewItem() { }
		public NSTabViewItem(NSObject identifier) { Identifier = identifier; }
		public NSObject Identifier { get; set; }
		public string Label { get; set; } = "";
		public NSView View { get; set; } = new NSView();
		public NSTabView TabView { get; internal set; }
	}
	public class NSTabView : NSView
	{
		readonly List<NSTabViewItem> items = new List<NSTabViewItem>();
		int selected;
		public NSTabView() { }
		public NSTabView(IntPtr handle) : base(handle) { }
		public bool DrawsBackground { get; set; } = true;
		/// <summary>The pages; a page the absent nib would have held is made when first asked for.</summary>
		NSTabViewItem At(int i) { while (items.Count <= i) Add(new NSTabViewItem()); return items[i]; }
		public NSTabViewItem[] Items => items.ToArray();
		public NSTabViewItem Item(nint index) => At((int)index);
		public void Add(NSTabViewItem item) { item.TabView = this; items.Add(item); }
		public void Remove(NSTabViewItem item) { items.Remove(item); }
		public void SelectAt(nint index) { At((int)index); selected = (int)index; }
		public NSTabViewItem Selected => items.Count > selected ? items[selected] : null;
		public nint IndexOf(NSTabViewItem item) => items.IndexOf(item);
	}

	public class NSMenu : NSObject
	{
		readonly List<NSMenuItem> items = new List<NSMenuItem>();
		public NSMenu() { }
		public NSMenu(string title) { Title = title; }
		public string Title { get; set; } = "";
		public bool AutoEnablesItems { get; set; } = true;
		public nint Count => items.Count;
		public NSMenuItem[] Items => items.ToArray();
		public void AddItem(NSMenuItem item) { item.Menu = this; items.Add(item); }
		public void InsertItem(NSMenuItem item, nint index) { item.Menu = this; items.Insert((int)index, item); }
		public void RemoveItem(NSMenuItem item) { items.Remove(item); }
		public void RemoveItemAt(nint index) { items.RemoveAt((int)index); }
		public void RemoveAllItems() { items.Clear(); }
		public NSMenuItem ItemAt(nint index) => index >= 0 && index < items.Count ? items[(int)index] : null;
		public NSMenuItem ItemWithTitle(string title) => items.FirstOrDefault(i => i.Title == title);
	}
	public class NSMenuItem : NSObject
	{
		public NSMenuItem() { }
		public NSMenuItem(IntPtr handle) : base(handle) { }
		public NSMenuItem(string title) { Title = title; }
		public NSMenuItem(string title, EventHandler handler) { Title = title; Activated += handler; }
		public NSMenuItem(string title, string keyEquivalent, EventHandler handler) : this(title, handler) { KeyEquivalent = keyEquivalent; }
		public static NSMenuItem SeparatorItem => new NSMenuItem("-");
		public event EventHandler Activated;
		public string Title { get; set; } = "";
		public string ToolTip { get; set; }
		public string KeyEquivalent { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Hidden { get; set; }
		public string Identifier { get; set; }
		public nint Tag { get; set; }
		public NSCellStateValue State { get; set; }
		public NSObject RepresentedObject { get; set; }
		public NSMenu Menu { get; internal set; }
		public NSMenu Submenu { get; set; }
		public bool HasSubmenu => Submenu != null;
		/// <summary>What choosing the item does: raises Activated.</summary>
		public bool AccessibilityPerformPress() { Activated?.Invoke(this, EventArgs.Empty); return true; }
	}

	public class NSColor : NSObject
	{
		public nfloat RedComponent { get; }
		public nfloat GreenComponent { get; }
		public nfloat BlueComponent { get; }
		public nfloat AlphaComponent { get; }
		NSColor(nfloat r, nfloat g, nfloat b, nfloat a) { RedComponent = r; GreenComponent = g; BlueComponent = b; AlphaComponent = a; }
		public static NSColor FromRgb(nfloat r, nfloat g, nfloat b) => new NSColor(r, g, b, 1);
		public static NSColor FromRgb(int r, int g, int b) => new NSColor(r / 255.0f, g / 255.0f, b / 255.0f, 1);
		public static NSColor FromRgba(nfloat r, nfloat g, nfloat b, nfloat a) => new NSColor(r, g, b, a);
		public static NSColor White => new NSColor(1, 1, 1, 1);
		public static NSColor Black => new NSColor(0, 0, 0, 1);
		public static NSColor Red => new NSColor(1, 0, 0, 1);
		public static NSColor Green => new NSColor(0, 1, 0, 1);
		public static NSColor Clear => new NSColor(0, 0, 0, 0);
		public CGColor CGColor => new CGColor(RedComponent, GreenComponent, BlueComponent, AlphaComponent);
		public static NSColor ControlText => Black;
		public static NSColor TextBackground => White;
		public static NSColor Gray => new NSColor(0.5f, 0.5f, 0.5f, 1);
		public static NSColor Blue => new NSColor(0, 0, 1, 1);
	}

	public class NSFont : NSObject
	{
		public string FontName { get; }
		public nfloat PointSize { get; }
		NSFont(string name, nfloat size) { FontName = name; PointSize = size; }
		public static NSFont FromFontName(string name, nfloat size) => string.IsNullOrEmpty(name) ? null : new NSFont(name, size);
		public static NSFont SystemFontOfSize(nfloat size) => new NSFont("System", size);
		public static NSFont UserFixedPitchFontOfSize(nfloat size) => new NSFont("Monaco", size);
	}
	public class NSFontManager : NSObject
	{
		public static NSFontManager SharedFontManager { get; } = new NSFontManager();
		/// <summary>No font list is asked of a system here: the names the program itself uses.</summary>
		public string[] AvailableFonts { get; } = { "ArialUnicodeMS", "Helvetica", "Menlo", "Monaco", "Times New Roman" };
	}

	public class NSAppearance : NSObject
	{
		public static readonly NSString NameAqua = new NSString("NSAppearanceNameAqua");
		public static readonly NSString NameDarkAqua = new NSString("NSAppearanceNameDarkAqua");
		public string Name { get; private set; }
		public static NSAppearance GetAppearance(NSString name) => new NSAppearance { Name = name };
	}

	public class NSGraphicsContext : NSObject
	{
		/// <summary>Nothing is drawn here, so there is no current context.</summary>
		public static NSGraphicsContext CurrentContext => null;
		public CGContext CGContext { get; } = new CGContext();
	}

	public class NSPasteboard : NSObject
	{
		public static readonly NSString NSPasteboardTypeString = new NSString("public.utf8-plain-text");
		/// <summary>An in-process clipboard.</summary>
		public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard();
		readonly Dictionary<string, string> data = new Dictionary<string, string>();
		public nint ClearContents() { data.Clear(); return 0; }
		public bool SetStringForType(string s, string type) { data[type] = s; return true; }
		public string GetStringForType(string type) { string s; return data.TryGetValue(type, out s) ? s : null; }
		public string[] Types => data.Keys.ToArray();
	}

	/// <summary>A message box. It answers with <see cref="NextResponse"/>: 1000 is its first button.</summary>
	public class NSAlert : NSObject
	{
		/// <summary>The answer the next alert gives (1000 first button, 1001 second, ...).</summary>
		public static nint NextResponse = 1000;
		/// <summary>What the alerts asked, newest last.</summary>
		public static readonly List<string> Shown = new List<string>();
		readonly List<string> buttons = new List<string>();
		public NSAlertStyle AlertStyle { get; set; }
		public string MessageText { get; set; } = "";
		public string InformativeText { get; set; } = "";
		public NSView AccessoryView { get; set; }
		public NSWindow Window { get; } = new NSWindow();
		public void AddButton(string title) { buttons.Add(title); }
		public nint RunModal() { Shown.Add(MessageText + (string.IsNullOrEmpty(InformativeText) ? "" : "\n" + InformativeText)); return NextResponse; }
		public nint RunSheetModal(NSWindow window) => RunModal();
		public void BeginSheet(NSWindow window, Action<nint> onEnded) { onEnded?.Invoke(RunModal()); }
	}

	/// <summary>A save panel. It answers with <see cref="NextAnswer"/>; null means Cancel.</summary>
	public class NSSavePanel : NSObject
	{
		/// <summary>The path(s) the next panel gives; each run takes the first.</summary>
		public static readonly Queue<string[]> Answers = new Queue<string[]>();
		public static string[] NextAnswer { set { Answers.Enqueue(value); } }
		public static NSSavePanel SavePanel => new NSSavePanel();
		public string Title { get; set; }
		public string Message { get; set; }
		public string Prompt { get; set; }
		public string NameFieldStringValue { get; set; }
		public string DirectoryUrl { get; set; }
		public string[] AllowedFileTypes { get; set; }
		public bool CanCreateDirectories { get; set; }
		public string[] Filenames { get; private set; } = new string[0];
		public string Filename => Filenames.FirstOrDefault();
		public nint RunModal()
		{
			var a = Answers.Count > 0 ? Answers.Dequeue() : null;
			if (a == null || a.Length == 0) return 0;
			Filenames = a;
			return 1;
		}
	}
	public class NSOpenPanel : NSSavePanel
	{
		public static NSOpenPanel OpenPanel => new NSOpenPanel();
		public bool CanChooseFiles { get; set; } = true;
		public bool CanChooseDirectories { get; set; }
		public bool AllowsMultipleSelection { get; set; }
	}

	public class NSWindowDelegate : NSObject
	{
		public virtual bool WindowShouldClose(NSObject sender) => true;
		public virtual void WillClose(NSNotification notification) { }
	}
	public class NSTextViewDelegate : NSObject
	{
		public virtual bool ShouldChangeTextInRange(NSTextView textView, NSRange affectedCharRange, string replacementString) => true;
		public virtual void TextDidChange(NSNotification notification) { }
	}

	public class NSWindow : NSResponder
	{
		public NSWindow() { }
		public NSWindow(IntPtr handle) : base(handle) { }
		public NSWindow(NSCoder coder) : base(coder) { }
		public string Title { get; set; } = "";
		public NSColor BackgroundColor { get; set; }
		bool visible;
		/// <summary>Setting it on shows the window, as ordering it in would.</summary>
		public bool IsVisible { get => visible; set { visible = value; if (value && !NSApplication.SharedApplication.Windows.Contains(this)) NSApplication.SharedApplication.Show(this); } }
		public NSWindowDelegate Delegate { get; set; }
		public NSView ContentView { get; set; } = new NSView();
		public NSWindowController WindowController { get; internal set; }
		public CGRect Frame { get; set; }
		public event EventHandler WillClose;
		public void Center() { }
		public void MakeKeyAndOrderFront(NSObject sender) { IsVisible = true; NSApplication.SharedApplication.Show(this); }
		public void OrderFront(NSObject sender) => MakeKeyAndOrderFront(sender);
		public void OrderOut(NSObject sender) { IsVisible = false; }
		/// <summary>Closes the window as its close button would: the delegate may refuse.</summary>
		public void PerformClose(NSObject sender)
		{
			if (Delegate != null && !Delegate.WindowShouldClose(this)) return;
			Close();
		}
		public virtual void Close()
		{
			if (!IsVisible && !NSApplication.SharedApplication.Windows.Contains(this)) return;
			IsVisible = false;
			NSApplication.SharedApplication.Hide(this);
			WillClose?.Invoke(this, EventArgs.Empty);
			Delegate?.WillClose(new NSNotification { Object = this });
		}
		public void SetFrame(CGRect frame, bool display) { Frame = frame; }
	}

	public class NSWindowController : NSResponder
	{
		readonly string nibName;
		NSWindow window;
		public NSWindowController() { }
		public NSWindowController(IntPtr handle) : base(handle) { }
		public NSWindowController(NSCoder coder) : base(coder) { }
		public NSWindowController(string windowNibName) { nibName = windowNibName; }
		public NSWindowController(NSWindow window) { this.window = window; }
		public string WindowNibName => nibName;
		public NSObject Owner { get; set; }
		/// <summary>The window; the first ask loads it from the nib name (see <see cref="LoadWindow"/>).</summary>
		public NSWindow Window
		{
			get { if (window == null && nibName != null) LoadWindow(); return window; }
			set { window = value; if (value != null) value.WindowController = this; }
		}
		public bool IsWindowLoaded => window != null;
		/// <summary>
		/// In place of the absent nib: makes the NSWindow class registered (or named) as the nib, fills
		/// the [Outlet] properties of window and controller with new controls of their declared types,
		/// then calls AwakeFromNib on the window and on the controller.
		/// </summary>
		public virtual void LoadWindow()
		{
			if (window != null) return;
			var w = NibLoader.MakeWindow(GetType().Assembly, nibName) ?? new NSWindow();
			w.Title = nibName ?? "";
			Window = w;
			NibLoader.FillOutlets(w);
			NibLoader.FillOutlets(this);
			w.AwakeFromNib();
			AwakeFromNib();
		}
		public void ShowWindow(NSObject sender) { Window?.MakeKeyAndOrderFront(sender); }
		public virtual void Close() { window?.Close(); }
	}

	/// <summary>Builds windows in place of the absent nib files.</summary>
	public static class NibLoader
	{
		public static NSWindow MakeWindow(Assembly asm, string nibName)
		{
			if (nibName == null) return null;
			Type t = null;
			foreach (var type in asm.GetTypes())
			{
				if (!typeof(NSWindow).IsAssignableFrom(type) || type.IsAbstract) continue;
				var reg = type.GetCustomAttribute<RegisterAttribute>();
				if ((reg != null && reg.Name == nibName) || type.Name == nibName) { t = type; break; }
			}
			if (t == null) return null;
			var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr) }, null);
			if (ctor != null) return (NSWindow)ctor.Invoke(new object[] { IntPtr.Zero });
			return (NSWindow)Activator.CreateInstance(t, true);
		}

		/// <summary>The [Outlet] of that name of a window, controller or app delegate (what a host presses or fills).</summary>
		public static T Outlet<T>(object owner, string name) where T : class
		{
			for (var t = owner.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				var p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (p != null && p.GetCustomAttribute<OutletAttribute>() != null) return p.GetValue(owner) as T;
			}
			return null;
		}

		/// <summary>Sets each empty [Outlet] property of the object to a new control of its declared type.</summary>
		public static void FillOutlets(object target)
		{
			for (var t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (p.GetCustomAttribute<OutletAttribute>() == null || !p.CanWrite || !p.CanRead) continue;
					if (p.GetValue(target) != null || p.PropertyType.IsAbstract) continue;
					var ctor = p.PropertyType.GetConstructor(Type.EmptyTypes);
					if (ctor == null) continue;
					var control = ctor.Invoke(null);
					if (control is NSView v) v.Identifier = p.Name;
					if (control is NSMenuItem m) m.Identifier = p.Name;
					p.SetValue(target, control);
				}
			}
		}
	}

	public class NSApplicationDelegate : NSObject
	{
		public virtual void WillFinishLaunching(NSNotification notification) { }
		public virtual void DidFinishLaunching(NSNotification notification) { }
		public virtual void WillTerminate(NSNotification notification) { }
		public virtual bool OpenFile(NSApplication sender, string filename) => false;
		public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows) => true;
		public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;
	}

	public class NSApplication : NSResponder
	{
		public static NSApplication SharedApplication { get; private set; } = new NSApplication();
		/// <summary>
		/// What a modal window does while it runs: the caller acts on the window here (fills fields,
		/// presses buttons, calls StopModal). With none set, a modal run ends at once with Cancel.
		/// </summary>
		public static Action<NSWindow> WhileModal;
		readonly List<NSWindow> windows = new List<NSWindow>();
		readonly Stack<NSWindow> modal = new Stack<NSWindow>();
		nint stopCode;
		bool stopped;
		public NSApplicationDelegate Delegate { get; set; }
		public NSWindow[] Windows => windows.ToArray();
		public NSWindow KeyWindow => windows.LastOrDefault(w => w.IsVisible);
		public NSWindow MainWindow => KeyWindow;
		public NSWindow ModalWindow => modal.Count > 0 ? modal.Peek() : null;
		public NSAppearance Appearance { get; private set; }
		public NSMenu MainMenu { get; set; } = new NSMenu();
		internal void Show(NSWindow w) { windows.Remove(w); windows.Add(w); }
		internal void Hide(NSWindow w) { windows.Remove(w); }
		public static void Init() { }
		/// <summary>
		/// Starts the program as the real Main would, minus its event loop: makes the program's app
		/// delegate, fills its outlets (the main menu) and runs its launch hooks, then returns.
		/// </summary>
		public static void Main(string[] args)
		{
			var app = SharedApplication;
			var asm = Assembly.GetEntryAssembly();
			Type t = null;
			foreach (var a in new[] { asm }.Concat(AppDomain.CurrentDomain.GetAssemblies()))
			{
				if (a == null) continue;
				try { t = a.GetTypes().FirstOrDefault(x => typeof(NSApplicationDelegate).IsAssignableFrom(x) && x != typeof(NSApplicationDelegate) && !x.IsAbstract); }
				catch (ReflectionTypeLoadException) { }
				if (t != null) break;
			}
			if (t == null) return;
			var d = (NSApplicationDelegate)Activator.CreateInstance(t, true);
			app.Delegate = d;
			NibLoader.FillOutlets(d);
			d.AwakeFromNib();
			d.WillFinishLaunching(new NSNotification { Object = app });
			d.DidFinishLaunching(new NSNotification { Object = app });
		}
		public void SetAppearance(NSAppearance a) { Appearance = a; }
		public nint RunModalForWindow(NSWindow window)
		{
			window.MakeKeyAndOrderFront(this);
			modal.Push(window);
			stopped = false;
			stopCode = (nint)(long)NSModalResponse.Cancel;
			try { WhileModal?.Invoke(window); }
			finally { if (modal.Count > 0 && modal.Peek() == window) modal.Pop(); }
			return stopCode;
		}
		public void StopModal() { StopModalWithCode((nint)(long)NSModalResponse.Stop); }
		public void StopModalWithCode(nint code) { stopCode = code; stopped = true; }
		public void AbortModal() { StopModalWithCode((nint)(long)NSModalResponse.Abort); }
		public void Terminate(NSObject sender)
		{
			Delegate?.WillTerminate(new NSNotification { Object = this });
			foreach (var w in Windows) w.Close();
		}
		public void BeginInvokeOnMainThread(Action a) => a();
	}
}

namespace CoreGraphics
{
	public struct CGPoint
	{
		public nfloat X, Y;
		public CGPoint(nfloat x, nfloat y) { X = x; Y = y; }
	}
	public struct CGSize
	{
		public nfloat Width, Height;
		public CGSize(nfloat width, nfloat height) { Width = width; Height = height; }
	}
	public struct CGRect
	{
		public CGPoint Location;
		public CGSize Size;
		public CGRect(CGPoint location, CGSize size) { Location = location; Size = size; }
		public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) { Location = new CGPoint(x, y); Size = new CGSize(width, height); }
		public nfloat X => Location.X;
		public nfloat Y => Location.Y;
		public nfloat Width => Size.Width;
		public nfloat Height => Size.Height;
	}
	public class CGColor : IDisposable
	{
		public nfloat[] Components { get; }
		public CGColor(nfloat red, nfloat green, nfloat blue, nfloat alpha) { Components = new[] { red, green, blue, alpha }; }
		public void Dispose() { }
	}
	/// <summary>A drawing context that draws nowhere.</summary>
	public class CGContext : IDisposable
	{
		public void SetFillColor(CGColor color) { }
		public void FillRect(CGRect rect) { }
		public void Dispose() { }
	}
}

namespace WebKit
{
	/// <summary>A web view that shows nothing: it keeps its address and the scripts run on it.</summary>
	public class WebView : AppKit.NSView
	{
		public WebView() { }
		public WebView(IntPtr handle) : base(handle) { }
		public string MainFrameUrl { get; set; }
		public readonly List<string> Scripts = new List<string>();
		public string StringByEvaluatingJavaScriptFromString(string script) { Scripts.Add(script); return ""; }
	}
}
