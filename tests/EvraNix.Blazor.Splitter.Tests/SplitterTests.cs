/*
 * Tests the Splitter component with bUnit. Each test renders it through RenderSplitter, which
 * wires SizeChanged and OnCollapse to lists shared by the class. The tests then fire keyboard,
 * double-click, button or pointer events and check the inline styles and the callbacks recorded.
 * The JS module is stubbed so that interop calls succeed and can be verified afterwards. For
 * drags, the test checks the startResize call and then calls UpdateSize and EndDrag directly on
 * the instance.
 */
using System.Globalization;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components.Web;
using Xunit;

namespace EvraNix.Blazor.Splitter.Tests;

public class SplitterTests : BunitContext
{
    private readonly BunitJSModuleInterop _module;
    /// <summary>
    /// These lists record every SizeChanged string and OnCollapse index in order. xUnit builds a
    /// new class instance for each test, so they start empty per test, but they are shared by every
    /// render inside one test.
    /// </summary>
    private readonly List<string> _sizes = [];
    private readonly List<int> _collapsed = [];

    public SplitterTests()
    {
        _module = JSInterop.SetupModule("./_content/EvraNix.Blazor.Splitter/splitter.js");
        // In loose mode, interop calls that were not set up return defaults instead of throwing.
        // So initSplitter, startResize and disposeSplitter need no setup and can still be
        // verified.
        _module.Mode = JSRuntimeMode.Loose;
    }

    private IRenderedComponent<Splitter> RenderSplitter(Action<ComponentParameterCollectionBuilder<Splitter>>? parameters = null) =>
        Render<Splitter>(p =>
        {
            // The callbacks are added before the caller's parameters, so a test's own builder runs
            // after them.
            p.Add(s => s.SizeChanged, _sizes.Add).Add(s => s.OnCollapse, _collapsed.Add);
            parameters?.Invoke(p);
        });

    private static string? Style(IRenderedComponent<Splitter> cut, string selector) => cut.Find(selector).GetAttribute("style");
    private static IElement Bar(IRenderedComponent<Splitter> cut) => cut.Find(".splitter-bar");
    /// <summary>
    /// Index 0 is the first panel's button and index 1 is the second's.
    /// </summary>
    private static IElement Button(IRenderedComponent<Splitter> cut, int panel) => cut.FindAll(".splitter-bar-collapse-button")[panel];

    [Fact]
    public void Layout_FollowsOrientationAndBounds()
    {
        var horizontal = RenderSplitter(p => p.Add(s => s.Min1, "10px").Add(s => s.Max1, "80%").Add(s => s.Min2, "20px").Add(s => s.Max2, "90%"));
        Assert.Equal("display: flex; width: 100%; height: 100%;", Style(horizontal, ".splitter.splitter-horizontal"));
        Assert.Equal("width: 50.00%; flex-shrink: 0; overflow: auto; min-width: 10px; max-width: 80%;", Style(horizontal, ".splitter-panel-first"));
        Assert.Equal("width: 4px; cursor: col-resize; flex-shrink: 0;", Style(horizontal, ".splitter-bar"));
        Assert.Equal("flex: 1; overflow: auto; min-width: 20px; max-width: 90%;", Style(horizontal, ".splitter-panel-second"));

        var vertical = RenderSplitter(p => p.Add(s => s.Orientation, Orientation.Vertical).Add(s => s.Min1, "10px").Add(s => s.Max1, "80%").Add(s => s.Min2, "20px").Add(s => s.Max2, "90%"));
        Assert.Equal("display: flex; width: 100%; height: 100%; flex-direction: column;", Style(vertical, ".splitter.splitter-vertical"));
        Assert.Equal("height: 50.00%; flex-shrink: 0; overflow: auto; min-height: 10px; max-height: 80%;", Style(vertical, ".splitter-panel-first"));
        Assert.Equal("height: 4px; cursor: row-resize; flex-shrink: 0;", Style(vertical, ".splitter-bar"));
        Assert.Equal("flex: 1; overflow: auto; min-height: 20px; max-height: 90%;", Style(vertical, ".splitter-panel-second"));
    }

    /// <summary>
    /// The cases show the input being trimmed and capped at 100. A value without a parsable
    /// percent, such as px or x%, falls back to 50.
    /// </summary>
    [Theory]
    [InlineData("30%", "30.00%")]
    [InlineData(" 150% ", "100.00%")]
    [InlineData("200px", "50.00%")]
    [InlineData("x%", "50.00%")]
    public void Size_IsReadAsPercentWithFallback(string size, string width)
    {
        var cut = RenderSplitter(p => p.Add(s => s.Size, size));
        Assert.StartsWith($"width: {width};", Style(cut, ".splitter-panel-first"));
    }

    [Fact]
    public void ArrowKeys_MoveAlongTheSplitAxisAndReportOnlyChanges()
    {
        // Trace from 99%: ArrowUp is off the horizontal axis and changes nothing. The first
        // ArrowRight reaches 100 and reports it. The second is held at 100, so nothing more is
        // reported.
        var cut = RenderSplitter(p => p.Add(s => s.Size, "99%"));
        Bar(cut).KeyDown(new KeyboardEventArgs { Key = "ArrowUp" });
        Bar(cut).KeyDown(new KeyboardEventArgs { Key = "ArrowRight" });
        Bar(cut).KeyDown(new KeyboardEventArgs { Key = "ArrowRight" });
        Assert.Equal(["100.00%"], _sizes);
        Assert.StartsWith("width: 100.00%;", Style(cut, ".splitter-panel-first"));
    }

    [Fact]
    public void SizeChanged_UsesTheInvariantDecimalPointUnderAnyCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE uses a comma as its decimal mark. Parsing "41.5%" and then reporting 42.5 with a
        // point proves both directions ignore the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var cut = RenderSplitter(p => p.Add(s => s.Size, "41.5%"));
            Bar(cut).KeyDown(new KeyboardEventArgs { Key = "ArrowRight" });
            Assert.Equal(["42.50%"], _sizes);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void DoubleClick_CollapsesFirstPanelAndRestores_OnlyWhenCollapsible()
    {
        // Without Collapsible, a double-click reports nothing, so the lists are still empty for
        // the second render below.
        Bar(RenderSplitter()).DoubleClick();
        Assert.Empty(_sizes);

        // The first double-click collapses to "0%" and raises OnCollapse(0). The second restores
        // 40% and reports it, with no further collapse event.
        var cut = RenderSplitter(p => p.Add(s => s.Size, "40%").Add(s => s.Collapsible, true));
        Bar(cut).DoubleClick();
        Assert.Equal("width: 0; overflow: hidden;", Style(cut, ".splitter-panel-first"));
        Bar(cut).DoubleClick();
        Assert.StartsWith("width: 40.00%;", Style(cut, ".splitter-panel-first"));
        Assert.Equal([0], _collapsed);
        Assert.Equal(["0%", "40.00%"], _sizes);
    }

    [Fact]
    public void CollapseButtons_CollapseSwitchAndRestore()
    {
        Assert.Empty(RenderSplitter().FindAll(".splitter-bar-collapse-button"));
        Assert.Equal(2, RenderSplitter(p => p.Add(s => s.ShowCollapseButtons, true)).FindAll(".splitter-bar-collapse-button").Count);

        var cut = RenderSplitter(p => p.Add(s => s.Size, "40%").Add(s => s.Collapsible, true));
        // Clicking button 0 collapses the first panel ("0%"). Clicking button 1 then switches to
        // collapsing the second: the first panel fills, "100%" is reported and OnCollapse(1)
        // fires.
        Button(cut, 0).Click();
        Button(cut, 1).Click();
        Assert.Equal("flex: 1; min-width: 0; overflow: auto;", Style(cut, ".splitter-panel-first"));
        Assert.Equal("width: 0; overflow: hidden;", Style(cut, ".splitter-panel-second"));
        // Clicking the second panel's button again restores the stored 40%.
        Button(cut, 1).Click();
        Assert.Throws<MissingEventHandlerException>(() => Button(cut, 0).DoubleClick()); // stopped before the bar
        Assert.StartsWith("width: 40.00%;", Style(cut, ".splitter-panel-first"));
        Assert.Equal([0, 1], _collapsed);
        Assert.Equal(["0%", "100%", "40.00%"], _sizes);
    }

    [Fact]
    public async Task Drag_StartsInJsUpdatesSizeEndsCollapseAndDisposes()
    {
        var cut = RenderSplitter(p => p.Add(s => s.Orientation, Orientation.Vertical).Add(s => s.Collapsible, true).Add(s => s.Min1, "10px").Add(s => s.Max2, "70%"));
        _module.VerifyInvoke("initSplitter");
        // The panel is collapsed before the drag, so "0%" is already the first size recorded.
        Bar(cut).DoubleClick();
        Bar(cut).PointerDown(new PointerEventArgs { ClientY = 120 });
        // After skipping the first argument, the test checks ClientY, a flag and then Min1, Max1,
        // Min2 and Max2 in that order, with unset bounds passed as null.
        Assert.Equal([120.0, false, "10px", null, null, "70%"], _module.VerifyInvoke("startResize").Arguments.Skip(1));
        Assert.Contains("splitter-bar-dragging", Bar(cut).ClassName);

        // InvokeAsync runs the call on the renderer's dispatcher. Setting 42.5 re-renders the
        // height and reports "42.50%".
        await cut.InvokeAsync(() => cut.Instance.UpdateSize(42.5));
        Assert.StartsWith("height: 42.50%;", Style(cut, ".splitter-panel-first"));
        Assert.Equal(["0%", "42.50%"], _sizes);
        await cut.InvokeAsync(cut.Instance.EndDrag);
        Assert.DoesNotContain("splitter-bar-dragging", Bar(cut).ClassName);

        // Disposing the rendered components makes the splitter call disposeSplitter on the module.
        await DisposeComponentsAsync();
        _module.VerifyInvoke("disposeSplitter");
    }
}
