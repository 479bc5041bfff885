/*
 * These tests drive AppForm, its dialogs, Store, Scroller, the due rule and PushPlus.Send in one
 * process. Each test gets its own empty data folder and disposes every form it opened. The
 * listener tests answer one request at a time on a free local port.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using JiJianRiLi;
using Xunit;

// Store.Dir is shared by every test, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit makes a new instance for each test, so the constructor and Dispose bracket every test.
/// </summary>
public class AppTests : IDisposable
{
    /// <summary>
    /// Every form opened through Shown. They are disposed before the folder is deleted, so
    /// AppForm's reminder timer goes with them.
    /// </summary>
    readonly List<Form> forms = new List<Form>();

    public AppTests()
    {
        // With no data.json yet, a new AppForm loads empty data and the first theme. The settings
        // test expects ThemeSet.Names[0] back after cancel because of this.
        Store.Dir = Path.Combine(Path.GetTempPath(), "jjrl-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Store.Dir);
    }

    public void Dispose()
    {
        foreach (Form f in forms) f.Dispose();
        // A recursive delete removes data.json and anything else a test wrote there.
        Directory.Delete(Store.Dir, true);
    }

    /// <summary>
    /// Showing a form creates its handle and raises Shown, which is when AppForm first fills its
    /// lists.
    /// </summary>
    T Shown<T>(T f) where T : Form { forms.Add(f); f.Show(); return f; }

    /// <summary>
    /// Depth-first walk that yields the root's descendants of type T in control order; the root
    /// itself is not checked. Tests pick dialog fields by this order, such as the first or third
    /// TextBox.
    /// </summary>
    static IEnumerable<T> All<T>(Control root) where T : Control
    {
        foreach (Control c in root.Controls)
        {
            if (c is T) yield return (T)c;
            foreach (T d in All<T>(c)) yield return d;
        }
    }

    /// <summary>
    /// First throws if no button has exactly this caption, so a renamed button fails the test.
    /// </summary>
    static Button ButtonOf(Form f, string text) { return All<Button>(f).First(b => b.Text == text); }

    /// <summary>
    /// The centre of a rectangle, so a simulated click lands inside a cell or header button at any
    /// zoom.
    /// </summary>
    static Point Mid(Rectangle r) { return new Point(r.X + r.Width / 2, r.Y + r.Height / 2); }

    /// <summary>
    /// Dates a few days ahead keep test entries from being due while the reminder timer runs.
    /// </summary>
    static string Future(int days) { return DateTime.Now.AddDays(days).ToString("yyyy-MM-dd"); }

    [Fact]
    public void CalendarClickSelectsDayAndArrowsWrapTheYear()
    {
        AppForm app = Shown(new AppForm());
        DateTime now = DateTime.Now;
        // Day 15 exists in every month, so the check does not depend on the month's length.
        app.CalClick(Mid(app.DayRect(15)));
        Assert.Equal(new DateTime(now.Year, now.Month, 15).ToString("yyyy-MM-dd"), app.SelectedDate);

        // Twelve forward steps cross one year boundary and land on the same month a year later.
        for (int i = 0; i < 12; i++) app.CalClick(Mid(app.HeadRect(1)));     // ▶ twelve times
        app.CalClick(Mid(app.DayRect(1)));
        Assert.Equal(new DateTime(now.Year + 1, now.Month, 1).ToString("yyyy-MM-dd"), app.SelectedDate);

        // AddMonths(-1) gives the expected date, including a January that wraps back to December.
        app.CalClick(Mid(app.HeadRect(0)));                                   // ◀
        app.CalClick(Mid(app.DayRect(1)));
        Assert.Equal(new DateTime(now.Year + 1, now.Month, 1).AddMonths(-1).ToString("yyyy-MM-dd"), app.SelectedDate);

        app.CalClick(Mid(app.HeadRect(2)));                                   // 今
        Assert.Equal(now.ToString("yyyy-MM-dd"), app.SelectedDate);
    }

    [Fact]
    public void SettingsCancelRestoresThemeAndSaveKeepsItAfterRestart()
    {
        AppForm app = Shown(new AppForm());
        // The first ComboBox is taken as the theme picker. Setting it applies the theme before any
        // button is pressed.
        SettingsDialog dlg = Shown(new SettingsDialog(app));
        All<ComboBox>(dlg).First().SelectedItem = ThemeSet.Names[1];
        Assert.Equal(ThemeSet.Names[1], app.ThemeName);                        // live preview
        ButtonOf(dlg, "取消").PerformClick();
        Assert.Equal(ThemeSet.Names[0], app.ThemeName);

        dlg = Shown(new SettingsDialog(app));
        All<ComboBox>(dlg).First().SelectedItem = ThemeSet.Names[2];
        ButtonOf(dlg, "保存").PerformClick();
        // A fresh AppForm reloads data.json, so the theme matches only if 保存 wrote it.
        Assert.Equal(ThemeSet.Names[2], Shown(new AppForm()).ThemeName);
    }

    [Fact]
    public void StoreRoundTripsDataAndUnreadableFileGivesEmptyData()
    {
        AppData data = new AppData();
        data.Config.PushplusToken = "tok";
        data.Config.Opacity = 0.7;
        data.Schedules.Add(new Schedule { Id = "a1", Title = "会议", Date = "2030-01-02", Time = "09:30", Category = "工作", AdvanceMinutes = 15, Note = "n", Reminded = true });
        data.Memos.Add("买牛奶");
        Store.Save(data);

        AppData back = Store.Load();
        Assert.Equal("tok", back.Config.PushplusToken);
        Assert.Equal(0.7, back.Config.Opacity);
        Schedule s = Assert.Single(back.Schedules);
        // All eight properties are compared at once, so any value the serializer drops or changes
        // fails the test.
        Assert.Equal(new object[] { "a1", "会议", "2030-01-02", "09:30", "工作", 15, "n", true },
                     new object[] { s.Id, s.Title, s.Date, s.Time, s.Category, s.AdvanceMinutes, s.Note, s.Reminded });
        Assert.Equal(new[] { "买牛奶" }, back.Memos);

        // Invalid JSON makes the deserializer throw inside Load, which logs the error and returns
        // empty data.
        File.WriteAllText(Store.DataFile, "{ not json");
        Assert.Empty(Store.Load().Schedules);
    }

    [Fact]
    public void ScheduleDialogSaveAddsAndEditOfTimeAloneResetsReminded()
    {
        AppForm app = Shown(new AppForm());
        ScheduleDialog add = Shown(new ScheduleDialog(app, null, Future(3), null));
        // The surrounding spaces check that the title is stored trimmed.
        All<TextBox>(add).First().Text = "  复诊  ";
        ButtonOf(add, "保存").PerformClick();
        Schedule s = Assert.Single(app.Data.Schedules);
        // The remaining fields are the dialog's defaults for a new entry: 09:00, 工作 and 5 minutes
        // of advance notice.
        Assert.Equal(new[] { "复诊", Future(3), "09:00", "工作" }, new[] { s.Title, s.Date, s.Time, s.Category });
        Assert.Equal(5, s.AdvanceMinutes);

        // Reminded is set by hand to see which edits clear it.
        s.Reminded = true;
        ScheduleDialog edit = Shown(new ScheduleDialog(app, s, null, null));
        All<TextBox>(edit).First().Text = "复诊 2";
        ButtonOf(edit, "保存").PerformClick();
        Assert.True(s.Reminded);                                               // a title change keeps it

        edit = Shown(new ScheduleDialog(app, s, null, null));
        // The third TextBox in control order is taken as the time field. A new time must clear
        // Reminded so the entry can remind again.
        All<TextBox>(edit).ElementAt(2).Text = "10:30";
        ButtonOf(edit, "保存").PerformClick();
        Assert.Equal("10:30", s.Time);
        Assert.False(s.Reminded);
    }

    [Fact]
    public void DeleteRemovesTheEntryFromTheSavedData()
    {
        AppForm app = Shown(new AppForm());
        Schedule keep = new Schedule { Id = "k", Title = "keep", Date = Future(1), Time = "08:00" };
        Schedule drop = new Schedule { Id = "d", Title = "drop", Date = Future(1), Time = "09:00" };
        // These entries are added to the list but never saved. DeleteSchedule saves after
        // removing, so the file then holds only keep.
        app.Data.Schedules.AddRange(new[] { keep, drop });
        app.DeleteSchedule(drop);
        // Store.Load reads the file, so this checks what was written rather than the list in
        // memory.
        Assert.Equal(new[] { "k" }, Store.Load().Schedules.Select(x => x.Id));
    }

    [Fact]
    public void DatePickerArrowWrapsToDecemberAndClickPicksThatDay()
    {
        AppForm app = Shown(new AppForm());
        DatePickerDialog dp = Shown(new DatePickerDialog(app, "2026-01-15"));
        // PickAt is private, so reflection calls it with the same point a mouse click would give.
        MethodInfo pickAt = typeof(DatePickerDialog).GetMethod("PickAt", BindingFlags.NonPublic | BindingFlags.Instance);
        pickAt.Invoke(dp, new object[] { new Point(10, 10) });                // ◀ from January 2026
        // December 2025 starts on a Monday, so its 1st is the first cell of the grid.
        pickAt.Invoke(dp, new object[] { new Point(16, 54 + 13) });
        // Both Picked and the OK result come from the single click on a day.
        Assert.Equal("2025-12-01", dp.Picked);
        Assert.Equal(DialogResult.OK, dp.DialogResult);
    }

    [Fact]
    public void ScrollerClampsItsOffsetToTheContent()
    {
        Form f = Shown(new Form { ClientSize = new Size(200, 200) });
        // An empty name is unknown, so ThemeSet.Get falls back to the first theme.
        Scroller sc = new Scroller(f, ThemeSet.Get(""));
        Panel item = new Panel { Height = 1000 };
        sc.Content.Controls.Add(item);
        sc.Update();
        // A large step clamps at the bottom. Content taller than the host leaves Top at a negative
        // offset, host height minus content height.
        sc.ScrollLines(1000);
        Assert.Equal(sc.Host.ClientSize.Height - sc.Content.Height, sc.Content.Top);
        sc.ScrollLines(-1000);
        Assert.Equal(0, sc.Content.Top);
        // Content that shrinks below the view while scrolled down comes back to the top.
        sc.ScrollLines(1000);
        item.Height = 100;
        // Update measures the content again, and the offset is clamped again after the shrink.
        sc.Update();
        Assert.Equal(0, sc.Content.Top);
    }

    [Fact]
    public void DueRuleCountsAdvanceAndRemindsOnce()
    {
        DateTime at = new DateTime(2030, 5, 6, 10, 0, 0);
        Schedule s = new Schedule { Date = "2030-05-06", Time = "10:00", AdvanceMinutes = 5 };
        // With 10:00 and 5 minutes of advance, the entry becomes due at 09:55. So 09:54 is not due
        // and 09:55 is.
        Assert.False(s.IsDue(at.AddMinutes(-6)));
        Assert.True(s.IsDue(at.AddMinutes(-5)));
        s.Reminded = true;
        Assert.False(s.IsDue(at));
        // A time that does not parse makes IsDue return false rather than throw.
        Assert.False(new Schedule { Date = "2030-05-06", Time = "bad" }.IsDue(at));
    }

    /// <summary>Answers one request with the given JSON and hands back the body it got.</summary>
    static Task<string> ServeOnce(HttpListener l, string answer)
    {
        // Runs on the thread pool so Send can block on its request while this answers it.
        // GetContext waits for exactly one request.
        return Task.Run(() =>
        {
            HttpListenerContext ctx = l.GetContext();
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            byte[] b = Encoding.UTF8.GetBytes(answer);
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.Close();
            return body;
        });
    }

    [Fact]
    public async Task PushPostsTokenTitleContentAndAcceptsOnlyCode200()
    {
        // Binding to port 0 lets the system choose a free port, which is released and then reused
        // by the HttpListener.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string url = "http://127.0.0.1:" + port + "/send";
        HttpListener l = new HttpListener();
        l.Prefixes.Add("http://127.0.0.1:" + port + "/");
        l.Start();
        try
        {
            // The listener task starts before Send posts, so the request has someone to answer it.
            Task<string> got = ServeOnce(l, "{\"code\":200,\"msg\":\"ok\",\"data\":\"m1\"}");
            Assert.True(PushPlus.Send(url, "tok", "日程提醒：会议", "09:30 会议"));
            Dictionary<string, object> body = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(await got);
            Assert.Equal(new object[] { "tok", "日程提醒：会议", "09:30 会议" }, new[] { body["token"], body["title"], body["content"] });

            // This second task is not awaited. A code other than 200 makes Send log the answer and
            // return false.
            ServeOnce(l, "{\"code\":903,\"msg\":\"token invalid\",\"data\":null}");
            Assert.False(PushPlus.Send(url, "bad", "t", "c"));
        }
        finally { l.Close(); }
        // After Close nothing listens on the port. Send catches the connection error and returns
        // false.
        Assert.False(PushPlus.Send(url, "tok", "t", "c"));                     // nothing listens: no throw
    }

    [Fact]
    public void SavedMemoIsBackAfterRestart()
    {
        AppForm app = Shown(new AppForm());
        // AddMemo opens an editor past the last memo, which is the only TextBox in the window.
        app.AddMemo();
        // The trailing newline checks that SaveMemo trims the text before storing it.
        All<TextBox>(app).Single().Text = "买面包\n";
        app.SaveMemo();
        Assert.Equal(new[] { "买面包" }, Shown(new AppForm()).Data.Memos);
    }

    [Fact]
    public void ZoomStepGrowsMainFontsOnlyAndStopsAtItsBound()
    {
        AppForm app = Shown(new AppForm());
        float ui = app.FUi.Size, dlg = app.FDlgUi.Size;
        // One step moves Zoom from 1 to 1.1 and rebuilds FUi at 9.5 × 1.1.
        app.ZoomStep(1);
        Assert.True(app.FUi.Size > ui);
        // Twenty steps overshoot the 0.8 to 1.5 range. ZoomStep clamps the value and returns early
        // once it sits at the bound.
        for (int i = 0; i < 20; i++) app.ZoomStep(1);
        Assert.Equal(AppForm.ZoomMax, app.Zoom);
        for (int i = 0; i < 20; i++) app.ZoomStep(-1);
        Assert.Equal(AppForm.ZoomMin, app.Zoom);
        // The dialog fonts are built once at fixed sizes, so zooming leaves them unchanged.
        Assert.Equal(dlg, app.FDlgUi.Size);
    }
}
