/*
 * Checks the two WebView2 views that MainForm hosts, named "GUI" and "API", by navigating them and
 * reading their page text. A TestDatabase is created first so that a user row exists to log in
 * with. The helpers pump the WinForms message loop while waiting for the browser. The test walks
 * the GUI view from the login page, through refused and missing paths, to a screen that opens
 * after login.
 */
using System.Text.Json;
using System.Windows.Forms;
using CarePlanApp.common;
using CarePlanApp.web;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace CarePlanApp.Tests;

/// <summary>
/// The screens as MainForm serves them to its two views (needs an X display).
/// </summary>
public class ScreenTests
{
    private static WebView2 View(MainForm form, string name) => form.Controls.OfType<WebView2>().Single(view => view.Name == name);

    /// <summary>
    /// Returns the HTTP status code that the NavigationCompleted handler recorded, or 0 if it
    /// recorded none. The handler is detached again so it does not pile up across calls.
    /// </summary>
    private static int Open(WebView2 view, string path)
    {
        int status = 0;
        EventHandler<CoreWebView2NavigationCompletedEventArgs> handler = (_, e) => status = e.HttpStatusCode;
        view.NavigationCompleted += handler;
        view.CoreWebView2!.Navigate("https://localhost" + path);
        view.NavigationCompleted -= handler;
        return status;
    }

    private static string Text(WebView2 view)
    {
        // ExecuteScriptAsync completes through the UI thread's message loop. Blocking on Result
        // without pumping would never finish, so DoEvents runs until the task is done.
        var task = view.CoreWebView2!.ExecuteScriptAsync("document.body.innerText");
        while (!task.IsCompleted)
        {
            Application.DoEvents();
        }
        // The script result is JSON, so the page text arrives as a quoted string literal. A JSON
        // null becomes an empty string here.
        return JsonSerializer.Deserialize<string>(task.Result) ?? string.Empty;
    }

    [Fact]
    public void BothViewsStartOnTheirPageAndScreensNeedALogin()
    {
        using var db = new TestDatabase();
        db.Scalar("INSERT INTO INDIVIDUAL_USER VALUES ('user01', @hash)", ("@hash", AP_FC002.パスワードハッシュ化("password")));
        // Clears the TestNativeAPI that the TestDatabase constructor just set.
        WebRequestContext.TestNativeAPI = null;
        using var form = new MainForm();
        var gui = View(form, "GUI");
        var api = View(form, "API");

        // "/" is the login screen in the GUI view and the API page in the API view.
        Assert.Contains("個人ユーザID", Text(gui));
        Assert.Null(form.GetNativeAPI(gui).ViewName);
        Assert.Equal("API", form.GetNativeAPI(api).ViewName);
        Assert.Contains("API", Text(api));

        // Before login a screen is refused with 403, an unknown path gives 404, and a static
        // script is served with 200.
        Assert.Equal(403, Open(gui, "/AP_MAIN_01"));
        Assert.Equal(404, Open(gui, "/nothing"));
        Assert.Equal(200, Open(gui, "/js/common.js"));

        Assert.Equal(200, Open(gui, "/"));
        gui.CoreWebView2!.ExecuteScriptAsync("login('user01', 'password')");
        Assert.Contains("ワークスペース", Text(gui));
        Assert.Equal(200, Open(gui, "/AP_RECEIVE_01"));
    }
}
