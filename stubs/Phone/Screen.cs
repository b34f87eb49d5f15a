// The phone's screen (no vendor counterpart): draws the app's visible pages as text, one element
// a line, and finds what a command's TEXT points at (the first element whose shown text holds it).
using System.Globalization;
using System.Text;
using Android.Gms.Maps.Model;
using Android.Stand;
using DaldeVel.Controls;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;

class Screen
{
    /// <summary>One thing drawn: its element, its text, the list row it sits in (0 = none).</summary>
    public class Shown
    {
        public Element E;
        public string Text;
        public int Row;
        public object Data; // the toolbar item, tab, map marker, ... a tap goes to
    }

    readonly StringBuilder text = new StringBuilder();
    readonly List<Shown> items = new List<Shown>();
    readonly List<(ListView List, Cell Cell, int Group, int Index)> rows = new List<(ListView, Cell, int, int)>();
    readonly List<Element> seen = new List<Element>();
    List<string> parts; // the texts of the row being drawn
    int row;
    string label = ""; // the last label drawn: what names the next field

    public Screen()
    {
        var chain = Chain().ToList();
        var page = chain.Last();
        var tools = chain.SelectMany(p => p.ToolbarItems).ToList();
        var tabs = chain.OfType<TabbedPage>().LastOrDefault();
        var title = tabs != null ? tabs.Title : page.Title;
        Line($"== {(string.IsNullOrEmpty(title) ? page.GetType().Name : title)} ==");
        if (tools.Count > 0)
        {
            foreach (var t in tools)
                items.Add(new Shown { E = t, Text = ToolText(t), Data = t });
            Line("[toolbar] " + string.Join(" | ", tools.Select(ToolText)));
        }
        if (tabs != null)
        {
            foreach (var t in tabs.Children)
                items.Add(new Shown { E = t, Text = t.Title, Data = t });
            Line("[tabs] " + string.Join(" | ", tabs.Children.Select(t => t == tabs.CurrentPage ? $"[{t.Title}]" : t.Title)));
        }
        Walk(page);
        foreach (var a in Alerts.Open)
            Line($"ALERT {a.Title}: {(a.Buttons?.Length > 0 ? string.Join(" | ", a.Buttons) : Flat(a.Message))} "
                + $"[{string.Join("/", new[] { a.Accept, a.Cancel }.Where(b => !string.IsNullOrEmpty(b)))}]");
    }

    public override string ToString() => text.ToString();

    /// <summary>The pages shown, bottom first: the main page, modal pages, popups.</summary>
    public static IEnumerable<Page> Roots()
    {
        var main = Application.Current?.MainPage;
        if (main == null) return Enumerable.Empty<Page>();
        return new[] { main }.Concat(main.Navigation.ModalStack).Concat(PopupNavigation.Instance.PopupStack);
    }

    /// <summary>The containers from the top root down to the page shown.</summary>
    public static IEnumerable<Page> Chain()
    {
        for (var p = Roots().Last(); p != null;)
        {
            yield return p;
            // NavigationPage: its current page; FlyoutPage: the flyout once opened, else the detail; TabbedPage: the tab shown.
            p = p is NavigationPage n ? n.CurrentPage : p is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail) : (p as TabbedPage)?.CurrentPage;
        }
    }

    /// <summary>Every page the app holds: navigation stacks, flyout and detail, tabs.</summary>
    public static IEnumerable<Page> Pages() => Roots().SelectMany(Under);

    static IEnumerable<Page> Under(Page p) => new[] { p }.Concat(
        (p is NavigationPage n ? n.Navigation.NavigationStack : p is FlyoutPage f ? new[] { f.Flyout, f.Detail }
            : p is TabbedPage t ? t.Children : Enumerable.Empty<Page>()).Where(c => c != null).SelectMany(Under));

    void Line(string s) => text.AppendLine(s);

    static string Flat(string s) => (s ?? "").Replace("\r", "").Replace('\n', ' ').Trim();

    static string ToolText(ToolbarItem t) => !string.IsNullOrEmpty(t.Text) ? t.Text : Source(t.IconImageSource);

    static string Source(object source) => source switch
    {
        FileImageSource f => f.File,
        UriImageSource u => u.Uri?.ToString(),
        _ => "",
    };

    static List<TapGestureRecognizer> Taps(Element e) =>
        (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() ?? new List<TapGestureRecognizer>();

    void Add(Element e, string s, object data = null)
    {
        items.Add(new Shown { E = e, Text = s, Row = row, Data = data });
        if (parts != null) parts.Add(s);
        else Line(s);
    }

    string Name(string placeholder) => string.IsNullOrEmpty(placeholder) ? label : placeholder;

    void Walk(Element e)
    {
        if (e == null || (e is VisualElement v && !v.IsVisible)) return;
        seen.Add(e);
        switch (e)
        {
            case Label l:
                var t = Flat(l.FormattedText?.ToString() ?? l.Text);
                if (t.Length > 0) Add(l, label = t);
                break;
            case InputView i:
                Add(i, $"[{Name(i.Placeholder)}: {(i is Entry { IsPassword: true } ? new string('*', i.Text?.Length ?? 0) : Flat(i.Text))}]");
                break;
            case Button b: Add(b, $"({Flat(b.Text)})"); break;
            case Switch s: Add(s, $"[{(s.IsToggled ? "on" : "off")}] {label}"); break;
            case Picker p:
                Add(p, $"<{Name(p.Title)}: {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "")}>");
                break;
            case DatePicker d: Add(d, $"<{label}: {d.Date:dd/MM/yyyy}>"); break;
            case CheckBox c: Add(c, c.IsChecked ? "[x]" : "[ ]"); break;
            case ListView lv: List(lv); break;
            case StepProgressBarControl bar:
                Add(bar, "[steps] " + string.Join(" ", bar.Children.OfType<Button>().Select(b => b.Text
                    + (b.BackgroundColor == bar.StepConcludedColor ? ":done" : "") + (b.BorderWidth > 0 ? ":current" : ""))));
                break;
            case Map m: MapState(m); break;
            case ContentPage cp: Walk(cp.Content); break;
            case ContentView cv: Walk(cv.Content); break;
            case Grid g:
                var kids = g.Children.Where(c => c.IsVisible && !ZeroRow(g, c)).ToList();
                for (int i = 0; i < kids.Count; i++)
                    if (!kids.Skip(i + 1).Any(c => Covers(c, kids[i]))) Walk(kids[i]);
                break;
            case Layout l:
                foreach (var c in ((ILayoutController)l).Children) Walk(c);
                break;
            default:
                // Images (Image, CachedImage) only when they can be tapped.
                if (Taps(e).Count > 0) Add(e, $"[image {Source(e.GetType().GetProperty("Source")?.GetValue(e))}]");
                break;
        }
    }

    /// <summary>A Grid child whose rows all have height 0 takes no room on the screen.</summary>
    static bool ZeroRow(Grid g, View c)
    {
        int r = Grid.GetRow(c), n = Math.Max(1, Grid.GetRowSpan(c));
        if (r >= g.RowDefinitions.Count) return false;
        for (int i = r; i < r + n && i < g.RowDefinitions.Count; i++)
            if (!(g.RowDefinitions[i].Height.IsAbsolute && g.RowDefinitions[i].Height.Value <= 0)) return false;
        return true;
    }

    /// <summary>A later Grid child drawn over a whole cell range with an opaque background hides what is under it.</summary>
    static bool Covers(View top, View under) =>
        top.BackgroundColor.A >= 1 && top.Margin == default(Thickness) && top.WidthRequest < 0 && top.HeightRequest < 0
        && top.HorizontalOptions.Alignment == LayoutAlignment.Fill && top.VerticalOptions.Alignment == LayoutAlignment.Fill
        && Grid.GetRow(top) <= Grid.GetRow(under) && Grid.GetRow(top) + Grid.GetRowSpan(top) >= Grid.GetRow(under) + Grid.GetRowSpan(under)
        && Grid.GetColumn(top) <= Grid.GetColumn(under) && Grid.GetColumn(top) + Grid.GetColumnSpan(top) >= Grid.GetColumn(under) + Grid.GetColumnSpan(under);

    /// <summary>The list's header, its rows through their templated cells (numbered across the screen), its footer.</summary>
    void List(ListView lv)
    {
        Walk(lv.HeaderElement);
        ITemplatedItemsList<Cell> all = lv.TemplatedItems;
        if (lv.IsGroupingEnabled)
            for (int g = 0; g < all.Count; g++)
            {
                var group = all.GetGroup(g);
                parts = new List<string>();
                CellContent(group.HeaderContent);
                if (parts.Count > 0) Line($"-- {string.Join(" | ", parts)} --");
                for (int i = 0; i < group.Count; i++) Row(lv, group[i], g, i);
            }
        else
            for (int i = 0; i < all.Count; i++) Row(lv, all[i], -1, i);
        parts = null;
        Walk(lv.FooterElement);
    }

    void Row(ListView lv, Cell cell, int group, int index)
    {
        parts = new List<string>();
        row = rows.Count + 1;
        CellContent(cell);
        if (parts.Count > 0)
        {
            rows.Add((lv, cell, group, index));
            Line($"{row}. {string.Join(" | ", parts)}");
        }
        parts = null;
        row = 0;
    }

    void CellContent(Cell cell)
    {
        switch (cell)
        {
            case ViewCell vc: Walk(vc.View); break;
            case TextCell tc:
                foreach (var s in new[] { tc.Text, tc.Detail }.Select(Flat).Where(s => s.Length > 0)) Add(tc, s);
                break;
        }
    }

    /// <summary>The map as its renderer draws it: camera, markers (icon, title, info window), route.</summary>
    void MapState(Map m)
    {
        var map = ((MapRenderer)Phone.RendererFor(m))?.NativeMap;
        var c = map?.CameraTarget;
        Line(c == null ? "[map]" : $"[map] centre {LL(c)} radius {map.CameraRadius:0}m");
        if (map == null) return;
        foreach (var k in map.Markers)
            Add(m, $"[marker] {k.IconAsset} {Flat(k.Title)}{(k.IsInfoWindowShown ? $" ({Flat(k.Snippet)})" : "")} at {LL(k.Position)}", k);
        foreach (var p in map.Polylines.Where(p => p.Points.Count > 0))
            Line($"[route] colour #{p.Color:X8} width {p.Width} points: {string.Join(" ", p.Points.Select(LL))}");
    }

    static string LL(LatLng p) => string.Create(CultureInfo.InvariantCulture, $"{p.Latitude:0.00000},{p.Longitude:0.00000}");

    Shown Find(string what, Func<Shown, bool> kind) =>
        items.FirstOrDefault(i => kind(i) && Program.Has(i.Text, what)) ?? throw new PhoneError($"nothing on the screen matches '{what}'");

    /// <summary>A field and the rest of the command: the longest leading words that name one.</summary>
    public (T, string) Field<T>(string arg, Func<T, string, bool> fits = null) where T : Element
    {
        var w = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        for (int k = w.Length; k >= 0; k--)
        {
            string field = string.Join(' ', w[..k]), rest = string.Join(' ', w[k..]);
            var hit = items.FirstOrDefault(i => i.E is T t && Program.Has(i.Text, field) && (fits == null || fits(t, rest)));
            if (hit != null) return ((T)hit.E, rest);
        }
        throw new PhoneError($"no {typeof(T).Name} matches '{arg}'");
    }

    public void Tap(string what)
    {
        if (int.TryParse(what, out int n) && n >= 1 && n <= rows.Count)
        {
            var cell = rows[n - 1].Cell;
            TapFrom(cell is ViewCell vc && vc.View != null ? vc.View : cell);
            return;
        }
        var hit = Find(what, i => true);
        switch (hit.Data)
        {
            case MenuItem mi: Enabled(mi.IsEnabled); ((IMenuItemController)mi).Activate(); return;
            case Page tab: ((TabbedPage)tab.Parent).CurrentPage = tab; return;
        }
        TapFrom(hit.E);
    }

    /// <summary>Where a finger on that element lands: the nearest button, switch, gesture or list row.</summary>
    void TapFrom(Element e)
    {
        for (var x = e; x != null && !(x is Page); x = x.Parent)
        {
            switch (x)
            {
                case Button b: Enabled(b.IsEnabled); b.SendClicked(); return;
                case Switch s: Enabled(s.IsEnabled); s.IsToggled = !s.IsToggled; return;
                case CheckBox c: Enabled(c.IsEnabled); c.IsChecked = !c.IsChecked; return;
                case View v when Taps(v).Count > 0:
                    Enabled(v.IsEnabled);
                    foreach (var t in Taps(v)) t.SendTapped(v);
                    return;
                case Cell cell when rows.Any(r => r.Cell == cell):
                    var (lv, _, g, i) = rows.First(r => r.Cell == cell);
                    if (g >= 0) lv.NotifyRowTapped(g, i, cell);
                    else lv.NotifyRowTapped(i, cell);
                    return;
            }
        }
        throw new PhoneError("nothing happens: that cannot be tapped");
    }

    static void Enabled(bool enabled)
    {
        if (!enabled) throw new PhoneError("disabled");
    }

    /// <summary>Ticks the check box of row N (or the Nth check box, or the one TEXT names).</summary>
    public void Check(string what)
    {
        var boxes = items.Where(i => i.E is CheckBox).ToList();
        var hit = int.TryParse(what, out int n)
            ? boxes.FirstOrDefault(i => i.Row == n) ?? (n >= 1 && n <= boxes.Count ? boxes[n - 1] : null)
            : Find(what, i => i.E is CheckBox);
        var c = (CheckBox)(hit ?? throw new PhoneError("no check box " + what)).E;
        Enabled(c.IsEnabled);
        c.IsChecked = !c.IsChecked;
    }

    /// <summary>Drags the slide button's thumb to the end of its track and lets go.</summary>
    public void Slide()
    {
        var s = seen.OfType<SlideButton>().FirstOrDefault() ?? throw new PhoneError("no slide button on the screen");
        // The phone's layout pass gives the control its size (a 360 dp wide screen, less margins).
        if (s.Width <= 0) s.Layout(new Rectangle(0, 0, 300, s.HeightRequest > 0 ? s.HeightRequest : 50));
        var pan = s.Thumb.GestureRecognizers.OfType<PanGestureRecognizer>().First();
        pan.SendPanStarted(s.Thumb, 1);
        pan.SendPan(s.Thumb, s.Width, 0, 1);
        pan.SendPanCompleted(s.Thumb, 1);
    }

    /// <summary>Taps point N of the step bar.</summary>
    public void Step(string n)
    {
        var bar = seen.OfType<StepProgressBarControl>().FirstOrDefault() ?? throw new PhoneError("no step bar on the screen");
        var b = bar.Children.OfType<Button>().FirstOrDefault(x => x.Text == n.Trim()) ?? throw new PhoneError("no step " + n);
        b.SendClicked();
    }

    /// <summary>Taps a map marker, or its info window.</summary>
    public void Marker(string what, bool window)
    {
        var hit = Find(what, i => i.E is Map);
        var map = ((MapRenderer)Phone.RendererFor((Map)hit.E)).NativeMap;
        var k = (Marker)hit.Data;
        if (window) map.ClickInfoWindow(k);
        else map.ClickMarker(k);
    }
}
