/*
 * Tests AppUpdateNotifier against a mocked JS module whose fetchBootTag answer acts as the
 * deployed release tag. Each OnPageVisible call reads the tag again, and the tests change the
 * mocked answer between calls to simulate new releases.
 */
using Bunit.TestDoubles;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme.Tests;

/// <summary>Job 15.</summary>
public class AppUpdateNotifierTests : ThemeTestContext
{
    private const string UpdateScript = "./_content/Oblalix.AspNetCore.Components.Web.BasicTheme/js/oblalix-app-update.js";

    private readonly BunitJSModuleInterop _script;

    private readonly JSRuntimeInvocationHandler<string> _tag;

    public AppUpdateNotifierTests()
    {
        _script = JSInterop.SetupModule(UpdateScript);
        // fetchBootTag is matched with the boot script path as its argument. Later SetResult calls
        // change what the following reads return.
        _tag = _script.Setup<string>("fetchBootTag", "_framework/dotnet.boot.js");
        StartTheme();
    }

    [Fact]
    public async Task Banner_shows_on_a_new_release_and_waits_after_dismiss()
    {
        _tag.SetResult("v1");
        var cut = Render<AppUpdateNotifier>();
        _script.VerifyInvoke("registerVisibilityListener");

        // The first visible-page read returns v1, the same as the initial read, so nothing
        // renders.
        await cut.InvokeAsync(cut.Instance.OnPageVisible);
        Assert.Empty(cut.Markup);

        _tag.SetResult("v2");
        await cut.InvokeAsync(cut.Instance.OnPageVisible);
        Assert.Single(cut.FindAll(".oblalix-app-update-bar"));

        // Dismissing the banner hides it, and a further check that still reads v2 keeps it hidden.
        cut.Find("button[title='稍后提醒']").Click();
        await cut.InvokeAsync(cut.Instance.OnPageVisible);
        Assert.Empty(cut.Markup);

        // A newer tag, v3, brings the banner back. Its refresh button must navigate with ForceLoad
        // so the whole app is loaded again.
        _tag.SetResult("v3");
        await cut.InvokeAsync(cut.Instance.OnPageVisible);
        cut.FindAll("button").Single(x => x.TextContent == "立即刷新").Click();
        Assert.True(((BunitNavigationManager)Nav).History.First().Options.ForceLoad);
    }

    [Fact]
    public async Task A_failed_first_read_is_taken_again_as_the_baseline()
    {
        // A null first read leaves no baseline. The next read, v2, is expected to become the
        // baseline instead of raising the banner, and only v3 shows it.
        _tag.SetResult(null!);
        var cut = Render<AppUpdateNotifier>();

        _tag.SetResult("v2");
        await cut.InvokeAsync(cut.Instance.OnPageVisible);
        Assert.Empty(cut.Markup);

        _tag.SetResult("v3");
        await cut.InvokeAsync(cut.Instance.OnPageVisible);
        Assert.Single(cut.FindAll(".oblalix-app-update-bar"));
    }
}
