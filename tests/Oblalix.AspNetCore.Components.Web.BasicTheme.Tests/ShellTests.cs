/*
 * Renders each theme shell and the smaller page chrome in a bUnit context and checks the markup
 * each one produces. The theory builds the shell from its Type parameter, so one body covers the
 * left, right, top and mobile layouts. Each row states whether the shell shows the search box and
 * which menu component it holds, if any. Every test calls StartTheme before it renders.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Oblalix.Web.UI;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme.Tests;

public class ShellTests : ThemeTestContext
{
    /// <summary>Job 6.</summary>
    [Theory]
    [InlineData(typeof(LeftSideLayout), true, typeof(SideMenu))]
    [InlineData(typeof(RightSideLayout), true, typeof(SideMenu))]
    [InlineData(typeof(TopLayout), false, typeof(TopMenu))]
    [InlineData(typeof(MobileLayout), false, null)]
    public async Task Shells_hold_header_body_menus_drawer_and_footer(Type shell, bool hasSearch, Type? menu)
    {
        // Menu data and the website profile are set before the first render, so the menus and
        // footer spans asserted below come from them.
        StartTheme();
        await LoadMenuAsync();
        LayoutState.WebsiteProfile = new WebsiteProfile { WebsiteHost = "Example Host", WebsiteFortherecord = "Record 1" };

        var cut = Render(builder =>
        {
            // The component is opened from the Type argument, so the same body renders whichever
            // shell the InlineData row names.
            builder.OpenComponent(0, shell);
            builder.AddComponentParameter(1, "ChildContent", Text("page body"));
            builder.CloseComponent();
        });

        Assert.True(cut.HasComponent<CommonBranding>());
        Assert.True(cut.HasComponent<LoginDisplay>());
        // The search wrapper is counted rather than found, so a shell without search yields 0,
        // which compares equal to false.
        Assert.Equal(hasSearch, cut.FindAll("#mx-menu-search-wrap").Count == 1);
        // For MobileLayout, menu is null, so both comparisons are false and neither the side menu
        // nor the top menu may render.
        Assert.Equal(menu == typeof(SideMenu), cut.HasComponent<SideMenu>());
        Assert.Equal(menu == typeof(TopMenu), cut.HasComponent<TopMenu>());
        Assert.Contains("page body", cut.Find(".main-content-area").TextContent);
        Assert.Equal(["Example Host", "Record 1"], cut.FindAll(".common-footer span").Select(x => x.TextContent));

        // Every shell, the mobile one included, holds a Drawer with the mobile menu; it starts
        // hidden and the button in the mobile-only header gap opens it.
        var drawer = cut.FindComponent<Drawer>();
        Assert.True(drawer.HasComponent<MobileMenu>());
        Assert.False(drawer.Instance.Visible);
        cut.Find(".mobile-only.header-action-gap button").Click();
        Assert.True(drawer.Instance.Visible);
    }

    /// <summary>Job 16.</summary>
    [Fact]
    public void Init_bar_shows_only_while_prerendering()
    {
        StartTheme();

        // Under the default renderer info the bar renders nothing; after the switch to the
        // non-interactive Static renderer, exactly one bar appears.
        Assert.Empty(Render<SsrInitBar>().Markup);
        SetRendererInfo(new RendererInfo("Static", isInteractive: false));
        Assert.Single(Render<SsrInitBar>().FindAll(".oblalix-init-bar"));
    }

    /// <summary>Job 17.</summary>
    [Fact]
    public void Footers_and_the_bare_layout()
    {
        StartTheme();

        // A whitespace-only host is dropped, so only the domain span remains.
        var footer = Render<CommonFooter>(p => p.Add(x => x.WebsiteDomain, "example.test").Add(x => x.WebsiteHost, " "));
        Assert.Equal(["example.test"], footer.FindAll(".common-footer span").Select(x => x.TextContent));

        var links = Render<LakeFooter>().FindAll("a");
        Assert.Equal(9, links.Count);
        Assert.Equal("/web/terms", links[0].GetAttribute("href"));

        Assert.Empty(Render<NullFooter>().Markup);
        // EmptyLayout adds no markup of its own; its output is the body text alone.
        Assert.Equal("page body", Render<EmptyLayout>(p => p.Add(x => x.Body, Text("page body"))).Markup);
    }
}
